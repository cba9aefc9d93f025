using System;

namespace OutlookAddIn.Util {
    /// <summary>
    /// Base64 over UTF-8 for the free-text fields written to disk and sent to the server. Null
    /// stays null.
    /// </summary>
    public static class Encoding {
        public static string Base64Encode(string pText) {
            return pText == null ? null : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pText));
        }

        public static string Base64Decode(string pBase64) {
            return pBase64 == null ? null : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(pBase64));
        }
    }
}
