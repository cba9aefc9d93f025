/*
 * Gives an Outlook inspector or explorer as an IWin32Window owner. It looks up a top-level window
 * of a fixed class whose title equals the item's current caption. The handle is computed once in
 * the constructor and is zero when no window matches.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.GUI
{
    public sealed class OutlookWin32Window : IWin32Window
    {
        private const string CLASS_NAME_STANDARD = "rctrl_renwnd32";

        /// <summary>
        /// Not refreshed, so a caption change after construction leaves the old lookup result.
        /// </summary>
        public IntPtr Handle { get; private set; }


        public OutlookWin32Window (Inspector pInspector)
        {
            string caption = pInspector.Caption;

            Handle = FindWindow(caption);
        }


        public OutlookWin32Window (Explorer pExplorer)
        {
            string caption = pExplorer.Caption;

            Handle = FindWindow(caption);
        }


        /// <summary>
        /// Where user32 is not there (Mono off Windows) no native Outlook window can match either.
        /// </summary>
        private static IntPtr FindWindow (string pCaption)
        {
            try
            {
                // Matching is by exact title, so two windows with the same caption resolve to
                // whichever one FindWindowW returns.
                return NativeMethods.FindWindowW(CLASS_NAME_STANDARD, pCaption);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
        }
    }
}
