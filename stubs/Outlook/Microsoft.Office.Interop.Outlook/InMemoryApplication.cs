// Outlook host stand-in, not Outlook: the in-memory application the add-in runs in, its session,
// accounts and stores. new InMemoryApplication() builds one Exchange account whose delivery store
// holds Outbox, Sent Items and Drafts, and one Explorer window. A host composes with
// CreateMailItem(), opens the mail in an inspector with Display() and sends it with Send(), which
// raises ItemSend and then moves the mail through the Outbox and Sent Items (InMemoryMailItem.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public class InMemoryApplication : Application, IDisposable
    {
        private readonly List<object> _windows = new List<object>();

        /// <summary>
        /// Builds the session with one Exchange account (its user is also in the address book),
        /// the account's store with its three folders, and the main Explorer, which is active.
        /// </summary>
        public InMemoryApplication(string pDisplayName = "Outlook User", string pSmtpAddress = "outlook.user@example.com", int pUiLanguage = 1033)
        {
            AttachmentFolder = Path.Combine(Path.GetTempPath(), "InMemoryOutlook-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AttachmentFolder);
            LanguageSettings = new InMemoryLanguageSettings(pUiLanguage);
            Explorers = new InMemoryExplorers();
            Inspectors = new InMemoryInspectors();
            Session = new InMemoryNameSpace(this);
            DefaultAccount = Session.AddAccount(pDisplayName, pSmtpAddress, OlAccountType.olExchange);
            Explorer = new InMemoryExplorer(this, string.Format("Inbox - {0} - Outlook", pSmtpAddress));
            Explorers.Append(Explorer);
            Explorer.ActivateWindow();
        }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        /// <summary>Where attachments keep their copies of the files they were added from.</summary>
        public string AttachmentFolder { get; private set; }

        public InMemoryNameSpace Session { get; private set; }
        NameSpace Application.Session { get { return Session; } }

        public InMemoryAccount DefaultAccount { get; private set; }

        /// <summary>The main window, opened with the application.</summary>
        public InMemoryExplorer Explorer { get; private set; }

        public string Version { get { return "16.0.0.0"; } }

        public InMemoryExplorers Explorers { get; private set; }
        Explorers Application.Explorers { get { return Explorers; } }

        public InMemoryInspectors Inspectors { get; private set; }
        Inspectors Application.Inspectors { get { return Inspectors; } }

        public LanguageSettings LanguageSettings { get; private set; }

        /// <summary>
        /// A new, unsaved compose mail whose folder is the default account's Drafts; Save puts it
        /// there.
        /// </summary>
        public InMemoryMailItem CreateMailItem()
        {
            return new InMemoryMailItem(this, DefaultAccount.DeliveryStore.Drafts);
        }

        public Explorer ActiveExplorer()
        {
            return (Explorer)TopWindow(typeof(InMemoryExplorer));
        }

        public Inspector ActiveInspector()
        {
            return (Inspector)TopWindow(typeof(InMemoryInspector));
        }

        public object ActiveWindow()
        {
            return TopWindow(typeof(object));
        }

        /// <summary>Deletes the attachments' file copies.</summary>
        public void Dispose()
        {
            if (Directory.Exists(AttachmentFolder))
            {
                Directory.Delete(AttachmentFolder, true);
            }
        }

        /// <summary>Returns true when a handler cancelled the send.</summary>
        internal bool RaiseItemSend(object pItem)
        {
            bool cancel = false;
            ItemSend?.Invoke(pItem, ref cancel);
            return cancel;
        }

        /// <summary>
        /// The transport takes the mail from the Outbox after the current work on this thread is
        /// done, as Outlook's transport does.
        /// </summary>
        internal void Submit(InMemoryMailItem pMailItem, InMemoryStore pStore)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(s => pMailItem.Deliver(pStore), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(s => pMailItem.Deliver(pStore));
            }
        }

        internal void WindowActivated(object pWindow)
        {
            lock (_windows)
            {
                _windows.Remove(pWindow);
                _windows.Add(pWindow);
            }
        }

        internal void WindowClosed(object pWindow)
        {
            lock (_windows)
            {
                _windows.Remove(pWindow);
            }
        }

        private object TopWindow(Type pType)
        {
            lock (_windows)
            {
                return _windows.FindLast(pType.IsInstanceOfType);
            }
        }
    }

    /// <summary>
    /// The session: accounts, their stores, and an address book of Exchange users that names
    /// resolve against; any other name@domain resolves to an SMTP entry.
    /// </summary>
    public class InMemoryNameSpace : NameSpace
    {
        private const string LEGACY_DN_PREFIX = "/o=InMemory/ou=Exchange Administrative Group/cn=Recipients/cn=";
        private static readonly Regex NAME_AND_ADDRESS = new Regex("^\"?(?<name>[^\"<]*?)\"?\\s*<(?<address>[^>]*)>$");
        private static readonly Regex SMTP_ADDRESS = new Regex(@"^[^@\s]+@[^@\s]+$");
        private readonly List<InMemoryAddressEntry> _addressBook = new List<InMemoryAddressEntry>();

        internal InMemoryNameSpace(InMemoryApplication pApplication)
        {
            Application = pApplication;
            Accounts = new InMemoryAccounts();
            MAPIOBJECT = new InMemoryMapiSession(this);
        }

        public InMemoryApplication Application { get; private set; }

        public InMemoryAccounts Accounts { get; private set; }
        Accounts _NameSpace.Accounts { get { return Accounts; } }

        public bool Offline { get; set; }

        /// <summary>The first Exchange account's mode, or olNoExchange without one.</summary>
        public OlExchangeConnectionMode ExchangeConnectionMode
        {
            get
            {
                foreach (InMemoryAccount account in Accounts)
                {
                    if (account.AccountType == OlAccountType.olExchange)
                    {
                        return account.ExchangeConnectionMode;
                    }
                }

                return OlExchangeConnectionMode.olNoExchange;
            }
        }

        /// <summary>Stands for the MAPI session; a Redemption session logs on with it.</summary>
        public object MAPIOBJECT { get; private set; }

        /// <summary>
        /// Adds an account with its own store (Outbox, Sent Items, Drafts). An Exchange account's
        /// user goes into the address book.
        /// </summary>
        public InMemoryAccount AddAccount(string pDisplayName, string pSmtpAddress, OlAccountType pAccountType)
        {
            if (pAccountType == OlAccountType.olExchange)
            {
                AddExchangeUser(pDisplayName, pSmtpAddress);
            }

            var account = new InMemoryAccount(this, pDisplayName, pSmtpAddress, pAccountType);
            Accounts.Append(account);
            return account;
        }

        public void AddExchangeUser(string pName, string pSmtpAddress)
        {
            AddToAddressBook(new InMemoryAddressEntry(pName, LegacyDN(pSmtpAddress), "EX", OlAddressEntryUserType.olExchangeUserAddressEntry,
                OlDisplayType.olUser, pSmtpAddress, null, null));
        }

        public Recipient CreateRecipient(string pRecipientName)
        {
            return new InMemoryRecipient(this, null, pRecipientName);
        }

        /// <summary>
        /// Searches every folder of the given store, or of all stores when none is given, and
        /// throws as Outlook does when no saved item has the ID.
        /// </summary>
        public object GetItemFromID(string pEntryIDItem, object pEntryIDStore = null)
        {
            string storeId = pEntryIDStore as string;
            foreach (InMemoryAccount account in Accounts)
            {
                if (string.IsNullOrEmpty(storeId) || account.DeliveryStore.StoreID == storeId)
                {
                    foreach (InMemoryFolder folder in account.DeliveryStore.Folders)
                    {
                        foreach (InMemoryMailItem item in folder.Items)
                        {
                            if (item.EntryID == pEntryIDItem)
                            {
                                return item;
                            }
                        }
                    }
                }
            }

            throw new COMException("The message could not be found.", unchecked((int)0x8004010F));
        }

        /// <summary>
        /// "Name &lt;address&gt;", an address or a name: an address-book entry when its SMTP
        /// address or name matches, else an SMTP entry for an address; null when nothing resolves.
        /// </summary>
        internal InMemoryAddressEntry ResolveEntry(string pName, object pParent)
        {
            string name = (pName ?? string.Empty).Trim();
            string address = null;
            Match match = NAME_AND_ADDRESS.Match(name);
            if (match.Success)
            {
                address = match.Groups["address"].Value.Trim();
                name = match.Groups["name"].Value.Trim();
            }
            else if (name.Contains("@"))
            {
                address = name;
            }

            lock (_addressBook)
            {
                InMemoryAddressEntry entry = _addressBook.Find(e => address != null
                    ? string.Equals(e.PrimarySmtpAddress, address, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
                if (entry != null)
                {
                    return entry.CopyFor(pParent);
                }
            }

            if (address == null || !SMTP_ADDRESS.IsMatch(address))
            {
                return null;
            }

            return new InMemoryAddressEntry(string.IsNullOrEmpty(name) ? address : name, address, "SMTP",
                OlAddressEntryUserType.olSmtpAddressEntry, OlDisplayType.olUser, address, null, pParent);
        }

        private void AddToAddressBook(InMemoryAddressEntry pEntry)
        {
            lock (_addressBook)
            {
                _addressBook.Add(pEntry);
            }
        }

        private static string LegacyDN(string pSmtpAddress)
        {
            return LEGACY_DN_PREFIX + pSmtpAddress.Split('@')[0].ToLowerInvariant();
        }
    }

    /// <summary>What NameSpace.MAPIOBJECT hands out: the session a Redemption session opens.</summary>
    internal sealed class InMemoryMapiSession
    {
        internal InMemoryMapiSession(InMemoryNameSpace pNameSpace)
        {
            NameSpace = pNameSpace;
        }

        internal InMemoryNameSpace NameSpace { get; private set; }
    }

    public class InMemoryAccount : Account
    {
        internal InMemoryAccount(InMemoryNameSpace pSession, string pDisplayName, string pSmtpAddress, OlAccountType pAccountType)
        {
            DisplayName = pDisplayName;
            SmtpAddress = pSmtpAddress;
            AccountType = pAccountType;
            ExchangeConnectionMode = pAccountType == OlAccountType.olExchange
                ? OlExchangeConnectionMode.olCachedConnectedFull : OlExchangeConnectionMode.olNoExchange;
            DeliveryStore = new InMemoryStore();
            CurrentUser = new InMemoryRecipient(pSession, null, string.Format("\"{0}\" <{1}>", pDisplayName, pSmtpAddress));
        }

        public OlAccountType AccountType { get; private set; }
        public Recipient CurrentUser { get; private set; }
        public string DisplayName { get; private set; }
        public string SmtpAddress { get; private set; }

        /// <summary>A host sets this to take the account off line.</summary>
        public OlExchangeConnectionMode ExchangeConnectionMode { get; set; }

        public InMemoryStore DeliveryStore { get; private set; }
        Store Account.DeliveryStore { get { return DeliveryStore; } }
    }

    public class InMemoryAccounts : InMemoryCollection<InMemoryAccount>, Accounts
    {
        public Account this[object pIndex]
        {
            get { return At(pIndex); }
        }
    }

    public class InMemoryStore : Store
    {
        internal InMemoryStore()
        {
            StoreID = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            Outbox = new InMemoryFolder(this, "Outbox");
            SentItems = new InMemoryFolder(this, "Sent Items");
            Drafts = new InMemoryFolder(this, "Drafts");
            Folders = new[] { Outbox, SentItems, Drafts };
        }

        public string StoreID { get; private set; }
        public InMemoryFolder Outbox { get; private set; }
        public InMemoryFolder SentItems { get; private set; }
        public InMemoryFolder Drafts { get; private set; }
        public InMemoryFolder[] Folders { get; private set; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders pFolderType)
        {
            switch (pFolderType)
            {
                case OlDefaultFolders.olFolderOutbox: return Outbox;
                case OlDefaultFolders.olFolderSentMail: return SentItems;
                case OlDefaultFolders.olFolderDrafts: return Drafts;
                default: return null;
            }
        }
    }
}
