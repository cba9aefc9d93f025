/*
 * Declares the attachment work done on the IEmail held in the settable Email property: persisting
 * files to a package folder together with the message's entry and store IDs, removing and
 * restoring attachments, attaching surrogates and a links file, and checking, renaming or reading
 * the names of single attachments.
 */
namespace OutlookAddIn.Entity
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Microsoft.Office.Interop.Outlook;


    using Log;

    public interface IAttachments
    {
        IEmail Email { get; set; }

        void Persist(IPackage pPackage, DirectoryInfo pPackageFolder, String pEntryId, String pStoreId, Object pSessionMapiObject, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes);
        void CopyFilesBelowSurrogateThreshold(List<PackageFile> pFiles, DirectoryInfo pPackageFolder);
        void Remove(bool pRemoveEmbedded, IPackage pPackage);
        void Restore();
        void AttachLinksFile(IPackage pPackage, String pEmailAddress, bool pSentItem);
        void AttachSurrogates(string[] pFilePaths);
        bool HasSurrogate();
        bool IsSurrogate(Attachment pAttachment);
        void RemoveProperty(string pPropertySchemaName);
        void RenameUnsafeAttachment(Attachment pAttachment);
        bool IsUnsafeAttachment(Attachment pAttachment);
        string GetOriginalDisplayName(Attachment pAttachment);
    }
}
