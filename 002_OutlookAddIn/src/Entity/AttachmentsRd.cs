/*
 * Saves a mail's attachments into a package folder under sequential alias names and records which
 * attachment positions count as embedded. It can later remove attachments from the mail and keep
 * those positions correct. Persist reads the attachments through a Redemption session instead of
 * the Outlook object model. It looks the message up by entry ID and store ID on the supplied MAPI
 * session object and runs directly on the calling thread. Remove, display-name lookups and the
 * surrogate, unsafe and links work still go through Email.MailItem or the collaborators. Those
 * collaborators receive a back-reference to this instance in the constructor.
 */
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using Redemption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace OutlookAddIn.Entity
{
    public class AttachmentsRd : IAttachments
    {
        public IEmail Email { get; set; }

        /// <summary>
        /// 104857600 bytes is 100 MB. The strict less-than test below leaves a file of exactly 100
        /// MB as a surrogate.
        /// </summary>
        private const long SURROGATE_SIZE_THRESHOLD = 104857600; // 100MB

        private const string MAIL_ITEM_FILE_EXTENSION = ".msg";
        /// <summary>
        /// Embedded mail item names are truncated to this length before ".msg" is appended.
        /// </summary>
        private const int MAX_MAIL_ITEM_FILE_NAME_LENGTH = 50;// max length - alias length-backslash-extension
        private readonly ISurrogateAttachments _surrogateAttachments;
        private readonly IEmbeddedAttachments _embeddedAttachments;
        private readonly IUnsafeAttachments _unsafeAttachments;
        private readonly ILinksAttachments _linksAttachments;
        private readonly IAlias _alias;

        public AttachmentsRd(ISurrogateAttachments pSurrogateAttachments, IEmbeddedAttachments pEmbeddedAttachments, IUnsafeAttachments pUnsafeAttachments, ILinksAttachments pLinksAttachments, IAlias pAlias)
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
        /// The message is fetched fresh by entry ID and store ID rather than taken from
        /// Email.MailItem. pFiles and pEmbeddedAttachmentIndexes are filled in place.
        /// </summary>
        public void Persist(IPackage pPackage, DirectoryInfo pPackageFolder, string pEntryId, string pStoreId, object pSessionMapiObject, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes)
        {
            var manageEmbedded = pPackage.Settings.ManageEmbeddedAttachments;

            using (var rdoMail = GetRdoMailByIdentifier(pEntryId, pStoreId, pSessionMapiObject).WithComCleanup())
            {
                using (var rdoAttachments = rdoMail.Resource.Attachments.WithComCleanup())
                {
                    PersistHelper(rdoAttachments.Resource, pPackageFolder, manageEmbedded, pFiles, pEmbeddedAttachmentIndexes);
                }
            }
        }

        /// <summary>
        /// Copies only entries that are valid, surrogate and under 100 MB. For example, a 10 MB
        /// surrogate is copied and becomes a normal file, while a 150 MB one is left as it is.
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
        /// Positions are gathered from Count down to 1, sorted ascending, and then removed from the
        /// end of the sorted list, so the highest position goes first and lower positions keep
        /// their meaning. For example, with four attachments, embedded list [1,3] and
        /// pRemoveEmbedded false, positions 4 and 2 are removed. The embedded list becomes [1,3]
        /// after 4 and [1,2] after 2. The mail is saved once after all removals.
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

                indexesToRemove.Sort();

                for (var i = indexesToRemove.Count - 1; i >= 0; i--)
                {
                    var indexToRemove = indexesToRemove[i];
                    attachments.Resource.Remove(indexToRemove);

                    // to fix current package embedded attachments indexes
                    UpdateEmbeddedAttachmentIndexesList(pPackage, indexToRemove);
                }

                Email.MailItem.Save();
            }
        }

        /// <summary>
        /// An attachment is kept only when it is in the package's embedded list and pRemoveEmbedded
        /// is false. With a null list, every position is removed.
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

        /// <summary>
        /// Surrogate restoration runs before unsafe restoration.
        /// </summary>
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
        /// Only one revert applies. A surrogate suffix takes precedence, and the unsafe revert runs
        /// only when no surrogate suffix is found.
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
        /// Removes the deleted position and decrements every higher position. For example, [1,4,6]
        /// with 4 removed becomes [1,5]. A null list is left untouched.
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

        private void PersistHelper(RDOAttachments rdoAttachments, DirectoryInfo pPackageFolder, bool pManageEmbedded, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes)
        {
            // Redemption attachment collections are indexed from 1 here, and these indexes are
            // what end up in the embedded list.
            for (var i = 1; i <= rdoAttachments.Count; i++)
            {
                using (var rdoAttachment = rdoAttachments[i].WithComCleanup())
                {
                    PersistAttachment(rdoAttachment.Resource, pPackageFolder, pManageEmbedded, pFiles, pEmbeddedAttachmentIndexes, i);
                }
            }
        }

        /// <summary>
        /// The file path is built from the current alias before the manage decision, but the alias
        /// advances only after a save, so the next saved attachment reuses an unspent alias. The
        /// embedded collaborator receives an RDOAttachment, so it must be one that reads RDO
        /// attachments, such as EmbeddedAttachmentsRd.
        /// </summary>
        private void PersistAttachment(RDOAttachment pAttachment, DirectoryInfo pPackageFolder, bool pManageEmbedded, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes, int pIndex)
        {
            var isAttachmentEmbedded = _embeddedAttachments.IsEmbedded(pAttachment);

            var filePath = Path.Combine(pPackageFolder.FullName, _alias.ToString());

            if (ManageAttachment(pAttachment, isAttachmentEmbedded, pManageEmbedded))
            {
                pAttachment.SaveAsFile(filePath);
                var info = new FileInfo(filePath);

                var displayName = GetDisplayName(pAttachment);

                // Only the unsafe revert is applied to the saved name. The surrogate revert is not
                // used here.
                _unsafeAttachments.RevertDisplayName(ref displayName);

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
        /// A new Redemption session is pointed at the caller's MAPI session object by assigning
        /// MAPIOBJECT. The message is then looked up by entry ID and store ID, with Type.Missing
        /// passed for the optional flags argument.
        /// </summary>
        private RDOMail GetRdoMailByIdentifier(string pEntryId, string pStoreId, object pSessionMapiObject)
        {
            RDOMail rdoMail;
            using (var rdoSession = RedemptionLoader.new_RDOSession().WithComCleanup())
            {
                rdoSession.Resource.MAPIOBJECT = pSessionMapiObject;
                
                rdoMail = rdoSession.Resource.GetMessageFromID(pEntryId, pStoreId, Type.Missing);
            }

            return rdoMail;
        }

        /// <summary>
        /// The existing destination is deleted so File.Copy, which does not overwrite, can succeed.
        /// Attributes are reset to Normal, and the entry is repointed and flagged as a former
        /// surrogate.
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
        /// For an embedded mail item, a 70-character name becomes its first 50 characters with
        /// trailing spaces trimmed, plus ".msg". Other types return the display name unchanged.
        /// </summary>
        private string GetDisplayName(RDOAttachment pAttachment)
        {
            var displayName = pAttachment.DisplayName;

            if (pAttachment.Type == rdoAttachmentType.olEmbeddedItem)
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
        /// An attachment is saved unless its name matches the links-file pattern. Embedded
        /// attachments are saved only when the package settings allow it.
        /// </summary>
        private bool ManageAttachment(RDOAttachment pAttachment, bool pEmbedded, bool pManageEmbedded)
        {
            return !_linksAttachments.IsLinksAttachment(pAttachment.DisplayName) &&
                   (pManageEmbedded || !pEmbedded);
        }
    }
}
