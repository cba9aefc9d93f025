using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using OutlookAddIn.Processors;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Monitors
{
	/// <summary>
	/// Finds tagged sent items, either on a timer or as they arrive, and passes them to the sent
	/// item processor.
	/// </summary>
	public sealed class SentItemMonitor : AbstractMonitor, ISentItemMonitor
	{
        /// <summary>
        /// Poll interval in milliseconds, so 30000 is a scan every 30 seconds.
        /// </summary>
        private const int SENT_ITEMS_TIMER_INTERVAL = 30000;
        private readonly MAPIFolder _sentItemsFolder;
        private readonly IPackageStore _packageStore;
        private readonly IEntityFactory _entityFactory;
        private delegate void ModifySentItemDelegate(MailItem pMailItem);
        private readonly ModifySentItemDelegate _modifySentItem;

		/// <summary>
		/// One-shot timer that checks for processed outbox items and
		/// adds a SentItemModification property to the sent items.
		/// </summary>
        public SentItemMonitor(
			MAPIFolder pSentItemsFolder, 
			IPackageStore pPackageStore, 
			IEntityFactory pEntityFactory,
			IWaitableTimer pWaitableTimer,
			ISentItemProcessor pSentItemProcessor)
			: base(pSentItemsFolder, pWaitableTimer, SENT_ITEMS_TIMER_INTERVAL)
		{
			_packageStore = pPackageStore;
            _sentItemsFolder = pSentItemsFolder;
            _entityFactory = pEntityFactory;
            // Only the ModifySentItem delegate is kept, so that it can be run with BeginInvoke.
            _modifySentItem = pSentItemProcessor.ModifySentItem;
		}

        protected override void TimerElapsed()
        {
            SendOrPostCallback modifySentItemsCallback = delegate(object state)
            {
                // get a list of package folders we are dealing with
                ArrayList packageFolderListCopy = _packageStore.GetPackageFolderListCopy();

                // get the sent items from the sentitems folder of the original email 
                // that have been tagged
                Items taggedItems = null;
                // When no package folders are being tracked, the Sent Items search is skipped
                // entirely.
                if (packageFolderListCopy.Count > 0)
                {
                    taggedItems = Properties.GetItemsWithProperty(_sentItemsFolder, Properties.PackageGuidTag);
                }

                if (taggedItems != null)
                {
                    // for each mailitem
                    for (int i = 1; i <= taggedItems.Count; ++i)
                    {
                        // Items that are not MailItems come back as null from the cast and are
                        // skipped.
                        MailItem mailItem = taggedItems[i] as MailItem;

                        if (mailItem != null)
                        {
                            // invoke lightweight path on a background thread... this will 
                            // keep us from trying to delete items outside of the helper
                            // thread. if undo occurs, we don't want to deal with deleted
                            // items.
                            _modifySentItem.BeginInvoke(mailItem, null, null);
                        }
                    }

                    // The collection is released here on the helper thread; the mail items passed
                    // on are not released in this method.
                    taggedItems.ReleaseComObject();
                }
            };

            // modify the items in the helper thread
            ThisAddIn.SyncContext.Send(modifySentItemsCallback, null);            
        }

        protected override void ItemAdd(Object pItem)
        {
            // The callback runs synchronously through Send, so these locals are set by the time
            // Send returns.
            bool processEmail = false;
            MailItem mailItem = null;

            // modify the items in the helper thread
            SendOrPostCallback callback = delegate(object a)
            {
                // cast default Outlook items (objects) as MailItems
				if (pItem is MailItem)
				{
					mailItem = pItem as MailItem;

                    // check if the mailtiem has the properties
                    IEmail email = _entityFactory.CreateEmail(mailItem);
                    // Only items that carry the package GUID tag are modified.
                    if (email.Properties.HasProperty( Properties.PackageGuidTag ))
                    {
                        processEmail = true;
                    }
                }
            };

            ThisAddIn.SyncContext.Send(callback, null);

            // Runs after Send returns, so the modification happens on a background thread, not the
            // helper thread.
            if (processEmail)
            {
                // invoke lightweight path in background thread
                _modifySentItem.BeginInvoke(mailItem, null, null);
            }
        }
	}
}
