/*
 * Renames attachments by re-adding them under a name with the .renameme suffix, and later restores
 * the original names. Rename saves one attachment to a temp file whose name adds the suffix,
 * deletes it from the message and attaches the renamed copy. Restore does the reverse for every
 * attachment whose display name ends with the suffix. Whether an attachment counts as unsafe is
 * decided by the injected check. SetAttachments must be called before Rename or Restore, since
 * both reach the mail item through it.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Extensions;
using OutlookAddIn.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace OutlookAddIn.Entity
{
    using Log;

    public class UnsafeAttachments : IUnsafeAttachments
    {
        private static readonly string               UNSAFE_SUFFIX = ".renameme";

        private readonly        IUnsafeAttachmentCheck _unsafeAttachmentCheck;
        private                 IAttachments         _attachments;

        private readonly        object               _missing = Type.Missing;

        public UnsafeAttachments(IUnsafeAttachmentCheck pUnsafeAttachmentCheck)
        {
            _unsafeAttachmentCheck = pUnsafeAttachmentCheck;
        }

        public void SetAttachments(IAttachments pAttachments)
        {
            _attachments = pAttachments;
        }

        public void Rename(Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            string ext  = string.Empty;
            string attachmentName  = string.Empty;
            string filepath = string.Empty;
            string displayName = pAttachment.DisplayName;

            Logger.Log.Info($"Renaming unsafe attachment {displayName}");

            try
            {
                ext        = Path.GetExtension(displayName).ToLower();
                string tmpFolderPath = IOUtils.CreateTempFolder();
                attachmentName = $"{pAttachment.DisplayName}{UNSAFE_SUFFIX}";
                filepath = Path.Combine(tmpFolderPath, attachmentName);
                // The attachment is saved before Delete, because once it is removed the file on
                // disk is its only copy. The temp file and folder are deleted after re-adding.
                pAttachment.SaveAsFile(filepath);
                pAttachment.Delete();
                _attachments.Email.MailItem.Attachments.Add(filepath, OlAttachmentType.olByValue, _missing, _missing);
                File.Delete(filepath);
                Directory.Delete(tmpFolderPath, true);
            }
            catch(Exception pException)
            {
                // Any failure is logged and swallowed, so callers never see an exception from
                // Rename.
                Logger.Log.Error($"Renaming unsafe attachment {displayName}", pException);
            }
        }

        public void Restore()
        {
            string tmpFolderPath = IOUtils.CreateTempFolder();

            // Works on a list built beforehand, so deleting attachments inside the loop does not
            // disturb the live collection.
            foreach(Microsoft.Office.Interop.Outlook.Attachment unsafeAttachment in GetUnsafeAttachmentList().ComLinq<Microsoft.Office.Interop.Outlook.Attachment>())
            {
                string displayName = unsafeAttachment.DisplayName;
                RevertDisplayName(ref displayName);
                // Example: report.exe.renameme is saved as report.exe, so the re-added attachment
                // carries the reverted name.
                string newFilePath = Path.Combine(tmpFolderPath, displayName);

                // Handle attachment renaming in Outlook.
                unsafeAttachment.SaveAsFile(newFilePath);

                unsafeAttachment.Delete();

                using(_attachments.Email.MailItem.Attachments.Add(newFilePath, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup())
                { }   // Perform this haphazardly odd operation within "using" scope to release the new attachment COM object reference.
            }

            // One temp folder holds every restored file and is deleted recursively at the end.
            Directory.Delete(tmpFolderPath, true);
        }

        public bool IsUnsafeAttachment(Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            return _unsafeAttachmentCheck.IsUnsafeAttachment(pAttachment);
        }

        public bool HasSuffix(Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            return pAttachment.DisplayName.EndsWith(UNSAFE_SUFFIX);
        }

        public void RevertDisplayName(ref string pDisplayName)
        {
            // Only a trailing suffix is removed; a name without it is left unchanged.
            if(pDisplayName.EndsWith(UNSAFE_SUFFIX))
            {
                int suffixStartIdx = pDisplayName.LastIndexOf(UNSAFE_SUFFIX);

                if(suffixStartIdx >= 0)
                    pDisplayName = pDisplayName.Remove(suffixStartIdx);
            }
        }

        private List<Microsoft.Office.Interop.Outlook.Attachment> GetUnsafeAttachmentList()
        {
            List<Microsoft.Office.Interop.Outlook.Attachment> attachments = new List<Microsoft.Office.Interop.Outlook.Attachment>();

            foreach(Microsoft.Office.Interop.Outlook.Attachment attachment in _attachments.Email.MailItem.Attachments)
            {
                if( HasSuffix(attachment) )
                    attachments.Add(attachment);
                else
                    attachment.ReleaseComObject();
            }

            return attachments;
        }
    }
}
