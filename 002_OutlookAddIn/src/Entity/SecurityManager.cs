/*
 * Reads and writes an email's signing, encryption and rights-management state through a property
 * accessor and the mail item. Sign and encrypt are bits of one integer property, and the encode
 * and decode methods here define that mapping for callers. Revoking rights management saves the
 * original permission, plus a template GUID when present, in custom properties before lifting the
 * restriction. Restoring reads those properties back, applies them and deletes them, so restore
 * does nothing unless a revoke stored a value. A separate method asks the user whether to continue
 * when a permission is unsupported, and then either restores attachments or cancels.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using System;

using OutlookAddIn.Log;
using OutlookAddIn.Settings;
using OutlookAddIn.GUI;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.Processors;
using Msg = OutlookAddIn.Resources.Entity.SecurityManager;
using OutlookAddIn.Extensions;

namespace OutlookAddIn.Entity
{
    public class SecurityManager : ISecurityManager
    {
        private const string PR_SECURITY_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x6E010003";
        /// <summary>
        /// Bit values within the PR_SECURITY_FLAGS integer: encrypted is bit 0 (value 1) and signed
        /// is bit 1 (value 2).
        /// </summary>
        private const int ENCRYPTED = 1;
        private const int SIGNED = 2;

        private const string PR_ZEDMAIL_ENABLED = "http://schemas.microsoft.com/mapi/proptag/0x7D820003";
        
        /// <summary>
        /// When this bit is set in the PR_ZEDMAIL_ENABLED value, IsZedmailEnabled reports false.
        /// </summary>
        private const int ZEDMAIL_ENCRYPTION_OFF = 1;

        private readonly Outlook.Application _application;
        private readonly IPropertyAccessor _propertyAccessor;
        private readonly IAddinSettings _addinSettings;
        private readonly IOutlookMessageBox _outlookMessageBox;

        public SecurityManager(Outlook.Application pApplication, IPropertyAccessor pPropertyAccessor, IAddinSettings pAddinSettings, IOutlookMessageBox pOutlookMessageBox)
        {
            _application = pApplication;
            _propertyAccessor = pPropertyAccessor;
            _addinSettings = pAddinSettings;
            _outlookMessageBox = pOutlookMessageBox;
        }

        public void RevokeIrmPermission(IEmail pEmail)
        {
            try
            {
                // Unrestricted items are left alone; any failure, including one inside the helper,
                // is logged and swallowed.
                if (pEmail.MailItem.Permission != Outlook.OlPermission.olUnrestricted)
                {
                    RevokeIrmPermissionHelper(pEmail);
                }
            }
            catch (Exception exception)
            {
                Logger.Log.Error($"Revoking information rights management permissions for email with subject \"{pEmail.MailItem.Subject}\"", exception);
            }
        }

        public void RestoreIrmPermission(IEmail pEmail)
        {
            try
            {
                // Without a stored permission property there is nothing to restore, so items that
                // were never revoked pass through.
                if (pEmail.Properties.HasProperty(Entity.Properties.IrmPermission))
                {
                    RestoreIrmPermissionHelper(pEmail);
                }
            }
            catch (Exception exception)
            {
                Logger.Log.Error($"Restoring information rights management permissions for email with subject \"{pEmail.MailItem.Subject}\"", exception);
            }
        }

        public void HandleUnsupportedPermission(IEmail pEmail, Preprocessor pPreprocessor, OutlookAddIn.Settings.IPackageSettings pPackageSettings, ref bool pCancel)
        {
            bool approve = true;
            bool promptWhenIrmPermUnsupported = _addinSettings.PromptWhenIrmPermUnsupported;
            int attachmentCount = 0;

            using (var attachments = pEmail.MailItem.Attachments.WithComCleanup())
            {
                attachmentCount = attachments.Resource.Count;
            }
            // The dialog appears only when the prompt setting is on and the email has at least one
            // attachment; otherwise approve stays true.
            if (promptWhenIrmPermUnsupported && attachmentCount > 0)
            {
                 string message = string.Format(Msg.UnsupportedIrmPermissionMessage, "EFT Outlook Add-in");
                 var messageBoxDialog = new MessageBoxYesNoCheck(_application, Msg.UnsupportedIrmPermissionCaption, message, true);
                 var dialogResult = messageBoxDialog.Show();
                 // Only Yes approves, and both No and Cancel set pCancel. Only a non-Cancel answer
                 // writes AskAgain into the setting and saves the settings.
                 approve = dialogResult == System.Windows.Forms.DialogResult.Yes;

                if (dialogResult != System.Windows.Forms.DialogResult.Cancel)
                {
                    _addinSettings.PromptWhenIrmPermUnsupported = messageBoxDialog.AskAgain();
                    _addinSettings.SaveXmlDestinedSettings();
                }
            }

            if (approve)
            {
                Logger.Log.Info($"The email with subject \"{pEmail.MailItem.Subject}\" has an unsupported information rights management permission applied to it.  The email will be ignored.");
                // On approval, the email's attachments are restored through the preprocessor
                // instead of setting pCancel.
                pPreprocessor.RestoreAttachments(pEmail.MailItem, pEmail, null);
            }
            else
            {
                pCancel = true;
            }
        }

        public void IsSignedOrEncryptedEmail(IEmail pEmail, out bool pSigned, out bool pEncrypted)
        {
            pSigned = false;
            pEncrypted = false;

            if (_propertyAccessor != null)
            {
                // Missing or unparsable values leave both outputs false. The long is turned back
                // into a string and reparsed as an int, so values outside the int range also give
                // false, false.
                object value = _propertyAccessor.GetProperty(pEmail.MailItem, PR_SECURITY_FLAGS);
                long numericValue = 0;

                if ((value != null) && (long.TryParse(value.ToString(), out numericValue)))
                {
                    GetSignedAndEncryptedStateFromNumeric(numericValue.ToString(), out pSigned, out pEncrypted);
                }
            }
        }

        public bool IsZedmailEnabled(IEmail pEmail)
        {
            bool bZedmail = false;

            object value = _propertyAccessor?.GetProperty(pEmail.MailItem, PR_ZEDMAIL_ENABLED);

            if (value == null)
            {
                return false;
            }

            long numericValue;

            if (long.TryParse(value.ToString(), out numericValue))
            {
                // Examples: 0 gives true and 1 gives false; a missing or non-numeric value gives
                // false.
                bZedmail = (numericValue & ZEDMAIL_ENCRYPTION_OFF) == 0;
            }

            return bZedmail;
        }

        public void UpdateSignedAndEncryptedProperties(Outlook.MailItem pMailItem, bool pSign, bool pEncrypt)
        {
            int numericValue = CreateSignedAndEncryptedNumericValue(pSign, pEncrypt);
            // With no accessor nothing is written; passing both false writes 0, which clears both
            // bits.
            _propertyAccessor?.SetProperty(pMailItem, PR_SECURITY_FLAGS, numericValue);
        }

        public int CreateSignedAndEncryptedNumericValue(bool pSign, bool pEncrypt)
        {
            int numericValue = 0;
            // Sign alone gives 2, encrypt alone gives 1, both give 3 and neither gives 0.
            numericValue = pSign ? numericValue |= SIGNED : numericValue;
            numericValue = pEncrypt ? numericValue |= ENCRYPTED : numericValue;
            return numericValue;
        }

        public void GetSignedAndEncryptedStateFromNumeric(string pInput, out bool pSigned, out bool pEncrypted)
        {
            pSigned = false;
            pEncrypted = false;

            int numericValue = 0;

            if (!int.TryParse(pInput, out numericValue))
            {
                return;
            }

            // Each flag tests its own bit, so 3 sets both flags and 6 sets signed only; other bits
            // are ignored.
            pSigned = (numericValue & SIGNED) == SIGNED;
            pEncrypted = (numericValue & ENCRYPTED) == ENCRYPTED;
        }

        private void RevokeIrmPermissionHelper(IEmail pEmail)
        {
            // Template permissions with no GUID, and Do Not Forward items, are left as they are,
            // with nothing stored.
            if (pEmail.MailItem.Permission == Outlook.OlPermission.olPermissionTemplate && pEmail.MailItem.PermissionTemplateGuid == null)
            {
                Logger.Log.Info($"Mailitem PermissionTemplateGuid unknown for {pEmail.MailItem.Subject}, will skip irm revoking step");
                return;
            }

            if (pEmail.MailItem.Permission == Outlook.OlPermission.olDoNotForward)
            {
                Logger.Log.Info($"Mailitem {pEmail.MailItem.Subject} has Do Not Forward, will skip irm revoking step");
                return;
            }

            // The enum name is stored as text, for example "olPermissionTemplate", which
            // RestoreIrmPermissionHelper reads back with Enum.Parse.
            pEmail.Properties.CreateProperty(Entity.Properties.IrmPermission, pEmail.MailItem.Permission.ToString());

            if (pEmail.MailItem.Permission == Outlook.OlPermission.olPermissionTemplate)
            {
                pEmail.Properties.CreateProperty(Entity.Properties.IrmTemplateGuid, pEmail.MailItem.PermissionTemplateGuid);
                Logger.Log.Info($"Stored information rights management template GUID \"{pEmail.MailItem.PermissionTemplateGuid}\"");
            }

            Logger.Log.Info($"Revoking information rights management permission setting \"{pEmail.MailItem.Permission.ToString()}\" for email with subject \"{pEmail.MailItem.Subject}\"");
            // Lifting the restriction is the last step, after both properties are written.
            pEmail.MailItem.Permission = Outlook.OlPermission.olUnrestricted;
        }

        private void RestoreIrmPermissionHelper(IEmail pEmail)
        {
            string value = pEmail.Properties.GetPropertyValue(Entity.Properties.IrmPermission);
            // A stored value that is not an enum name makes Enum.Parse throw; RestoreIrmPermission
            // logs the error, and both properties stay on the item.
            Outlook.OlPermission permission = (Outlook.OlPermission)Enum.Parse(typeof(Outlook.OlPermission), value);

            if (permission == Outlook.OlPermission.olPermissionTemplate)
            {
                string guid = pEmail.Properties.GetPropertyValue(Entity.Properties.IrmTemplateGuid);
                Logger.Log.Info($"Setting information rights management template GUID to \"{guid}\"");
                // For templates only the GUID is assigned, not the Permission property itself.
                pEmail.MailItem.PermissionTemplateGuid = guid;
                pEmail.Properties.RemoveProperty(Entity.Properties.IrmTemplateGuid);
            }
            else
            {
                Logger.Log.Info($"Setting information rights management permission setting to \"{permission}\"");
                pEmail.MailItem.Permission = permission;
            }

            pEmail.Properties.RemoveProperty(Entity.Properties.IrmPermission);
        }
    }
}
