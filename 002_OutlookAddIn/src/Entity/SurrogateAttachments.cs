/*
 * Attaches small surrogate files in place of real files and later swaps them back for the real
 * files. Each surrogate holds only the real file's path. Attaching writes that path as UTF-8 text
 * into a temp file named after the original plus the .caldavel suffix and adds it by value. When a
 * property accessor is present, the surrogate is also tagged with the original's last-write time.
 * Restore saves each attachment whose display name ends with the suffix, reads the path from its
 * first line, attaches the file at that path and deletes the surrogate. SetAttachments must come
 * first, since the attaching, restoring and property methods reach the mail item through it.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Extensions;
using OutlookAddIn.Resources.Entity;
using OutlookAddIn.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Exception = System.Exception;

namespace OutlookAddIn.Entity
{
    using GUI;
    using Log;

    public class SurrogateAttachments : ISurrogateAttachments
    {
        /// <summary>
        /// Named MAPI property set on each new surrogate to the original file's last-write time in
        /// ticks; callers can pass this name to RemoveProperty to clear it.
        /// </summary>
        public const string LastModifiedPropertySchemaName = "http://schemas.microsoft.com/mapi/string/{09219511-764E-408c-8144-DD7293B9DA13}/CaldavelLastModified";

        /// <summary>
        /// Appended to the original file name to mark a surrogate; detection is a case-sensitive
        /// EndsWith on the display name.
        /// </summary>
        public static readonly string Suffix = ".caldavel";
        private readonly Microsoft.Office.Interop.Outlook.Application _application;
        private readonly IPropertyAccessor  _propertyAccessor;
        private readonly IOutlookMessageBox _outlookMessageBox;
        private readonly IAlias             _alias;
        private          IAttachments       _attachments;

        /// <summary>
        /// Passed for the optional position and display-name arguments of Attachments.Add, so
        /// Outlook applies its defaults.
        /// </summary>
        private readonly object _missing = Type.Missing;


        public SurrogateAttachments(Microsoft.Office.Interop.Outlook.Application pApplication, IPropertyAccessor pPropertyAccessor, IOutlookMessageBox pOutlookMessageBox, IAlias pAlias)
        {
            _application      = pApplication;
            _propertyAccessor = pPropertyAccessor;
            _outlookMessageBox = pOutlookMessageBox;
            _alias            = pAlias;
        }

        public void SetAttachments(IAttachments pAttachments)
        {
            _attachments = pAttachments;
        }

        public void AttachFiles(IEnumerable<string> pFilePaths)
        {
            // One temp folder serves the whole batch and is deleted recursively, with all
            // surrogate files, once each file has been attached by value.
            string tmpFolderPath = IOUtils.CreateTempFolder();

            foreach(string filePath in pFilePaths)
                AttachFile(filePath, tmpFolderPath);

            Directory.Delete(tmpFolderPath, true);
        }

        public void Restore()
        {
            string tmpFolderPath = IOUtils.CreateTempFolder();

            // Iterates a list built beforehand, so deleting each surrogate inside the loop does
            // not shift the live collection. Each saved copy gets a fresh name from the alias
            // source.
            foreach(Microsoft.Office.Interop.Outlook.Attachment surrogate in GetSurrogateList().ComLinq<Microsoft.Office.Interop.Outlook.Attachment>())
                RestoreAttachment(surrogate, tmpFolderPath, _alias.Next());

            Directory.Delete(tmpFolderPath, true);
        }

        public bool HasSurrogate()
        {
            foreach(Microsoft.Office.Interop.Outlook.Attachment attachment in _attachments.Email.MailItem.Attachments.ComLinq<Microsoft.Office.Interop.Outlook.Attachment>())
                if(IsSurrogate(attachment))
                    return true;

            return false;
        }

        public bool IsSurrogate(Microsoft.Office.Interop.Outlook.Attachment pAttachment) 
        { 
            return HasSuffix(pAttachment); 
        }

        public bool HasSuffix(Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            return pAttachment.DisplayName.EndsWith(Suffix);
        }

        /// <summary>
        /// Only a trailing suffix is stripped. For "a.caldavel.txt" the name stays unchanged, and
        /// for "a.txt.caldavel" it becomes "a.txt".
        /// </summary>
        public void RevertDisplayName(ref string pDisplayName)
        {
            if(pDisplayName.EndsWith(Suffix))
            {
                int suffixStartIdx = pDisplayName.LastIndexOf(Suffix);

                if(suffixStartIdx >= 0)
                    pDisplayName = pDisplayName.Remove(suffixStartIdx);
            }
        }

        public static string GetSurrogatePath(FileInfo pFileInfo)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            string       surrogatePath;

            // Returns null when the file does not exist; otherwise only the first line, trimmed,
            // is taken as the path.
            if(pFileInfo.Exists)
            {
                using(StreamReader reader = new StreamReader(pFileInfo.FullName, encoding))
                    surrogatePath = reader.ReadLine().Trim();
            }
            else
                return null;

            return surrogatePath;
        }

        public static string GetSurrogatePath(Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            // Static, so it works without an instance: it uses its own temp folder and a new Alias
            // for the file name, and deletes the folder after reading.
            string  tempFolderPath = IOUtils.CreateTempFolder();
            IAlias  alias          = new Alias();
            string  surrogatePath  = GetSurrogatePath(SaveSurrogateToTempFolder(pAttachment, tempFolderPath, alias.Next()));

            Directory.Delete(tempFolderPath, true);

            return surrogatePath;
        }

        public void RemoveProperty(string pPropertySchemaName)
        {
            using(ComObjectWrapper<Microsoft.Office.Interop.Outlook.Attachments> attachments = _attachments.Email.MailItem.Attachments.WithComCleanup())
            {
                // Only surrogates lose the property; other attachments are passed over by
                // RemovePropertyFromAttachment.
                foreach(Microsoft.Office.Interop.Outlook.Attachment attachment in attachments.Resource.ComLinq<Microsoft.Office.Interop.Outlook.Attachment>())
                    RemovePropertyFromAttachment(attachment, pPropertySchemaName);
            }
        }

        private void AttachFile(string pFilePath, string pTmpFolderPath)
        {
            UTF8Encoding encoding      = new UTF8Encoding();
            FileInfo     originalFile  = new FileInfo(pFilePath); 
            // Example: C:\docs\report.pdf gives the surrogate name report.pdf.caldavel, and its
            // content is the full path C:\docs\report.pdf.
            string       tmpName       = Path.GetFileName(pFilePath) + Suffix;
            string       tmpPath       = Path.Combine(pTmpFolderPath, tmpName);

            // A name that is too long triggers a message box in the check, and that file is
            // skipped with nothing attached for it.
            if(IsValidAttachmentNameLength(tmpName))
            {
                using(FileStream fileStream = File.Create(tmpPath))
                    fileStream.Write(encoding.GetBytes(pFilePath), 0, encoding.GetByteCount(pFilePath));

                using(ComObjectWrapper<Microsoft.Office.Interop.Outlook.Attachments> attachments = _attachments.Email.MailItem.Attachments.WithComCleanup())
                    AttachFileHelper(attachments.Resource, originalFile, tmpPath);
            }
        }

        private void AttachFileHelper(Microsoft.Office.Interop.Outlook.Attachments pAttachments, FileInfo pOriginalFile, string pTmpPath)
        {
            using(ComObjectWrapper<Microsoft.Office.Interop.Outlook.Attachment> attachment = pAttachments.Add(pTmpPath, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup())
            {
                if(_propertyAccessor != null)
                {
                    // Ticks of the local last-write time, stored as a decimal string; the step is
                    // skipped when no property accessor was supplied.
                    long lastWriteTime = pOriginalFile.LastWriteTime.Ticks;

                    _propertyAccessor.SetProperty(attachment.Resource, LastModifiedPropertySchemaName, lastWriteTime.ToString());
                }
            }
        }

        private void RestoreAttachment(Microsoft.Office.Interop.Outlook.Attachment pAttachment, string pTempFolderPath, string pAlias)
        {
            // The path stored inside the surrogate names the real file that is attached in its
            // place.
            string path   = GetSurrogatePath(SaveSurrogateToTempFolder(pAttachment, pTempFolderPath, pAlias));

            using(ComObjectWrapper<Microsoft.Office.Interop.Outlook.Attachments> attachments = _attachments.Email.MailItem.Attachments.WithComCleanup())
            {
                using(attachments.Resource.Add(path, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup())
                { }   // Perform this haphazardly odd operation within "using" scope to release the new attachment COM object reference.
            }

            // The surrogate is removed only after the real file has been added, so an exception
            // from Add leaves the surrogate in the message.
            pAttachment.Delete();
        }

        private static FileInfo SaveSurrogateToTempFolder(Microsoft.Office.Interop.Outlook.Attachment pAttachment, string pTmpFolderPath, string pTempFileName)
        {
            // The file name comes from the alias argument, not from the attachment's display name.
            string tempPath = Path.Combine(pTmpFolderPath, pTempFileName);

            pAttachment.SaveAsFile(tempPath);

            return new FileInfo(tempPath);
        }

        private void RemovePropertyFromAttachment(Microsoft.Office.Interop.Outlook.Attachment pAttachment, string pPropertySchemaName)
        {
            if(IsSurrogate(pAttachment))
                _propertyAccessor?.RemoveProperty(pAttachment, pPropertySchemaName);
        }

        private bool IsValidAttachmentNameLength(string pAttachmentName)
        {
            // Limit = MaxPath minus the temp folder length, minus the suffix, minus one for the
            // path separator. For example, with MaxPath 260 and a temp folder length of 100, it is
            // 260 - 100 - 9 - 1 = 150 characters.
            int    maxTempFolderLength = IOUtils.GetMaxTempFolderPathLength();
            // From: https://msdn.microsoft.com/en-us/library/aa365247.aspx#maxpath
            // [file name] The following special folders are exceptions to this rule.
            // <...>
            //      The APPDATA folder has a maximum path of X:\<user>\AppData\Roaming\<app specific path>\<file name> .
            //      The <file name> component can exceed the MAX_PATH restriction when using the APPDATA folder.
            int    maxPath             = IOUtils.MaxPath - maxTempFolderLength - Suffix.Length - 1;

            try
            {
                // The incoming name carries the suffix. Replace removes every occurrence of it,
                // and the rest is compared with the limit.
                if(pAttachmentName.EndsWith(Suffix))
                    pAttachmentName = pAttachmentName.Replace(Suffix, string.Empty);

                if(pAttachmentName.Length > maxPath)
                {
                    _outlookMessageBox.ShowModal(string.Format(Resources.Entity.SurrogateAttachments.AttachmentNameTooLongMessage, maxPath),
                                      Resources.Entity.SurrogateAttachments.AttachmentNameTooLongCaption,
                                      MessageBoxButtons.OK,
                                      MessageBoxIcon.Asterisk);

                    return false;
                }
            }
            catch(Exception pException)
            {
                // An exception during the check is only logged, and the name then counts as valid.
                Logger.Log.Error("Validating attachment name length", pException);
            }

            return true;
        }

        private List<Microsoft.Office.Interop.Outlook.Attachment> GetSurrogateList()
        { 
            List<Microsoft.Office.Interop.Outlook.Attachment> attachments = new List<Microsoft.Office.Interop.Outlook.Attachment>();
        
            // Outlook collections are indexed from 1, so the loop runs from 1 up to and including
            // Count.
            for(int i = 1; i <= _attachments.Email.MailItem.Attachments.Count; ++i)
            {
                Microsoft.Office.Interop.Outlook.Attachment attachment = _attachments.Email.MailItem.Attachments[i];

                if(attachment.DisplayName.EndsWith(Suffix))
                    attachments.Add(attachment);
            }


            return attachments;
        }
    }
}
