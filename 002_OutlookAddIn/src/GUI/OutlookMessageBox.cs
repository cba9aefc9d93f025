/*
 * Shows message boxes on the thread behind ThisAddIn.SyncContext, with a fixed add-in name
 * appended to the caption. The first overload finds the owner itself: the active inspector window
 * if there is one, otherwise the active explorer window. The second overload takes the owner from
 * the caller. Both skip the box while ApplicationExiting is signalled, and both return Cancel in
 * that case or when an exception is logged.
 */
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using _Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookAddIn.GUI
{
    public class OutlookMessageBox : IOutlookMessageBox
    {
        private readonly _Application _application;

        public OutlookMessageBox (_Application pApplication)
        {
            _application = pApplication;
        }

        public DialogResult ShowModal (string pMessage, string pCaption, MessageBoxButtons pButtons, MessageBoxIcon pIcon)
        {
            OutlookWin32Window parentWindow = null;
            // Cancel is what callers get when shutdown suppresses the box or an exception is
            // caught.
            DialogResult result = DialogResult.Cancel;

            try
            {
                // The wrapper releases the COM reference when the using block ends. Only the
                // window handle, found from the caption, is kept.
                using (ComObjectWrapper<Inspector> inspector = _application.ActiveInspector().WithComCleanup())
                {
                    if (inspector.Resource != null)
                    {
                        parentWindow = new OutlookWin32Window(inspector.Resource);
                    }
                }


                using (ComObjectWrapper<Explorer> explorer = _application.ActiveExplorer().WithComCleanup())
                {
                    // The explorer is used only when no inspector window was found, so an open
                    // item takes priority as owner.
                    if (parentWindow == null && explorer.Resource != null)
                    {
                        parentWindow = new OutlookWin32Window(explorer.Resource);
                    }
                }

                // WaitOne with a zero timeout tests the event without blocking.
                if (ThisAddIn.ApplicationExiting.WaitOne(0, false) == false)     // Don't NEED TO DISPLAY MESSAGE BOX DURING APP SHUTDOWN
                {
                    SendOrPostCallback sendAction = delegate (object a)
                    {
                        // For example, a caption of "Error" becomes "Error - " followed by the
                        // fixed add-in name.
                        string displayCaption = string.Format("{0} - {1}", pCaption, "EFT Outlook Add-in");
                        // A window that was not found (zero handle) owns nothing: the box shows unowned.
                        result = MessageBox.Show(parentWindow?.Handle == System.IntPtr.Zero ? null : parentWindow, pMessage, displayCaption, pButtons, pIcon);
                    };

                    // Send blocks until the delegate has run, so the result captured by the
                    // closure is set before this method returns.
                    ThisAddIn.SyncContext.Send(sendAction, null);
                }
            }
            catch (System.Exception e)
            {
                // Only a warning is logged, and the caller sees Cancel.
                Logger.Log.Warn(string.Format("Displaying modal dialog with message \"{0}\"", pMessage), e);
            }

            return result;
        }

        public DialogResult ShowModal (IWin32Window pParentWindow, string pMessage, string pCaption, MessageBoxButtons pButtons, MessageBoxIcon pIcon)
        {
            DialogResult result = DialogResult.Cancel;

            try
            {
                if (ThisAddIn.ApplicationExiting.WaitOne(0, false) == false)     // Don't NEED TO DISPLAY MESSAGE BOX DURING APP SHUTDOWN
                {
                    SendOrPostCallback sendAction = delegate (object a)
                    {
                        string displayCaption = string.Format("{0} - {1}", pCaption, "EFT Outlook Add-in");
                        result = MessageBox.Show(pParentWindow, pMessage, displayCaption, pButtons, pIcon);
                    };

                    ThisAddIn.SyncContext.Send(sendAction, null);
                }
            }
            catch (System.Exception e)
            {
                Logger.Log.Warn(string.Format("Displaying modal dialog with message \"{0}\"", pMessage), e);
            }

            return result;
        }
    }
}
