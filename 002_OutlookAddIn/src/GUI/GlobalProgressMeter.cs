/*
 * Builds the global progress meter: a hidden, continuous, unthemed bar of fixed size and colours
 * whose handle is created at once. Its host window is found in two steps. First it looks for the
 * bottom dock child of the main window by class and title. Then it searches that dock's
 * descendants depth-first for the status-bar class. If the dock is missing, it returns zero and
 * the bar stays unattached.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;
using static OutlookAddIn.NativeMethods;

namespace OutlookAddIn.GUI
{
    internal class GlobalProgressMeter : AbstractGlobalProgressMeter
    {
        private const string STATUS_BAR_ROOT_WINDOW_CLASS_NAME = "MsoCommandBarDock";
        private const string STATUS_BAR_ROOT_WINDOW_TITLE     = "MsoDockBottom";
        private const string STATUS_BAR_WINDOW_CLASS_NAME     = "NetUIHWND";

        /// <summary>
        /// Size and position in pixels. After SetParent, Left and Top are measured from the new
        /// parent's client area.
        /// </summary>
        private const int PROGRESS_METER_WIDTH  = 88;
        private const int PROGRESS_METER_HEIGHT = 10;
        private const int PROGRESS_METER_LEFT   = 200;
        private const int PROGRESS_METER_TOP    = 7;


        public GlobalProgressMeter (PackageBytesTally pPackageBytesTally, IAddinSettings pAddinSettings) : base(pPackageBytesTally, pAddinSettings)
        {
            // The base constructor used here leaves the control null, so it is created before
            // EnsureHandleCreated and before any Display call.
            _progressMeterCtrl = new UnthemedProgressMeter
            {
                Style = ProgressBarStyle.Continuous,
                Height = PROGRESS_METER_HEIGHT,
                Width = PROGRESS_METER_WIDTH,
                Left = PROGRESS_METER_LEFT,
                Top = PROGRESS_METER_TOP,
                ForeColor = Color.FromArgb(109, 168, 30),
                BackColor = Color.FromArgb(213, 218, 229),
                Visible = false
            };

            EnsureHandleCreated();
        }


        protected override IntPtr GetHandleToStatusBar()
        {
            IntPtr hwndParent = FindWindowExW(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, IntPtr.Zero, STATUS_BAR_ROOT_WINDOW_CLASS_NAME,
                STATUS_BAR_ROOT_WINDOW_TITLE);

            if (hwndParent != IntPtr.Zero)
                hwndParent = FindWindowRecursively(hwndParent, STATUS_BAR_WINDOW_CLASS_NAME, string.Empty);

            return hwndParent;
        }
    }
}
