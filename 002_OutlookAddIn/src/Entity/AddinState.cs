/*
 * Tracks the add-in's connection and policy state as a bit-flag value and drives a one-shot ping
 * timer that keeps polling the server. State and UnauthorizedState are read and written under a
 * static lock. StateChanged fires outside that lock, and only when a value actually changes.
 * StartTimer arms the first ping one second out, and each elapse calls PingServer, which queries
 * the HTTP service and then picks the next interval from the resulting state. That interval is
 * long when connected and enabled, short when connected but disabled, and a doubling backoff while
 * disconnected, stopping after the retry limit.
 */
using System;
using System.Timers;
using OutlookAddIn.Log;
using Outlook = Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Settings;
using OutlookAddIn.Service;

namespace OutlookAddIn.Entity
{
    public class AddinState
        : IAddinState

    {
        #region Constructor(s)

        public AddinState(IAddinSettings pAddinSettings, IWaitableTimer pWaitableTimer)
        {
            // Starts disconnected with no policy, and the previous state matches, so
            // WasDisconnected is true before any update happens.
            _addinState = ADDIN_STATE.DISCONNECTED | ADDIN_STATE.NO_POLICY;
            _previousState = ADDIN_STATE.DISCONNECTED | ADDIN_STATE.NO_POLICY;
            _httpService = new RestService(pAddinSettings, this);
            _addinSettings = pAddinSettings;
            _serverPingTimer = pWaitableTimer;
            // The timer is one-shot and disabled until StartTimer. With AutoReset off, every later
            // ping must be scheduled by UpdateTimerInterval, and the first one fires one second
            // after StartTimer.
            _serverPingTimer.Enabled = false;
            _serverPingTimer.AutoReset = false;
            _serverPingTimer.Interval = SERVER_PING_TIMER_BASIC_INTERVAL;
            _retryCounter = 0;
            _serverPingTimer.Elapsed +=
                ServerPingTimer_Elapsed;
        }

        #endregion
        #region Member event(s)

        public event StateChangedEventHandler StateChanged;

        public delegate void StateChangedEventHandler(object sender, EventArgs e);

        #endregion
        #region Member variable(s)

        private const int SERVER_PING_TIMER_SHORT_INTERVAL = 30000;
        private const int SERVER_PING_TIMER_LONG_INTERVAL = 300000;
        private const int SERVER_PING_TIMER_BASIC_INTERVAL = 1000;
        /// <summary>
        /// Once the retry counter reaches this value, the elapsed handler stops the timer instead
        /// of pinging again.
        /// </summary>
        private const int SERVER_PING_RETRY_MAX_COUNT = 12;
        /// <summary>
        /// Mask of the flags that count as disabled; IsDisabled is true when any one of these bits
        /// is set in State.
        /// </summary>
        private const ADDIN_STATE DISABLED_MASK = (ADDIN_STATE)126;

        private readonly IWaitableTimer _serverPingTimer;
        /// <summary>
        /// Static, so this lock is shared by every AddinState instance, not only this one.
        /// </summary>
        private static readonly Object _padlock = new Object();
        private UNAUTHORIZED_STATE? _unauthorizedState;

        /// <summary>
        /// Tracks the add-in state prior to an update
        /// </summary>
        private ADDIN_STATE _previousState;

        /// <summary>
        /// Tracks the current add-in state
        /// </summary>
        private ADDIN_STATE _addinState;

        private IAddinSettings _addinSettings;

        private IHttpService _httpService;

        private int _retryCounter;

        /// <summary>
        /// Set on the first timer elapse and never cleared in this class; until then
        /// UpdateTimerIntervalBasedOnCurrentState does nothing.
        /// </summary>
        private bool _elapsed;

        #endregion
        #region Member variable accessor(s)

        public ADDIN_STATE State
        {
            get
            {
                lock (_padlock)
                {
                    return _addinState;
                }
            }
            set
            {
                bool valueChanged = false;
                lock (_padlock)
                {
                    valueChanged = ValueChanged(_addinState, value);
                    // The previous state is overwritten on every set, even when the value is
                    // equal, so WasDisconnected and Reconnected compare only against the last
                    // assignment.
                    _previousState = _addinState;
                    _addinState = value;
                }
                // The event is raised after the lock is released, so handlers can read State
                // without blocking; it passes null event args.
                if (valueChanged)
                    OnStateChanged(null);
            }
        }

        public UNAUTHORIZED_STATE? UnauthorizedState
        {
            get
            {
                lock (_padlock)
                {
                    return _unauthorizedState;
                }
            }
            set
            {
                bool valueChanged = false;
                lock (_padlock)
                {
                    valueChanged = ValueChanged(_unauthorizedState, value);
                    _unauthorizedState = value;
                }
                if (valueChanged)
                    OnStateChanged(null);
            }
        }

        #endregion
        #region Member function(s)

        protected virtual void OnStateChanged(EventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }

        public void Dispose()
        {
            _serverPingTimer.Dispose();
        }

        public void StartTimer()
        {
            // Locks on the timer object, the same lock that guards the elapsed flag and the
            // interval update, so a start cannot interleave with a reschedule.
            lock (_serverPingTimer)
            {
                _serverPingTimer.Start();
            }
        }

        /// <summary>
        /// Only update the server ping timer if it has elapsed. This is used in scenarios where
        /// the add-in state change needs to be temporarily ignored to avoid race conditions.
        /// </summary>
        public void UpdateTimerIntervalBasedOnCurrentState()
        {
            lock (_serverPingTimer)
            {
                // Before the first elapse the call is ignored, so state changes made during
                // start-up do not reschedule the pending first ping.
                if (_elapsed)
                    UpdateTimerInterval();
            }
        }

        public void PingServer()
        {
            // When already connected the version query is skipped; otherwise configuration is
            // fetched only after the version query succeeds. A version mismatch blocks the
            // configuration request in both cases.
            if (IsConnected() || _httpService.GetSupportedApiVersions().Success)
            {
                if (!VersionMismatch())
                    _httpService.GetConfiguration();
            }
            // Rescheduling comes after the requests, so the interval reflects whatever state they
            // leave behind.
            UpdateTimerIntervalBasedOnCurrentState();
        }

        public bool IsDisabled()
        {
            return (State & DISABLED_MASK) > 0;
        }

        public bool VersionMismatch()
        {
            return (State & ADDIN_STATE.VERSION_MISMATCH) == ADDIN_STATE.VERSION_MISMATCH;
        }

        public bool WebServicesUnavailable()
        {
            return (State & ADDIN_STATE.SERVICES_UNAVAILABLE) ==
                ADDIN_STATE.SERVICES_UNAVAILABLE;
        }

        public bool IsConnected()
        {
            return !((State & ADDIN_STATE.DISCONNECTED) == ADDIN_STATE.DISCONNECTED);
        }

        public bool WasDisconnected()
        {
            lock (_padlock)
            {
                return (_previousState & ADDIN_STATE.DISCONNECTED) ==
                    ADDIN_STATE.DISCONNECTED;
            }
        }

        /// <summary>
        /// True only when the state before the latest assignment had the disconnected flag and the
        /// current state does not.
        /// </summary>
        public bool Reconnected()
        {
            return WasDisconnected() && IsConnected();
        }

        public void SetConnectedState(bool pConnected)
        {
            // Goes through the State setter, so StateChanged fires only when the flag actually
            // flips.
            if (pConnected)
                State &= ~ADDIN_STATE.DISCONNECTED;
            else
                State |= ADDIN_STATE.DISCONNECTED;
        }

        public void UpdateState(ADDIN_STATE pState, bool pAdd)
        {
            if (pAdd)
                State |= pState;
            else
                State &= ~pState;
        }

        private void UpdateTimerInterval()
        {
            // Stopping first gives the new interval a fresh countdown; the Start at the end
            // re-arms the one-shot timer.
            _serverPingTimer.Stop();
            if (IsConnected() && !IsDisabled())
            {
                // A healthy connection resets the backoff, so a later outage starts again from a
                // two-second wait.
                _retryCounter = 0;
                _serverPingTimer.Interval = SERVER_PING_TIMER_LONG_INTERVAL;

            }
            else if (!IsConnected())
            {
                _retryCounter++;
                // The backoff doubles with each failure: retry 1 waits 2^1 × 1000 = 2000 ms, retry
                // 3 waits 8000 ms, and retry 12 waits 4,096,000 ms, about 68 minutes.
                _serverPingTimer.Interval = (Math.Pow(2, _retryCounter) * SERVER_PING_TIMER_BASIC_INTERVAL);
                Logger.Log.Info(
                    String.Format("Retrying connection ({0} out of {1}) in {2} seconds.", _retryCounter, SERVER_PING_RETRY_MAX_COUNT, _serverPingTimer.Interval / 1000));
            }
            else
            {
                // When connected but disabled, the timer polls every 30 seconds and leaves the
                // retry counter as it is.
                _serverPingTimer.Interval = SERVER_PING_TIMER_SHORT_INTERVAL;
            }
            _serverPingTimer.Start();
        }

        private void ServerPingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_serverPingTimer)
            {
                _elapsed = true;
            }
            // At 12 retries the handler logs and stops instead of pinging, and the timer stays
            // stopped until something starts it again.
            if (_retryCounter < SERVER_PING_RETRY_MAX_COUNT)
            {
                PingServer();
            }
            else
            {
                Logger.Log.Error(@"Retry limit reached. Connection failed.");
                _serverPingTimer.Stop();
            }
        }

        private bool ValueChanged(ADDIN_STATE pOld, ADDIN_STATE pNew)
        {
            return !(pOld == pNew);
        }

        private bool ValueChanged(UNAUTHORIZED_STATE? pOld, UNAUTHORIZED_STATE? pNew)
        {
            if (pOld != pNew)
                return true;
            // Two nulls compare equal, while a null against a value counts as a change, so first
            // setting or clearing the unauthorized state raises StateChanged.
            return !(pOld.HasValue == pNew.HasValue);
        }

        #endregion
    }
}
