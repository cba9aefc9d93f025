using OutlookAddIn.Log;
using System;
using System.Net;

namespace OutlookAddIn.Util {
    /// <summary>
    /// Logs failed server requests in one form.
    /// </summary>
    public static class HttpUtils {
        /// <summary>
        /// A status of 0 means no HTTP response was received.
        /// </summary>
        public static void LogError(Uri pUri, string pMethod, HttpStatusCode pStatusCode, string pMessage) {
            Logger.Log.Error(string.Format("{0} {1} failed with status {2} ({3}): {4}", pMethod, pUri, (int)pStatusCode, pStatusCode, pMessage));
        }
    }
}
