/*
 * Shared handlers for two failure cases: a server limit on open items and a last-resort processing
 * failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using OutlookAddIn.Log;
using OutlookAddIn.GUI;
using S = OutlookAddIn.Resources.Entity.SpecializedExceptionHandler;

namespace OutlookAddIn.Entity
{
    internal static class SpecializedExceptionHandler
    {
        public static bool ServerObjectCountExceeded(Exception pException, IOutlookMessageBox pOutlookMessageBox)
        {
            // The error is matched by its message text in lower case; anything else returns false
            // so the caller can handle it differently.
            if ((pException is COMException) && (!string.IsNullOrEmpty(pException.Message)) && (pException.Message.ToLower().Contains("limited the number of items you can open")))
            {
                Logger.Log.Warn("Server object count exceeded, informing user and performing a manual garbage collection to free any unused COM objects", pException);
                pOutlookMessageBox.ShowModal(S.ServerObjectCountExceededMessage, S.ServerObjectCountExceededCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Runs only after the user dismisses the modal box, and frees COM objects that are
                // no longer referenced.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect(); // Make sure we collect all objects released by the WaitForPendingFinalizers
                return true;
            }

            return false;
        }

        public static void LastResortExceptionHandler(IPackage pPackage, IOutlookMessageBox pOutlookMessageBox)
        {
            pOutlookMessageBox.ShowModal(S.ProcessingFailureMessage, S.ProcessingFailureCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            
            if (pPackage != null)
            {
                // The package is marked in use and serialized after the error box closes; with a
                // null package, only the box is shown.
                pPackage.InUse = true;
                pPackage.Serialize();
            }
        }
    }
}
