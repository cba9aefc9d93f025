using System;
using System.Timers;
using OutlookAddIn.Log;

namespace OutlookAddIn.Entity
{
    /// <summary>
    /// This class inherits <code>System.Timers.Timer</code> and thus would
    /// be expected to inherit behavior when calling the base class' method;
    /// however when the Elapsed event of the Timer occurs in some cases
    /// when the computer comes out of hibernation the outlook add-in
    /// throws a null reference exception.  My best guess is that this
    /// is a threading issue, i.e., the Elapsed event is going off while
    /// the add-in has been disabled in outlook, e.g., when the computer
    /// is hibernating.  This class therefore subclasses the Timer class
    /// and acquires a lock, i.e., the _padlock object, when the 
    /// Elapsed event is being processed.  It also checks whether the
    /// timer has been disposed and sets AutoReset to false if this has
    /// been the case.
    /// </summary>
    internal class WaitableTimer
        : Timer, IWaitableTimer

    {
        #region Member event(s)

        /// <summary>
        /// Hides Timer.Elapsed, so subscribers go through the locked wrapper below. Code that holds
        /// a plain Timer reference subscribes to the base event and skips the wrapper.
        /// </summary>
        public new event ElapsedEventHandler Elapsed;

        /// <summary>
        /// Locking object for this class
        /// </summary>
        private readonly Object _padlock = new Object();

        private bool _disposed = false;

        #endregion

        #region Constructor(s)

        public WaitableTimer()
        {
            base.Elapsed += WaitableTimer_Elapsed;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Holding the lock while the handlers run means Dispose
        /// waits for a tick in progress to finish.
        /// </summary>
        private void WaitableTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_padlock)
            {
                // A tick already queued when Dispose ran still arrives here. It is dropped, and
                // AutoReset is turned off so no further ticks are queued.
                if (_disposed)
                {
                    AutoReset = false;
                    return;
                }
                // Subscriber handlers run inside the lock, so a handler that calls Dispose on this
                // timer takes the same lock again on the same thread, which Monitor permits.
                OnElapsed(sender, e);
            }
        }

        /// <summary>
        /// Fires this object's elapsed event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnElapsed(object sender, ElapsedEventArgs e)
        {
            if (Elapsed != null) Elapsed(sender, e);
        }

        #endregion


        /// <summary>
        /// This sets the private member disposed variable upon disposal
        /// which serves as a mechanism to halt the processing of the
        /// event.  
        /// </summary>
        public new void Dispose()
        {
            // The flag is set under the same lock as the Elapsed check, so no handler starts after
            // Dispose returns.
            lock (_padlock)
            {
                Stop();

                base.Dispose();

                _disposed = true;

                Logger.Log.Debug("Timer stopped");
            }
        }

        #region Interface
        /// <summary>
        /// The explicit interface members forward to the base Timer members, so interface callers
        /// and class callers see the same values.
        /// </summary>
        bool IWaitableTimer.AutoReset
        {
            get
            {
                return AutoReset;
            }

            set
            {
                AutoReset = value;
            }
        }
        bool IWaitableTimer.Enabled
        {
            get
            {
                return Enabled;
            }
            set
            {
                Enabled = value;
            }
        }
        double IWaitableTimer.Interval
        {
            get
            {
                return Interval;
            }
            set
            {
                Interval = value;
            }
        }

        void IWaitableTimer.Close()
        {
            Close();
        }
        void IWaitableTimer.Start()
        {
            Start();
        }
        void IWaitableTimer.Stop()
        {
            Stop();
        }
        #endregion

    }
}
