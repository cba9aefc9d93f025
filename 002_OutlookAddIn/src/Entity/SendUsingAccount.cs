/*
 * Reads the sending account of one mail item and, when it is unset, fills it in from the session's
 * account list. The chosen account is the one whose delivery store matches the store of the item's
 * parent folder; otherwise it is the first account in the profile.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Linq;

using OutlookAddIn.Log;
using OutlookAddIn.Extensions;

namespace OutlookAddIn.Entity
{
    public class SendUsingAccount : ISendUsingAccount
    {
        private readonly Outlook.MailItem _mailItem;
        private readonly Outlook.NameSpace _session;

        public SendUsingAccount(Outlook.MailItem pMailItem, Outlook.Application pApplication)
        {
            _mailItem = pMailItem;
            _session = pApplication.Session;
        }

        public string GetAccountType()
        {
            string sendUsingAccountType = null;

            // Returns null when the item has no sending account set.
            if (_mailItem.SendUsingAccount != null)
            {
                sendUsingAccountType = _mailItem.SendUsingAccount.AccountType.ToString();
            }

            return sendUsingAccountType;
        }

        public void SetAccount()
        {
            try
            {
                // An account that is already chosen is kept unchanged.
                if (_mailItem.SendUsingAccount != null)
                {
                    return;
                }

                Outlook.Account accountForEmail = GetAccountForEmail(_mailItem);

                using (var accounts = _session.Accounts.WithComCleanup())
                {
                    if (accountForEmail == null && accounts.Resource.Count > 0)
                    {
                        Logger.Log.Debug($"Could not find account associated with store, setting SendUsingAccount property to first account in profile");
                        // Outlook collections are 1-based, so index 1 is the first account.
                        accountForEmail = accounts.Resource[1];
                    }

                    _mailItem.SendUsingAccount = accountForEmail;

                    Logger.Log.Info($"Set SendUsingAccount property for email to account with display name \"{accountForEmail.DisplayName}\"");
                }
            }
            catch (Exception exception)
            {
                // Every failure is logged at debug level and not rethrown, so the item may be left
                // without an account.
                Logger.Log.Debug($"Setting SendUsingAccount property", exception);
            }
        }

        public int GetNumberOfAccounts()
        {
            using (var accounts = _session.Accounts.WithComCleanup())
            {
                return accounts.Resource.Count;
            }
        }

        private Outlook.Account GetAccountForEmail(Outlook.MailItem pMailItem)
        {
            // The item's parent must be a Folder; otherwise the Store access throws, and
            // SetAccount logs the exception.
            var store = (pMailItem.Parent as Outlook.Folder).Store;

            foreach (Outlook.Account account in _session.Accounts.ComLinq<Outlook.Account>()) // COM object pulled from public property
            {
                // When several accounts share a delivery store, the first match wins.
                if (account.DeliveryStore.StoreID == store.StoreID)
                {
                    return account;
                }
            }

            return null;
        }
    }
}
