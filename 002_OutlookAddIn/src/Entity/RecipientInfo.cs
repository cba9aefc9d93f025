/*
 * Resolves an Outlook address entry to a display name and an SMTP address. GetDisplayName never
 * throws and returns an empty string on failure. GetEmailAddress first tries Exchange user data,
 * then the entry's own address for SMTP entries, then an SMTP property on the owning recipient. It
 * turns every failure into a MemberAccessException carrying the display name.
 */
namespace OutlookAddIn.Entity
{
    using System;
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn.Extensions;
    using OutlookAddIn.Log;
    using OutlookAddIn.Resources.Entity;

    public class RecipientInfo : IRecipientInfo
    {
        #region Constants

        /// <summary>
        /// Property read through the owning recipient's PropertyAccessor as the last fallback in
        /// GetEmailAddressHelper.
        /// </summary>
        private const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        #endregion Constants

        #region Methods

        public string GetDisplayName(AddressEntry pAddressEntry)
        {
            string result = string.Empty;
            // Failures are logged at info level and leave the result empty instead of throwing.
            // This is what lets GetEmailAddress call it inside its catch block.
            try
            {
                result = pAddressEntry.Name;
                Logger.Log.Info(string.Format("Obtained recipient's display name \"{0}\"", result));
            }
            catch (Exception ex)
            {
                Logger.Log.Info("Obtaining recipient's display name", ex);
            }

            return result;
        }

        public string GetEmailAddress(AddressEntry pAddressEntry)
        {
            try
            {
                return GetEmailAddressHelper(pAddressEntry);
            }
            catch (Exception ex)
            {
                // Any exception from the helper is replaced by a new MemberAccessException whose
                // message names the entry; the original exception is only logged. This covers the
                // helper's own MemberAccessException and a failed cast of Parent.
                string displayName = GetDisplayName(pAddressEntry);
                Logger.Log.Error(string.Format("Obtaining email address of recipient with display name \"{0}\"", displayName), ex);
                throw new MemberAccessException(string.Format(Resources.Entity.RecipientInfo.UnableToGetEmailAddress, displayName));
            }
        }

        private void LogDebug(string name, object o)
        {
            Logger.Log.Debug(string.Format("{0} = \"{1}\"", name, Convert.ToString(o)));
        }

        private string GetEmailAddressHelper(AddressEntry pAddressEntry)
        {
            OlAddressEntryUserType userType = pAddressEntry.AddressEntryUserType;
            string emailAddress = null;

            LogDebug("userType", userType);

            // User needs to directly or indirectly be an Exchange user
            // http://msdn.microsoft.com/en-us/library/Microsoft.Office.Interop.Outlook.AddressEntry.AddressEntryUserType.aspx
            if (userType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                userType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
            {
                // If GetExchangeUser yields null, the address stays null and the recipient
                // fallback below runs.
                using (ComObjectWrapper<ExchangeUser> exchangeUser = pAddressEntry.GetExchangeUser().WithComCleanup())
                {
                    LogDebug("exchangeUser.Resource", exchangeUser.Resource);

                    if (exchangeUser.Resource != null)
                    {
                        LogDebug("exchangeUser.Resource.PrimarySmtpAddress", exchangeUser.Resource.PrimarySmtpAddress);
                        emailAddress = exchangeUser.Resource.PrimarySmtpAddress;
                    }
                }
            }
            else if (pAddressEntry.Type == "SMTP")
            {
                LogDebug("pAddressEntry.Address", pAddressEntry.Address);
                // Used only when the entry's Type is exactly "SMTP". Other non-Exchange types go
                // straight to the fallback.
                emailAddress = pAddressEntry.Address;
            }

            if (string.IsNullOrEmpty(emailAddress))
            {
                LogDebug("pAddressEntry.Parent", pAddressEntry.Parent);

                // Parent is cast to a Recipient. If it is some other object the cast throws, and
                // GetEmailAddress reports the failure.
                using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.Recipient> recipient = ((Microsoft.Office.Interop.Outlook.Recipient)pAddressEntry.Parent).WithComCleanup())
                {
                    emailAddress = recipient.Resource.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
                }
            }

            LogDebug("emailAddress", emailAddress);

            // Any branch can end here with nothing, e.g. an Exchange entry with an empty primary
            // SMTP address and no value in the fallback property.
            if (string.IsNullOrEmpty(emailAddress))
            {
                throw new MemberAccessException(Resources.Entity.RecipientInfo.EmailAddressNullOrEmpty);
            }

            Logger.Log.Info(string.Format("Obtained recipient's email address \"{0}\"", emailAddress));
            return emailAddress;
        }

        #endregion Methods
    }
}
