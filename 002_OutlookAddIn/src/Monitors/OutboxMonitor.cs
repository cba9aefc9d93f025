using System;
using OutlookAddIn.Extensions;
using OutlookAddIn.Entity;
using OutlookAddIn.Log;
using OutlookAddIn.Processors;
using OutlookAddIn.Settings;
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Monitors
{
	/// <summary>
	/// Polls the outbox on a timer and on each item add, and hands every item tagged with the
	/// process-email property to the preprocessor.
	/// </summary>
	public sealed class OutboxMonitor : AbstractMonitor, IOutboxMonitor
	{
        /// <summary>
        /// Poll interval in milliseconds, so 15000 is a scan every 15 seconds.
        /// </summary>
        private const int OUTBOX_TIMER_INTERVAL = 15000;
        /// <summary>
        /// Static, so the lock is shared by every OutboxMonitor instance, not just this one.
        /// </summary>
        private static readonly object _padlock = new object();
        private readonly MAPIFolder _outboxFolder;
        private readonly IPreprocessor _preprocessor;
        private readonly IExchangeState _exchangeState;
        private readonly IServerPolicy _serverPolicy;
        private delegate void FindOutboxItemsDelegate(bool pItemAdd);
        private FindOutboxItemsDelegate _findOutboxItemsDelegate;

        /// <summary>
        /// Initializes a new instance of the OutboxMonitor class.
        /// </summary>
        /// <param name="pOutbox">Items to monitor.</param>
        /// <param name="pPreprocessor">Preprocessing to perform when send button is clicked.</param>
        /// <param name="pExchangeState">Is exchange connected or in offline mode.</param>
        /// <param name="pServerPolicy">Server policy.</param>
        /// <param name="pWaitableTimer">Waitable event.</param>
        public OutboxMonitor(MAPIFolder pOutbox, IPreprocessor pPreprocessor, IExchangeState pExchangeState, IServerPolicy pServerPolicy, IWaitableTimer pWaitableTimer)
            : base(pOutbox, pWaitableTimer, OUTBOX_TIMER_INTERVAL)
        {
            _outboxFolder = pOutbox;
            _preprocessor = pPreprocessor;
            _exchangeState = pExchangeState;
            _serverPolicy = pServerPolicy;

            // Stored once so that ItemAdd can call BeginInvoke on it and return to Outlook without
            // waiting for the scan.
            _findOutboxItemsDelegate = FindOutboxItemsToProcess;
        }

        /// <summary>
        /// Referenced in wait thread when timer is triggered.
        /// </summary>
        protected override void TimerElapsed()
        {
            FindOutboxItemsToProcess();
        }

        /// <summary>
        /// Called when item is added to outbox.
        /// </summary>
        /// <param name="pItem">MailItem</param>
        protected override void ItemAdd(Object pItem)
        {
            // The scan runs on a thread-pool thread and passes true, so the server policy is
            // fetched before the outbox is scanned.
            _findOutboxItemsDelegate.BeginInvoke(true, null, null);
        }

        /// <summary>
        /// Find the emails with the property tag.
        /// </summary>
        /// <param name="pItemAdd">True if an item was added to the outbox</param>
        private void FindOutboxItemsToProcess(bool pItemAdd = false)
        {
            try
            {
                // Scans only while the store is connected to Exchange; in offline mode the timer
                // and ItemAdd do nothing.
                if (_exchangeState.IsConnectedToExchange(StoreID))
                {
                    // only process once at a time
                    lock (_padlock)
                    {
                        GetItemsToProcess(pItemAdd);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any failure, including a failed policy request, is logged and dropped; the next
                // timer tick retries.
                Logger.Log.Error("Processing outbox item", e);
            }
        }

        private void GetItemsToProcess(bool pItemAdd)
        {
            // possiblity multiple add ins running in a single client
            // we want them all have the same policy version, so request
            // policy before we check the outbox
            if (pItemAdd)
            {
                // Each add refreshes the policy so that several add-ins in one client all use the
                // same policy version; timer scans skip this.
                _serverPolicy.GetPolicyFromServer();
            }

            // call task in helper thread
            ThisAddIn.SyncContext.Send(GetItemsToProcessHelper, null);
        }

        /// <summary>
        /// Runs through SyncContext.Send, so the Outlook object model is touched only on the helper
        /// thread while the caller blocks.
        /// </summary>
        private void GetItemsToProcessHelper(Object pState)
        {
            // get email items in this folder with our property tag
            using (var itemsWrapper = Properties.GetItemsWithProperty(_outboxFolder, Properties.ProcessEmailTag).WithComCleanup())
            {
                // Outlook Items collections are 1-based, so the loop runs from 1 to Count
                // inclusive.
                for (int i = 1; i <= itemsWrapper.Resource.Count; ++i)
                {
                    // cast to mailitem
                    MailItem mailItem = itemsWrapper.Resource[i] as MailItem;

                    // compile attachments
                    _preprocessor.InitiateProcessing(mailItem);
                }
            }
        }
    }
}
