/*
 * Resolves the sender's display name and SMTP address for one email from the Outlook account whose
 * delivery store matches the store of the email's parent folder. SetEmail must be called before
 * either getter. The display name prefers the account's current user name when the folder's store
 * is connected to Exchange, and otherwise uses the account display name. A failed name lookup
 * yields an empty string, while a failed address lookup throws MemberAccessException.
 */
using System;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

using OutlookAddIn.Log;
using OutlookAddIn.Extensions;
using S = OutlookAddIn.Resources.Entity.Sender;

namespace OutlookAddIn.Entity
{
    public class Sender : ISender
    {
        private readonly IExchangeState _exchangeState;
        private IEmail _email;

        public Sender(IExchangeState pExchangeState)
        {
            _exchangeState = pExchangeState;
        }

        public void SetEmail(IEmail pEmail)
        {
            _email = pEmail;
        }

        public string GetDisplayName()
        {
            string emailAddress = string.Empty;
            string displayName = string.Empty;

            try
            {
                // Both lookups run the same account search; the address part is discarded here.
                GetAccountInfo(ref displayName, ref emailAddress);
                Logger.Log.Info($"Obtained sender's display name \"{displayName}\"");
            }
            catch (Exception exception)
            {
                Logger.Log.Error($"Obtaining the sender's display name", exception);
            }

            // Empty when no account matches or any step fails.
            return displayName;
        }

        public string GetEmailAddress()
        {
            string emailAddress = string.Empty;
            string displayName = string.Empty;
     
            try
            {
                GetAccountInfo(ref displayName, ref emailAddress);
                // The empty-address exception is raised inside the try, so it too ends up as the
                // UnableToGetEmailAddress exception below.
                if (string.IsNullOrEmpty(emailAddress))
                {
                    throw new MemberAccessException(S.EmailAddressNullOrEmpty);
                }

                Logger.Log.Info($"Obtained sender's email address \"{emailAddress}\"");
            }
            catch (Exception exception)
            {
                Logger.Log.Error("Obtaining the sender's email address", exception);
                throw new MemberAccessException(S.UnableToGetEmailAddress);
            }

            return emailAddress;
        }

        private void GetAccountInfo(ref string pDisplayName, ref string pEmailAddress)
        {
            // The account that was found is released when this block ends.
            using (var account = GetAccountAssociatedWithEmailStore().WithComCleanup())
            {
                using (var folder = ((Outlook.MAPIFolder)_email.MailItem.Parent).WithComCleanup())
                {
                    GetAccountInfoHelper(account.Resource, folder.Resource, ref pDisplayName, ref pEmailAddress);
                }
            }
        }

        private void GetAccountInfoHelper(Outlook.Account pAccount, Outlook.MAPIFolder pFolder, ref string pDisplayName, ref string pEmailAddress)
        {
            bool isConnected = _exchangeState.IsConnectedToExchange(pFolder.StoreID); 

            // With no matching account, both outputs keep their empty defaults.
            if (pAccount != null)
            {
                pEmailAddress = pAccount.SmtpAddress;

                // Example: when connected, a current user name of "A" gives "A"; when
                // disconnected, or when the name is empty, the account display name is used.
                if (isConnected && (pAccount.CurrentUser != null) && (!string.IsNullOrEmpty(pAccount.CurrentUser.Name)))
                {
                    pDisplayName = pAccount.CurrentUser.Name;
                }
                else
                {
                    pDisplayName = pAccount.DisplayName;
                }
            }
        }

        private Outlook.Account GetAccountAssociatedWithEmailStore()
        {
            // Session, parent folder and account collection are all released when the search
            // returns.
            using (var session = _email.MailItem.Application.Session.WithComCleanup())
            {
                using (var folder = ((Outlook.MAPIFolder)_email.MailItem.Parent).WithComCleanup())
                {
                    using (var accounts = session.Resource.Accounts.WithComCleanup())
                    {
                        return GetAccountAssociatedWithEmailStoreHelper(accounts.Resource, folder.Resource);
                    }
                }
            }
        }

        private Outlook.Account GetAccountAssociatedWithEmailStoreHelper(Outlook.Accounts pAccounts, Outlook.MAPIFolder pFolder)
        {
            // Accounts are 1-based. Each non-matching account is released right after its store
            // check, while the match is returned unreleased for the caller to dispose.
            for (int i = 1; i <= pAccounts.Count; i++)
            {
                var account = pAccounts[i];
                using (var store = account.DeliveryStore.WithComCleanup())
                {
                    if (store.Resource.StoreID.Equals(pFolder.StoreID))
                    {
                        return account;
                    }
                }

                account.ReleaseComObject();
            }

            return null;
        }
    }
}
