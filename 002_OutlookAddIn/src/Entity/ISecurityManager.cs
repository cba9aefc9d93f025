/*
 * Handles rights-management permission and the signed and encrypted state of emails. It revokes or
 * restores IRM permission, handles unsupported permissions, and reads or writes the two flags.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Processors;
using OutlookAddIn.Settings;

namespace OutlookAddIn.Entity
{
    public interface ISecurityManager
    {
        void RevokeIrmPermission(IEmail pEmail);

        void RestoreIrmPermission(IEmail pEmail);

        /// <summary>
        /// pCancel is passed by ref so the handler can cancel the caller's operation.
        /// </summary>
        void HandleUnsupportedPermission(IEmail pEmail, Preprocessor pPreprocessor, IPackageSettings pPackageSettings,
            ref bool pCancel);

        void IsSignedOrEncryptedEmail(IEmail pEmail, out bool pSigned, out bool pEncrypted);

        bool IsZedmailEnabled(IEmail pEmail);

        void UpdateSignedAndEncryptedProperties(MailItem pMailItem, bool pSign, bool pEncrypt);

        /// <summary>
        /// Packs both flags into one int, and the next method reads them back from its string form,
        /// so the two must share one encoding.
        /// </summary>
        int CreateSignedAndEncryptedNumericValue(bool pSign, bool pEncrypt);

        void GetSignedAndEncryptedStateFromNumeric(string pInput, out bool pSigned, out bool pEncrypted);
    }
}
