/*
 * Draws a progress bar from the byte counts in a shared PackageBytesTally and, the first time the
 * base class's Display runs, moves the bar's window into a status-bar window of the current
 * process's main window. EnsureProgressMeterAttached retries AttachProgressMeter on each Display
 * until SetParent succeeds. GetHandleToStatusBar finds the host window; subclasses can override it
 * and use FindWindowRecursively for a deeper search. This constructor passes no ProgressBar to the
 * base, so a subclass must assign _progressMeterCtrl before any handle or attach step.
 */
using System;
using System.Diagnostics;
using OutlookAddIn.Log;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;
using static OutlookAddIn.NativeMethods;

namespace OutlookAddIn.GUI
{
    public abstract class AbstractGlobalProgressMeter : AbstractProgressMeter
    {
        private const string STATUS_BAR_WINDOW_CLASS_NAME = "msctls_statusbar32";

        private const int PROGRESS_METER_TIMER_INTERVAL = 1000;

        private readonly PackageBytesTally _packageBytesTally;


        public AbstractGlobalProgressMeter (PackageBytesTally pPackageBytesTally, IAddinSettings pAddinSettings) : base(pAddinSettings)
        {
            _packageBytesTally = pPackageBytesTally;
        }


        protected override void GetProgressMeterData (out decimal dividend, out decimal divisor)
        {
            dividend = _packageBytesTally.BytesTransferred;
            divisor = _packageBytesTally.TotalBytes;
        }

        protected override void EnsureProgressMeterAttached()
        {
            // A failed attempt leaves _attached false, so the next Display tries again. With no
            // control there is nothing to attach.
            if (_attached == false && _progressMeterCtrl != null)
                AttachProgressMeter();
        }

        protected void EnsureHandleCreated()
        {
            // Reading Handle forces the native window to be created. The base methods skip any
            // control whose handle does not exist yet, and SetParent needs a real handle.
            if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated == false)
                _ = _progressMeterCtrl.Handle;
        }


        /// <summary>
        /// Searches depth-first. It first tries a direct child that matches class and caption, then
        /// recurses into each child in turn, and returns the first match or IntPtr.Zero.
        /// </summary>
        protected IntPtr FindWindowRecursively (IntPtr pHwndParent, string pClass, string pCaption)
        {
            IntPtr foundHwnd = FindWindowExW(pHwndParent, IntPtr.Zero, pClass, pCaption);

            if (foundHwnd == IntPtr.Zero)
            {
                IntPtr nextChildWindowHwnd = IntPtr.Zero;

                // Passing null for class and caption makes FindWindowExW return every child.
                // Passing the previous child as the start point walks the siblings one by one
                // until zero ends the loop.
                while ((nextChildWindowHwnd = FindWindowExW(pHwndParent, nextChildWindowHwnd, null, null)) != IntPtr.Zero)
                {
                    foundHwnd = FindWindowRecursively(nextChildWindowHwnd, pClass, pCaption);

                    if (foundHwnd != IntPtr.Zero)
                        break;
                }
            }

            return foundHwnd;
        }

        protected virtual IntPtr GetHandleToStatusBar()
        {
            IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;

            // Only direct children of the main window are checked. A zero main window or no match
            // returns zero, and attachment is skipped.
            return FindWindowExW(mainWindowHandle, IntPtr.Zero, STATUS_BAR_WINDOW_CLASS_NAME, null);
        }


        private void AttachProgressMeter()
        {
            try
            {
                IntPtr statusBarHwnd = GetHandleToStatusBar();

                if (statusBarHwnd != IntPtr.Zero)
                {
                    // SetParent returns the old parent, and a zero return is treated as failure.
                    // The next Display call will retry.
                    IntPtr hwndPrevParent = SetParent(_progressMeterCtrl.Handle, statusBarHwnd);

                    if (hwndPrevParent != IntPtr.Zero)
                    {
                        Logger.Log.Info("Global progress meter attached");
                        _attached = true;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so _attached stays false.
                Logger.Log.Error("Attaching global progress meter", e);
            }
        }
    }
}
