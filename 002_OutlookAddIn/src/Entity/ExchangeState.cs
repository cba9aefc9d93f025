/*
 * Watches whether Outlook is connected to Exchange, both for the primary session and for the
 * account that delivers to a given store. Outlook object-model checks are marshalled synchronously
 * through ThisAddIn.SyncContext.Send, so a caller on a timer thread blocks until the check has run
 * on the add-in's context. StartTimer sets up a one-shot ten-second timer whose handler recomputes
 * the primary connection state. The handler raises StateChanged with empty args when that state
 * flips, and always re-arms itself. Errors are logged: during polling the cached state stays
 * unchanged, and during account lookups the result is not connected.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using Newtonsoft.Json;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Entity
{
    public class ExchangeState
        : IExchangeState

    {
        #region Constructor(s)

        public ExchangeState(Outlook.Application pApplication, IWaitableTimer pWaitableTimer)
        {
            _application = pApplication;
            _exchangeConnectionStateTimer = pWaitableTimer;

            // The cached value is seeded here, so the first timer tick raises StateChanged only on
            // a real change.
            _connectedToExchange = IsPrimaryAccountConnectedToExchange();
        }

        #endregion

        #region Member event(s)

        public event StateChangedEventHandler StateChanged;

        public delegate void StateChangedEventHandler(object sender, EventArgs e);

        #endregion

        #region Member variable(s)

        private const int EXCHANGE_CONNECTION_STATE_TIMER_INTERVAL = 10000;
        private IWaitableTimer _exchangeConnectionStateTimer;
        private readonly Outlook.Application _application;
        /// <summary>
        /// Static, so it is shared by every instance; in this class only the ConnectedToExchange
        /// getter takes it.
        /// </summary>
        private static readonly Object _padlock = new Object();
        private bool _connectedToExchange;
        
        #endregion

        #region Member variable accessor(s)

        public bool ConnectedToExchange
        {
            get
            {
                lock (_padlock)
                {
                    return _connectedToExchange;
                }
            }
        }

        #endregion

        #region Member function(s)

        protected virtual void OnStateChanged(EventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }

        private void _exchangeConnectionStateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                bool exchangeConnectionState = IsPrimaryAccountConnectedToExchange();
                // Only a flip between true and false raises the event; an unchanged result stays
                // silent.
                if (_connectedToExchange != exchangeConnectionState)
                {
                    _connectedToExchange = exchangeConnectionState;
                    OnStateChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(@"Getting exchange connection state", ex);
            }
            finally
            {
                // The timer is one-shot, so restarting it in finally keeps polling every ten
                // seconds even after an exception.
                _exchangeConnectionStateTimer.Start();
            }
        }


        private bool IsAccountAssociatedWithStoreConnected(string pStoreID)
        {
            // The session and the accounts are wrapped so the using blocks dispose them once the
            // lookup finishes.
            using (var session = _application.Session.WithComCleanup())
            using (var accounts = session.Resource.Accounts.WithComCleanup())
            {
                if (IsAccountAssociatedWithStoreConnectedHelper(pStoreID, accounts.Resource, session.Resource))
                    return true;
            }
            return false;
        }
        private bool IsAccountAssociatedWithStoreConnectedHelper(string pStoreID, Outlook.Accounts pAccounts, Outlook.NameSpace pSession)
        {
            try
            {
                // Enumerates the session's accounts and stops at the first one whose delivery
                // store matches and is connected; an exception during enumeration is logged and
                // yields false.
                foreach (Outlook.Account account in pSession.Accounts.ComLinq<Outlook.Account>())
                {
                    if (IsAccountConnectedToExchange(account, pStoreID))
                        return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(@"Getting exchange connection state", ex);
            }
            return false;
        }
        private bool IsAccountConnectedToExchange(Outlook.Account pAccount, string pStoreID)
        {
            using (var session = _application.Session.WithComCleanup())
            using (var store = pAccount.DeliveryStore.WithComCleanup())
            {
                return IsAccountConnectedToExchangeHelper(pAccount, pStoreID, store.Resource, session.Resource);
            }
        }
        private bool IsAccountConnectedToExchangeHelper(Outlook.Account pAccount, string pStoreID, Outlook.Store pStore, Outlook.NameSpace pSession)
        {
            // An account without a delivery store cannot match any store ID, so it is reported as
            // not connected.
            if (pStore == null)
            {
                Logger.Log.Debug(
                    String.Format("Delivery store is null for account {0}",
                        pAccount.DisplayName));
                return false;
            }
            // Store IDs are compared with ordinal string equality; a matching store whose account
            // is not in a connected mode still returns false.
            if (pStore.StoreID == pStoreID)
            {
                Logger.Log.Debug(
                    String.Format("Store identifiers match"));

                if (IsConnectedToExchange(pAccount.ExchangeConnectionMode, pSession))
                {
                    Logger.Log.Debug(
                        String.Format("Account {0} connected to exchange",
                            pAccount.DisplayName));
                    return true;
                }
            }
            return false;
        }
        public void Dispose()
        {
            _exchangeConnectionStateTimer?.Dispose();
        }

        public bool IsConnectedToExchange(string pStoreID)
        {
            bool connected = false;

            // Use ThisAddin's synchronization context
            ThisAddIn.SyncContext.Send(s =>
            {
                connected = IsAccountAssociatedWithStoreConnected(pStoreID);
            }, null);

            Logger.Log.Debug(
                String.Format("Account associated with store ID {0} has exchange connection state {1}",
                pStoreID, connected));

            return connected;
        }

        public void StartTimer()
        {
            // The timer settings and the handler subscription are applied here rather than in the
            // constructor, so no polling happens until this method is called.
            _exchangeConnectionStateTimer.Interval = EXCHANGE_CONNECTION_STATE_TIMER_INTERVAL;
            _exchangeConnectionStateTimer.AutoReset = false;
            _exchangeConnectionStateTimer.Enabled = false;
            _exchangeConnectionStateTimer.Elapsed +=
                _exchangeConnectionStateTimer_Elapsed;
            _exchangeConnectionStateTimer.Start();
        }

        public bool IsPrimaryAccountConnectedToExchange()
        {
            bool connected = false;

            // Use ThisAddin's synchronization context
            ThisAddIn.SyncContext.Send(s =>
            {
                using (var session = _application.Session.WithComCleanup())
                {
                    // Uses the session-level connection mode rather than the mode of any one
                    // account.
                    connected = IsConnectedToExchange(session.Resource.ExchangeConnectionMode,
                        session.Resource);
                }
            }, null);

            return connected;
        }

        public bool IsConnectedToExchange(Outlook.OlExchangeConnectionMode pExchangeConnectionMode,
            Outlook.NameSpace pSession)
        {
            bool connected = false;

            // Use ThisAddin's synchronization context
            ThisAddIn.SyncContext.Send(s =>
            {
                // Cached-connected and online modes count as connected. With no Exchange, the
                // session's Offline flag decides. Any other mode, such as the offline or
                // disconnected ones, leaves connected false.
                switch (pExchangeConnectionMode)
                {
                    case Outlook.OlExchangeConnectionMode.olNoExchange:
                        connected = !pSession.Offline;
                        break;
                    case Outlook.OlExchangeConnectionMode.olCachedConnectedHeaders:
                    case Outlook.OlExchangeConnectionMode.olCachedConnectedDrizzle:
                    case Outlook.OlExchangeConnectionMode.olCachedConnectedFull:
                    case Outlook.OlExchangeConnectionMode.olOnline:
                        connected = true;
                        break;
                }
            }, null);

            return connected;
        }
        #endregion
    }
}
