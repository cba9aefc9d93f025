/*
 * Shared base for the package processors: it holds a package store, an entity factory and the
 * Outlook application, and gives subclasses two cleanup helpers. ResetEmail returns a handled mail
 * item to the user by removing its tags, moving it to Drafts in its own store, saving it,
 * reopening it by entry ID and displaying it, and then drops the package. RemovePackage, which
 * ResetEmail also calls, deletes the package folder and hides and disposes the package view.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;

namespace OutlookAddIn.Processors
{
    public class AbstractProcessor
    {
        /// <summary>
        /// Attempt to upload a package this many times
        /// </summary>
        protected const int PACKAGE_FAULT_LIMIT = 5;

        /// <summary>
        /// Package store to record and retrive Packages
        /// </summary>
        protected readonly IPackageStore _packageStore = null;
        /// <summary>
        /// Factory to generate entities
        /// </summary>
        protected readonly IEntityFactory _entityFactory = null;
        /// <summary>
        /// Active Outlook appplication
        /// </summary>
        protected readonly Application _application = null;

        /// <summary>
        /// Stores the three dependencies as given, with no null checks, for subclasses to use.
        /// </summary>
        public AbstractProcessor(IPackageStore pPackageStore, IEntityFactory pEntityFactory, Application pApplication)
        {
            _packageStore = pPackageStore;
            _entityFactory = pEntityFactory;
            _application = pApplication;
        }

        /// <summary>
        /// Setting a mailitem back to a state after its been handled 
        /// </summary>
        /// <param name="pMailItem"></param>
        /// <param name="pPackage"></param>
        /// <param name="pApplication"></param>
        protected void ResetEmail(ref MailItem pMailItem, IPackage pPackage, Application pApplication)
        {
            // With no mail item there is nothing to restore, so only the package is dropped; a
            // null package is also tolerated.
            if (pMailItem == null)
            {
                RemovePackage(pPackage);
                return;
            }

            // The store ID is read before the move so that the Drafts folder of the same store is
            // used and the moved item can be looked up in that store afterwards.
            string storeID = ((MAPIFolder)pMailItem.Parent).StoreID;
            string guid = pPackage?.GUID;

            FolderManager folderManager = new FolderManager(pApplication);
            string newEmailEntryID = string.Empty;
            using (var draftFolder = folderManager.GetFolderFromStore(OlDefaultFolders.olFolderDrafts, storeID).WithComCleanup())
            {
                IEmail mail = _entityFactory.CreateEmail(pMailItem);

                // All three tags are removed before the move, so the draft no longer carries the
                // markers the processors set.
                mail.Properties.RemoveProperty(Properties.ProcessEmailTag);
                mail.Properties.RemoveProperty(Properties.PackageGuidTag);
                mail.Properties.RemoveProperty(Properties.IgnoreEmailTag);

                // Because pMailItem is passed by ref, the caller receives the moved item, and its
                // new entry ID is kept for the lookup below.
                pMailItem = mail.Move(draftFolder.Resource);
                newEmailEntryID = pMailItem.EntryID;

                // re-aquire mail item object
                mail = _entityFactory.CreateEmail(pMailItem);
                // WORKAROUND: http://download.microsoft.com/documents/invoke/2012/dec/7/addressing_cannot_show_this_form_issue_for_4017.docx
                mail.DeliveryDate.Revert();
                // The item is re-wrapped after the move and saved with its delivery date reverted,
                // inside the Drafts using block.
                mail.Save();
            }

            // WORKAROUND: http://download.microsoft.com/documents/invoke/2012/dec/7/addressing_cannot_show_this_form_issue_for_4017.docx
            using (var ns = _application.Session.WithComCleanup())
            {
                // The item is fetched again through the session by entry ID and store ID and shown
                // non-modally; nothing is shown if the lookup returns null.
                using (var newMailItem = ((MailItem)ns.Resource.GetItemFromID(newEmailEntryID, storeID)).WithComCleanup())
                {
                    if (newMailItem.Resource != null)
                    {
                        newMailItem.Resource.Display(false);
                    }
                }
            }
            // The package is removed only after the email has been shown.
            RemovePackage(pPackage);
        }

        /// <summary>
        /// Removed package from store
        /// </summary>
        /// <param name="pPackage"></param>
        protected void RemovePackage(IPackage pPackage)
        {
            // A null package is ignored; otherwise its folder is removed first, then its view is
            // hidden and disposed.
            if (pPackage != null)
            {
                _packageStore.RemovePackageFolder(pPackage);
                pPackage.View.DisplayView(false);
                pPackage.View.DisposeView();
            }
        }
    }
}
