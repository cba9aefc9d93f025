/*
 * Saves a mail item's attachments into a package folder under sequential alias file names and
 * records which attachment positions count as embedded. It can later remove attachments from the
 * mail while keeping those recorded positions correct. Persist reads the Outlook attachments
 * collection through ThisAddIn.SyncContext, and each saved file gets a PackageFile entry whose
 * name comes from the shared IAlias. Surrogate, unsafe and links handling is passed to
 * collaborator objects. The constructor gives the surrogate, unsafe and links collaborators a
 * back-reference to this instance, which lets them reach Email. Email must be set before Persist
 * or Remove is called.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace OutlookAddIn.Entity
{
    public class Attachments : IAttachments
    {
        public IEmail Email { get; set; }

        /// <summary>
        /// 104857600 bytes is 100 MB. The comparison below is strictly less-than, so a surrogate of
        /// exactly 100 MB is not copied.
        /// </summary>
        private const long SURROGATE_SIZE_THRESHOLD = 104857600; // 100MB

        private const string MAIL_ITEM_FILE_EXTENSION = ".msg";
        /// <summary>
        /// Display names of embedded mail items are cut to this many characters before ".msg" is
        /// appended in GetDisplayName.
        /// </summary>
        private const int MAX_MAIL_ITEM_FILE_NAME_LENGTH = 50;// max length - alias length-backslash-extension
        private readonly ISurrogateAttachments _surrogateAttachments;
        private readonly IEmbeddedAttachments _embeddedAttachments;
        private readonly IUnsafeAttachments _unsafeAttachments;
        private readonly ILinksAttachments _linksAttachments;
        private readonly IAlias _alias;

        public Attachments(ISurrogateAttachments pSurrogateAttachments, IEmbeddedAttachments pEmbeddedAttachments, IUnsafeAttachments pUnsafeAttachments, ILinksAttachments pLinksAttachments, IAlias pAlias)
        {
            _surrogateAttachments = pSurrogateAttachments;
            _surrogateAttachments.SetAttachments(this);
            _embeddedAttachments = pEmbeddedAttachments;
            _unsafeAttachments = pUnsafeAttachments;
            _unsafeAttachments.SetAttachments(this);
            _linksAttachments = pLinksAttachments;
            _linksAttachments.SetAttachments(this);
            _alias = pAlias;
        }

        /// <summary>
        /// SynchronizationContext.Send runs the delegate synchronously, so pFiles and
        /// pEmbeddedAttachmentIndexes are fully filled when Persist returns.
        /// </summary>
        public void Persist(IPackage pPackage, DirectoryInfo pPackageFolder, string pEntryId, string pStoreId, object pSessionMapiObject, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes)
        {
            SendOrPostCallback method = a =>
            {
                var manageEmbedded = pPackage.Settings.ManageEmbeddedAttachments;

                using (var attachments = Email.MailItem.Attachments.WithComCleanup())
                {
                    PersistHelper(attachments.Resource, pPackageFolder, manageEmbedded, pFiles, pEmbeddedAttachmentIndexes);
                }
            };

            ThisAddIn.SyncContext.Send(method, null);
        }

        /// <summary>
        /// Only files that are valid, marked as surrogates and under the threshold are copied. For
        /// example, a 5 MB surrogate is copied into the folder and flagged WasSurrogate, while a
        /// 200 MB one stays a surrogate.
        /// </summary>
        public void CopyFilesBelowSurrogateThreshold(List<PackageFile> pFiles, DirectoryInfo pPackageFolder)
        {
            foreach (var file in pFiles)
            {
                if (file.Valid && file.IsSurrogate && file.Size < SURROGATE_SIZE_THRESHOLD)
                {
                    CopyFileBelowSurrogateThreshold(file, pPackageFolder);
                }
            }
        }

        /// <summary>
        /// Attachments to remove are collected by position and then removed from the highest
        /// position down, so no removal shifts a position still waiting to be removed. For example,
        /// with three attachments, embedded list [2] and pRemoveEmbedded false, positions 3 and 1
        /// are removed. Removing 1 then renumbers the embedded list to [1]. The mail is saved once
        /// at the end.
        /// </summary>
        public void Remove(bool pRemoveEmbedded, IPackage pPackage)
        {
            var indexesToRemove = new List<int>();

            using (var attachments = Email.MailItem.Attachments.WithComCleanup())
            {
                for (var i = attachments.Resource.Count; i >= 1; i--)
                {
                    RemoveHelper(pRemoveEmbedded, pPackage, indexesToRemove, i);
                }

                // The collection loop produces descending positions. Sorting ascending and walking
                // the list from its end keeps the removal order highest-first.
                indexesToRemove.Sort();

                for (var i = indexesToRemove.Count - 1; i >= 0; i--)
                {
                    var indexToRemove = indexesToRemove[i];
                    attachments.Resource.Remove(indexToRemove);

                    UpdateEmbeddedAttachmentIndexesList(pPackage, indexToRemove);
                }

                Email.MailItem.Save();
            }
        }

        /// <summary>
        /// A position is chosen unless it is in the package's embedded list and embedded removal
        /// was not asked for. A null list means nothing counts as embedded, so every position is
        /// chosen.
        /// </summary>
        private void RemoveHelper(bool pRemoveEmbedded, IPackage pPackage, List<int> indexesToRemove, int pIndex)
        {
            bool isEmbedded = false;

            if (pPackage.EmbeddedAttachmentIndexes != null)
            {
                isEmbedded = pPackage.EmbeddedAttachmentIndexes.Contains(pIndex);
            }

            if (pRemoveEmbedded || !isEmbedded)
            {
                indexesToRemove.Add(pIndex);
            }
        }

        public void Restore()
        {
            _surrogateAttachments.Restore();
            _unsafeAttachments.Restore();
        }

        public void AttachLinksFile(IPackage pPackage, string pEmailAddress, bool pSentItem)
        {
            _linksAttachments.Attach(pPackage, pEmailAddress, pSentItem);
        }

        public void AttachSurrogates(string[] pFilePaths)
        {
            _surrogateAttachments.AttachFiles(pFilePaths);
        }

        public bool HasSurrogate()
        {
            return _surrogateAttachments.HasSurrogate();
        }

        public bool IsSurrogate(Attachment pAttachment)
        {
            return _surrogateAttachments.IsSurrogate(pAttachment);
        }

        public void RemoveProperty(string pPropertySchemaName)
        {
            _surrogateAttachments.RemoveProperty(pPropertySchemaName);
        }

        public void RenameUnsafeAttachment(Attachment pAttachment)
        {
            _unsafeAttachments.Rename(pAttachment);
        }

        public bool IsUnsafeAttachment(Attachment pAttachment)
        {
            return _unsafeAttachments.IsUnsafeAttachment(pAttachment);
        }

        /// <summary>
        /// The surrogate suffix is checked first, and the unsafe one only when it is absent, so at
        /// most one revert is applied to the name.
        /// </summary>
        public string GetOriginalDisplayName(Attachment pAttachment)
        {
            var displayName = pAttachment.DisplayName;
            if (_surrogateAttachments.HasSuffix(pAttachment))
            {
                _surrogateAttachments.RevertDisplayName(ref displayName);
            }
            else if (_unsafeAttachments.HasSuffix(pAttachment))
            {
                _unsafeAttachments.RevertDisplayName(ref displayName);
            }

            return displayName;
        }

        /// <summary>
        /// Drops the removed position and lowers every greater position by one, so the list matches
        /// the shrunken collection. For example, [2,5] with 3 removed becomes [2,4], and [2,5] with
        /// 2 removed becomes [4]. A null list stays null.
        /// </summary>
        private void UpdateEmbeddedAttachmentIndexesList(IPackage pPackage, int pIndexBeingRemoved)
        {
            List<int> newList = null;

            if (pPackage.EmbeddedAttachmentIndexes != null)
            {
                newList = new List<int>(pPackage.EmbeddedAttachmentIndexes);
                newList.Remove(pIndexBeingRemoved);

                for (var i = 0; i < newList.Count; i++)
                {
                    if (newList[i] > pIndexBeingRemoved)
                    {
                        newList[i]--;
                    }
                }

                pPackage.EmbeddedAttachmentIndexes = newList.ToArray();
            }
        }

        private void PersistHelper(Microsoft.Office.Interop.Outlook.Attachments pAttachments, DirectoryInfo pPackageFolder, bool pManageEmbedded, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes)
        {
            // Outlook collections are 1-based, so positions run from 1 to Count. These same
            // numbers are stored as embedded indexes.
            for (var i = 1; i <= pAttachments.Count; i++)
            {
                using (var attachment = pAttachments[i].WithComCleanup())
                {
                    PersistAttachment(attachment.Resource, pPackageFolder, pManageEmbedded, pFiles, pEmbeddedAttachmentIndexes, i);
                }
            }
        }

        /// <summary>
        /// The target path uses the current alias, and the alias is advanced only after a file is
        /// saved, so skipped attachments use up no alias name. The embedded position is recorded
        /// whether or not the file was saved.
        /// </summary>
        private void PersistAttachment(Attachment pAttachment, DirectoryInfo pPackageFolder, bool pManageEmbedded, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes, int pIndex)
        {
            var isAttachmentEmbedded = _embeddedAttachments.IsEmbedded(pAttachment);

            var filePath = Path.Combine(pPackageFolder.FullName, _alias.ToString());

            if (ManageAttachment(pAttachment, isAttachmentEmbedded, pManageEmbedded))
            {
                pAttachment.SaveAsFile(filePath);
                var info = new FileInfo(filePath);

                var displayName = GetDisplayName(pAttachment);

                // Only the unsafe collaborator's revert is applied here. GetOriginalDisplayName
                // may use the surrogate revert instead.
                _unsafeAttachments.RevertDisplayName(ref displayName);

                // The alias is read again after saving, so the PackageFile's alias matches the
                // file name in filePath.
                var packageFile = new PackageFile(info, displayName, _alias.ToString());

                pFiles.Add(packageFile);

                _alias.Next();
            }

            if (isAttachmentEmbedded)
            {
                pEmbeddedAttachmentIndexes.Add(pIndex);
            }
        }

        /// <summary>
        /// Any existing file at the destination is deleted first, because File.Copy without
        /// overwrite throws if the target exists. Setting attributes to Normal clears flags such as
        /// read-only that the copy may carry over. The entry then points at the copy and is marked
        /// as a former surrogate.
        /// </summary>
        private void CopyFileBelowSurrogateThreshold(IPackageFile pPackageFile, DirectoryInfo pPackageFolder)
        {
            var destination = Path.Combine(pPackageFolder.FullName, pPackageFile.Alias);
            File.Delete(destination);
            File.Copy(pPackageFile.Path, destination);
            File.SetAttributes(destination, FileAttributes.Normal);
            pPackageFile.Path = destination;
            pPackageFile.IsSurrogate = false;
            pPackageFile.WasSurrogate = true;
        }

        /// <summary>
        /// Only embedded mail items are changed. A 60-character name becomes its first 50
        /// characters, trimmed, plus ".msg", while other attachment types keep their display name.
        /// </summary>
        private string GetDisplayName(Attachment pAttachment)
        {
            var displayName = pAttachment.DisplayName;

            if (pAttachment.Type == OlAttachmentType.olEmbeddeditem)
            {
                if (displayName.Length > MAX_MAIL_ITEM_FILE_NAME_LENGTH)
                {
                    displayName = displayName.Substring(0, MAX_MAIL_ITEM_FILE_NAME_LENGTH).Trim();
                }

                displayName += MAIL_ITEM_FILE_EXTENSION;
            }

            return displayName;
        }

        /// <summary>
        /// The links file is always skipped. An embedded attachment is saved only when the package
        /// settings ask for embedded attachments to be managed.
        /// </summary>
        private bool ManageAttachment(Attachment pAttachment, bool pEmbedded, bool pManageEmbedded)
        {
            return !_linksAttachments.IsLinksAttachment(pAttachment.DisplayName) &&
                   (pManageEmbedded || !pEmbedded);
        }
    }
}
