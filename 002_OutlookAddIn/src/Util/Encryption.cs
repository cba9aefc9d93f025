using System;
using System.Security.Cryptography;

namespace OutlookAddIn.Util {
    /// <summary>
    /// Protects the secrets kept in the registry (credentials, policy digest, approved certificate)
    /// for the current user, and stores them as Base64 text. Null or empty gives an empty string
    /// both ways.
    /// </summary>
    public static class Encryption {
        public static string Protect(string pPlainText) {
            if (string.IsNullOrEmpty(pPlainText)) {
                return string.Empty;
            }

            byte[] protectedBytes = ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(pPlainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Throws when the text was not made by Protect for this user.
        /// </summary>
        public static string Unprotect(string pProtectedText) {
            if (string.IsNullOrEmpty(pProtectedText)) {
                return string.Empty;
            }

            byte[] plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(pProtectedText), null, DataProtectionScope.CurrentUser);
            return System.Text.Encoding.UTF8.GetString(plainBytes);
        }
    }
}
