/*
 * Drives a WinForms ProgressBar from a ratio that subclasses supply, polled by a one-shot timer
 * that re-arms itself. StartTimer sets a flag and starts the timer. Each Elapsed runs Update and
 * then restarts the timer only while the flag is still set, so ticks never overlap. Update is
 * serialised under _padlock, and every method that touches the control moves itself onto the
 * control's thread with BeginInvoke. All of them do nothing for a null control or one without a
 * handle. One constructor takes an existing bar; the other leaves the control for a subclass to
 * create.
 */
using System;
using System.Timers;
using System.Windows.Forms;
using OutlookAddIn.Settings;
using Timer = System.Timers.Timer;

namespace OutlookAddIn.GUI
{
    public abstract class AbstractProgressMeter : IDisposable
    {
        private const int PROGRESS_METER_TIMER_INTERVAL = 1000;


        /// <summary>
        /// BeginInvoke needs a delegate type that carries Display's bool argument; MethodInvoker
        /// fits only the parameterless calls.
        /// </summary>
        private delegate void DisplayProgressMeterDelegate (bool pDisplay);

        /// <summary>
        /// Serialises Update whether it comes from the timer thread or an outside caller.
        /// </summary>
        private readonly object _padlock = new object();

        private DisplayProgressMeterDelegate _displayDelegate;
        private IAddinSettings _addinSettings;
        /// <summary>
        /// This flag is read and written only under the lock on _progressMeterTimer. A StopTimer
        /// that lands between a tick's Update and its re-arm therefore stops the restart.
        /// </summary>
        private bool _progressTimerEnabled;
        protected Timer _progressMeterTimer;
        protected ProgressBar _progressMeterCtrl;
        protected bool _attached;


        protected AbstractProgressMeter (ProgressBar pProgressBar, IAddinSettings pAddinSettings)
        {
            _progressMeterCtrl = pProgressBar;
            _addinSettings = pAddinSettings;

            // Forcing the handle lets the IsHandleCreated checks pass and makes InvokeRequired
            // meaningful before the bar is ever shown.
            if (pProgressBar.IsHandleCreated == false)
                _ = pProgressBar.Handle;

            Initialize();
        }

        protected AbstractProgressMeter (IAddinSettings pAddinSettings)
        {
            _addinSettings = pAddinSettings;

            Initialize();
        }


        private void Initialize()
        {
            _displayDelegate = Display;
            // AutoReset false makes the timer fire once per Start. The next tick comes 1000 ms
            // after the Elapsed handler re-arms it.
            _progressMeterTimer = new Timer { Interval = PROGRESS_METER_TIMER_INTERVAL, AutoReset = false, Enabled = false };
            _progressMeterTimer.Elapsed += ProgressMeterTimer_Elapsed;
        }

        protected virtual void EnsureProgressMeterAttached()
        {
            // The base default just records "not attached"; global meters override it to reparent
            // the bar.
            _attached = false;
        }

        protected abstract void GetProgressMeterData (out decimal dividend, out decimal divisor);

        public void Dispose()
        {
            _progressMeterTimer.Dispose();
        }


        public void StartTimer()
        {
            // Locking the timer object keeps the flag and Start/Stop in step with the re-arm check
            // in ProgressMeterTimer_Elapsed.
            lock (_progressMeterTimer)
            {
                _progressTimerEnabled = true;
                _progressMeterTimer.Start();
            }
        }

        public void StopTimer()
        {
            lock (_progressMeterTimer)
            {
                _progressTimerEnabled = false;
                _progressMeterTimer.Stop();
            }
        }

        public void Display (bool pDisplay)
        {
            if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated)
            {
                // Off the control's thread, the same call is queued onto it and this call returns
                // before the change is applied.
                if (_progressMeterCtrl.InvokeRequired)
                {
                    _progressMeterCtrl.BeginInvoke(_displayDelegate, pDisplay);
                    return;
                }

                // Attaching runs before the visibility change, so the bar shows up in its new
                // parent.
                EnsureProgressMeterAttached();
                _progressMeterCtrl.Visible = pDisplay;
            }
        }

        public void Finish()
        {
            if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated)
            {
                if (_progressMeterCtrl.InvokeRequired)
                {
                    _progressMeterCtrl.BeginInvoke((MethodInvoker)Finish);
                    return;
                }

                // Forces a full bar whatever the tally says; Reset forces it back to empty.
                _progressMeterCtrl.Value = 100;
            }
        }

        public void Reset()
        {
            if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated)
            {
                if (_progressMeterCtrl.InvokeRequired)
                {
                    _progressMeterCtrl.BeginInvoke((MethodInvoker)Reset);
                    return;
                }

                _progressMeterCtrl.Value = 0;
            }
        }

        public void Update()
        {
            lock (_padlock)
            {
                UpdateProgressMeter();
            }
        }


        /// <summary>
        /// Converts the ratio to a truncated percentage: 250/1000 gives 25 and 999/1000 gives 99. A
        /// result outside 0..100, such as 1200/1000, keeps the current value. A zero divisor shows
        /// an empty bar.
        /// </summary>
        private int CalculateProgressPercentage (decimal pDividend, decimal pDivisor)
        {
            if (pDivisor != decimal.Zero)
            {
                int progress = (int)((pDividend / pDivisor) * 100);

                if (progress >= 0 && progress <= 100)
                    return progress;

                return _progressMeterCtrl.Value;
            }

            return 0;
        }

        private void ProgressMeterTimer_Elapsed (object sender, ElapsedEventArgs e)
        {
            // Update runs before the re-arm, so the next interval starts only after this tick's
            // work has been queued or done.
            Update();

            lock (_progressMeterTimer)
            {
                if (_progressTimerEnabled)
                    _progressMeterTimer.Start();
            }
        }


        private void UpdateProgressMeter()
        {
            if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated)
            {
                if (_progressMeterCtrl.InvokeRequired)
                {
                    // On the timer thread this queues the update onto the UI thread. The tally is
                    // then read when the queued call runs, not when the tick fired.
                    _progressMeterCtrl.BeginInvoke((MethodInvoker)UpdateProgressMeter);
                    return;
                }

                GetProgressMeterData(out decimal dividend, out decimal divisor);

                int progress = CalculateProgressPercentage(dividend, divisor);

                // Because the percentage is kept within 0..100, it fits the ProgressBar's default
                // Minimum and Maximum.
                _progressMeterCtrl.Value = progress;
            }
        }
    }
}
