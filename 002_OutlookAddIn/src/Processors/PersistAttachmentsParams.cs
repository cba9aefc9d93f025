/*
 * Bundles the package folder, the session MAPI object, the mail item's entry and store IDs, the
 * package and the email into one object. Every property has a private setter and is set only in
 * the constructor.
 */
using OutlookAddIn.Entity;
using System.IO;

namespace OutlookAddIn.Processors
{
    internal class PersistAttachmentsParams
    {
        public DirectoryInfo PackageFolder { get; private set; }
        public object SessionMapiObject { get; private set; }
        /// <summary>
        /// The entry ID and store ID identify the mail item by value, the same pair ResetEmail
        /// passes to GetItemFromID.
        /// </summary>
        public string MailItemEntryId { get; private set; }
        public string MailItemStoreId { get; private set; }
        public IPackage Package { get; private set; }
        public IEmail Email { get; private set; }

        public PersistAttachmentsParams(DirectoryInfo pPackageFolder, object pSessionMapiObject, string pMailItemEntryId, string pMailItemStoreId, IPackage pPackage, IEmail pEmail)
        {
            PackageFolder = pPackageFolder;
            // NOTE: Outlook object cannot be marshalled and passed to async task
            SessionMapiObject = pSessionMapiObject;
            MailItemEntryId = pMailItemEntryId;
            MailItemStoreId = pMailItemStoreId;
            Package = pPackage;
            Email = pEmail;
        }
    }
}
