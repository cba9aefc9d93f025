/*
 * Finds Outlook default folders and mail items across the session's accounts, looking only at
 * Exchange and POP3 accounts and at each account's delivery store. One public method finds the
 * mail whose package GUID property matches, in the default folder of the store with a given ID;
 * another returns that folder itself; a third collects the default folder of each distinct store.
 * Session, accounts, stores and searched folders are wrapped by WithComCleanup and released when
 * their using block ends. Folders handed back to callers are not wrapped, so callers receive live
 * COM objects.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Settings;
using System;
using System.Collections.Generic;
using OutlookAddIn.Extensions;

namespace OutlookAddIn.Entity
{
    public class FolderManager : IFolderManager
    {
        private readonly Microsoft.Office.Interop.Outlook.Application _application;

        public FolderManager(Microsoft.Office.Interop.Outlook.Application pApplication)
        {
            _application = pApplication;
        }

        /// <summary>
        /// Returns true and sets pMailItem through FindByProperty when a match is found; otherwise
        /// it returns false and pMailItem is left to whatever the search did.
        /// </summary>
        public bool GetCorrespondingEmailFromFolder(
            ref MailItem pMailItem, Microsoft.Office.Interop.Outlook.OlDefaultFolders pDefaultFolder, string pStoreId, string pPackageGuid)
        {
            using (var lSession = _application.Session.WithComCleanup())
            using (var lAccounts = lSession.Resource.Accounts.WithComCleanup())
            {
                return GetCorrespondingEmailFromFolderHelper(ref pMailItem, pDefaultFolder, lAccounts.Resource, pStoreId, pPackageGuid);
            }
        }

        public Microsoft.Office.Interop.Outlook.MAPIFolder GetFolderFromStore(Microsoft.Office.Interop.Outlook.OlDefaultFolders pDefaultFolder, string pStoreId)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder lMapiFolder = null;

            using (var lSession = _application.Session.WithComCleanup())
            using (var lAccounts = lSession.Resource.Accounts.WithComCleanup())
            {
                Log.Logger.Log.Debug($"GetFolderFromStore - {lAccounts.Resource.Count} accounts were found");

                // Accounts are tried in session order, and the first one whose default folder has
                // the requested store ID wins.
                foreach (var lAccount in lAccounts.Resource.ComLinq<Account>())
                {
                    if ((lMapiFolder = GetFolderFromStoreHelper(pDefaultFolder, lAccount, pStoreId)) != null)
                    {
                        return lMapiFolder;
                    }
                }
            }

            // Null means no supported account's delivery store held a default folder with that
            // store ID.
            return null;
        }

        public Microsoft.Office.Interop.Outlook.MAPIFolder[] GetAllFoldersOfType(Microsoft.Office.Interop.Outlook.OlDefaultFolders pDefaultFolder)
        {
            var lFolders = new List<Microsoft.Office.Interop.Outlook.MAPIFolder>();
            var lStoreIds = new List<string>();

            using (var lSession = _application.Session.WithComCleanup())
            using (var lAccounts = lSession.Resource.Accounts.WithComCleanup())
            {
                Log.Logger.Log.Debug($"GetAllFoldersOfType - {lAccounts.Resource.Count} accounts were found");

                foreach (var lAccount in lAccounts.Resource.ComLinq<Account>())
                {
                    // The try is per account, so an error in one account is logged and the loop
                    // goes on to the next.
                    try
                    {
                        if (IsSupportedAccountType(lAccount.AccountType))
                        {
                            GetFolderOfTypeFromStore(pDefaultFolder, lAccount, lFolders, lStoreIds);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Logger.Log.Error("Exception occurred in GetAllFoldersOfType", ex);
                    }
                }

                // The array is built before the session and account objects are released on
                // leaving the using blocks.
                return lFolders.ToArray();
            }
        }

        private bool GetCorrespondingEmailFromFolderHelper(
            ref MailItem pMailItem,
            Microsoft.Office.Interop.Outlook.OlDefaultFolders pDefaultFolder,
            Microsoft.Office.Interop.Outlook.Accounts pAccounts,
            string pStoreId, string pPackageGuid)
        {
            Log.Logger.Log.Debug($"GetCorrespondingEmailFromFolderHelper - {pAccounts.Count} accounts were found");

            foreach (var lAccount in pAccounts.ComLinq<Account>())
            {
                if (IsSupportedAccountType(lAccount.AccountType))
                {
                    Log.Logger.Log.Debug($"GetCorrespondingEmailFromFolderHelper - delivery store obtained for account {lAccount.DisplayName}");

                    using (var lDeliveryStore = lAccount.DeliveryStore.WithComCleanup())
                    {
                        // The search stops at the first store that holds a match; a store with the
                        // right ID but no matching mail lets the loop continue.
                        if (GetEmailFromStore(ref pMailItem, lDeliveryStore.Resource, pDefaultFolder, lAccount, pStoreId, pPackageGuid))
                        {
                            return true;
                        }
                    }
                }
            }

            Log.Logger.Log.Debug($"GetCorrespondingEmailFromFolderHelper - email not obtained, returning false");
            return false;
        }

        private bool GetEmailFromStore(
            ref MailItem pMailItem,
            Microsoft.Office.Interop.Outlook.Store pStore,
            OlDefaultFolders pDefaultFolder,
            Account pAccount,
            string pStoreId, string pPackageGuid)
        {
            if (pStore == null)
            {
                Log.Logger.Log.Debug($"GetEmailFromStore - delivery store was null for account {pAccount.DisplayName}");
                return false;
            }
            // This folder is wrapped and released after the search, unlike
            // GetFolderFromStoreHelper, which may return its folder.
            using (var lFolder = pStore.GetDefaultFolder(pDefaultFolder).WithComCleanup())
            {
                if (lFolder.Resource != null)
                {
                    // Store IDs are compared as exact, case-sensitive strings.
                    if (pStoreId == lFolder.Resource.StoreID)
                    {
                        if (GetCorrespondingEmailFromFolder(ref pMailItem, pPackageGuid, lFolder.Resource))
                        {
                            Log.Logger.Log.Debug($"GetEmailFromStore - email obtained, returning true");
                            return true;
                        }
                    }
                }
                else
                {
                    Log.Logger.Log.Debug($"GetEmailFromStore - folder was null for account {pAccount.DisplayName}");
                }
            }
            return false;
        }

        private Microsoft.Office.Interop.Outlook.MAPIFolder GetFolderFromStoreHelper(
            OlDefaultFolders pDefaultFolder,
            Account pAccount,
            string pStoreId)
        {
            // Unsupported accounts are filtered here, so GetFolderFromStore passes every account
            // in.
            if (!IsSupportedAccountType(pAccount.AccountType))
            {
                return null;
            }

            using (var lDeliveryStore = pAccount.DeliveryStore.WithComCleanup())
            {
                if (lDeliveryStore.Resource == null)
                {
                    Log.Logger.Log.Debug($"GetFolderFromStoreHelper - delivery store was null for account {pAccount.DisplayName}");
                    return null;
                }

                // The folder is not wrapped because it may be returned to the caller.
                var lFolder = lDeliveryStore.Resource.GetDefaultFolder(pDefaultFolder);

                if (lFolder != null)
                {
                    if (pStoreId == lFolder.StoreID)
                    {
                        Log.Logger.Log.Debug($"GetFolderFromStoreHelper - folder obtained for account {pAccount.DisplayName}");
                        return lFolder;
                    }
                }
                else
                {
                    Log.Logger.Log.Debug($"GetFolderFromStoreHelper - folder for account {pAccount.DisplayName} was null");
                }
            }
            return null;
        }

        private void GetFolderOfTypeFromStore(
            OlDefaultFolders pDefaultFolder,
            Account pAccount,
            List<Microsoft.Office.Interop.Outlook.MAPIFolder> pFolders,
            List<string> pStoreIds)
        {
            using (var lDeliveryStore = pAccount.DeliveryStore.WithComCleanup())
            {
                if (lDeliveryStore.Resource == null)
                {
                    Log.Logger.Log.Debug($"GetFolderOfTypeFromStore - delivery store was null for account {pAccount.DisplayName}");
                    return;
                }

                var lFolder = lDeliveryStore.Resource.GetDefaultFolder(pDefaultFolder);

                if (lFolder != null)
                {
                    // Deduplication uses the delivery store's ID: if two accounts deliver to the
                    // same store, only the first account's folder is added.
                    if (!pStoreIds.Contains(lDeliveryStore.Resource.StoreID))
                    {
                        Log.Logger.Log.Debug($"GetFolderOfTypeFromStore - adding folder {lFolder.Name} to collection for account {pAccount.DisplayName}");
                        pFolders.Add(lFolder);
                        pStoreIds.Add(lDeliveryStore.Resource.StoreID);
                    }
                }
                else
                {
                    Log.Logger.Log.Debug($"GetFolderOfTypeFromStore - did not add folder to collection for account {pAccount.DisplayName} because the folder was null");
                }
            }
        }

        private bool GetCorrespondingEmailFromFolder(
            ref MailItem pMailItem,
            string pGUID,
            Microsoft.Office.Interop.Outlook.MAPIFolder pFolder)
        {
            // The folder is searched for a mail whose package GUID property equals pGUID, and any
            // match is written into pMailItem.
            return Properties.FindByProperty(pFolder, Properties.PackageGuidTag, pGUID, ref pMailItem);
        }

        /// <summary>
        /// Same rule as the string check in Email.IsSupportedAccountType, here applied to the enum
        /// value.
        /// </summary>
        private bool IsSupportedAccountType(Microsoft.Office.Interop.Outlook.OlAccountType pAccountType)
        {
            return (pAccountType == OlAccountType.olExchange || pAccountType == OlAccountType.olPop3);
        }
    }
}
