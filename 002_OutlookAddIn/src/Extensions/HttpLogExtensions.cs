using System;
using System.Net;
using OutlookAddIn.Log;
using OutlookAddIn.Util;

namespace OutlookAddIn.Extensions
{
    /// <summary>
    /// Debug logging of the add-in's server requests and responses. JSON bodies are logged
    /// indented; the Authorization header is never logged.
    /// </summary>
    public static class HttpLogExtensions
    {
        private const string JSON_CONTENT_TYPE = "application/json";

        /// <summary>
        /// True for "application/json", with or without parameters such as a charset.
        /// </summary>
        public static bool IsJsonBody(this string pContentType)
        {
            if (string.IsNullOrEmpty(pContentType))
            {
                return false;
            }

            return pContentType.Split(';')[0].Trim().Equals(JSON_CONTENT_TYPE, StringComparison.OrdinalIgnoreCase);
        }

        public static void LogRequest(this HttpWebRequest pRequest, string pBody)
        {
            Logger.Log.Debug(string.Format("Request: {0} {1}{2}", pRequest.Method, pRequest.RequestUri, FormatBody(pRequest.ContentType, pBody)));
        }

        /// <summary>
        /// A null response, as after a failure without any answer, is logged as such.
        /// </summary>
        public static void LogResponse(this HttpWebResponse pResponse, string pBody)
        {
            if (pResponse == null)
            {
                Logger.Log.Debug("Response: none received");
                return;
            }

            Logger.Log.Debug(string.Format("Response: {0} ({1}) from {2}{3}", (int)pResponse.StatusCode, pResponse.StatusCode,
                pResponse.ResponseUri, FormatBody(pResponse.ContentType, pBody)));
        }

        private static string FormatBody(string pContentType, string pBody)
        {
            if (string.IsNullOrEmpty(pBody))
            {
                return string.Empty;
            }

            return Environment.NewLine + (pContentType.IsJsonBody() ? JsonUtils.GetFormattedJson(pBody) : pBody);
        }
    }
}
