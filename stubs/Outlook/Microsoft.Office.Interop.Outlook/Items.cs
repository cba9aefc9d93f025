// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), not the real interop
// assembly: accounts, stores, folders, items, attachments, recipients and address entries, with
// only the members the add-in calls. Collections are 1-based, as in Outlook.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }

    public interface PropertyAccessor : _PropertyAccessor
    {
    }

    public interface Account
    {
        OlAccountType AccountType { get; }
        Recipient CurrentUser { get; }
        Store DeliveryStore { get; }
        string DisplayName { get; }
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
        string SmtpAddress { get; }
    }

    public interface Accounts : IEnumerable
    {
        int Count { get; }
        Account this[object Index] { get; }
    }

    public interface Store
    {
        string StoreID { get; }
        /// <summary>Null when the store has no such folder.</summary>
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string StoreID { get; }
        Store Store { get; }
        Items Items { get; }
    }

    public interface Folder : MAPIFolder
    {
    }

    public interface Items : ItemsEvents_Event, IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        /// <summary>Items matching a DASL filter ("@SQL=...").</summary>
        Items Restrict(string Filter);
        /// <summary>The first item matching a DASL filter, or null.</summary>
        object Find(string Filter);
    }

    public interface Attachment
    {
        string DisplayName { get; }
        OlAttachmentType Type { get; }
        OlAttachmentBlockLevel BlockLevel { get; }
        /// <summary>The item the attachment belongs to.</summary>
        object Parent { get; }
        PropertyAccessor PropertyAccessor { get; }
        void SaveAsFile(string Path);
        void Delete();
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);
        void Remove(int Index);
    }

    public interface Recipient
    {
        string Name { get; }
        /// <summary>An OlMailRecipientType value.</summary>
        int Type { get; set; }
        AddressEntry AddressEntry { get; }
        PropertyAccessor PropertyAccessor { get; }
        bool Resolve();
        void Delete();
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
    }

    public interface AddressEntry
    {
        string Name { get; }
        string Address { get; }
        /// <summary>The address type, "EX" or "SMTP".</summary>
        string Type { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        OlDisplayType DisplayType { get; }
        /// <summary>The Recipient the entry belongs to.</summary>
        object Parent { get; }
        /// <summary>The members of a distribution list.</summary>
        AddressEntries Members { get; }
        /// <summary>Null when the entry is not an Exchange user.</summary>
        ExchangeUser GetExchangeUser();
    }

    public interface AddressEntries : IEnumerable
    {
    }

    public interface ExchangeUser : AddressEntry
    {
        string PrimarySmtpAddress { get; }
    }
}
