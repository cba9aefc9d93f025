// Outlook host stand-in, not Outlook: a mail's recipients and the address entries they resolve to
// in the session's address book (InMemoryNameSpace.ResolveEntry). An Exchange user's entry is of
// type "EX" and gives an ExchangeUser; any other address is an "SMTP" entry; a distribution list
// has its members. A resolved recipient carries PR_SMTP_ADDRESS. Collections are 1-based.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public class InMemoryRecipient : Recipient
    {
        private const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        private readonly InMemoryNameSpace _session;
        private readonly InMemoryRecipients _owner;

        internal InMemoryRecipient(InMemoryNameSpace pSession, InMemoryRecipients pOwner, string pName)
        {
            _session = pSession;
            _owner = pOwner;
            Name = pName;
            Type = (int)OlMailRecipientType.olTo;
            PropertyAccessor = new InMemoryPropertyAccessor();
            Resolve();
        }

        /// <summary>The name as given until it resolves, then the entry's name.</summary>
        public string Name { get; private set; }
        public int Type { get; set; }

        /// <summary>Null while the name does not resolve.</summary>
        public InMemoryAddressEntry AddressEntry { get; private set; }
        AddressEntry Recipient.AddressEntry { get { return AddressEntry; } }

        public InMemoryPropertyAccessor PropertyAccessor { get; private set; }
        PropertyAccessor Recipient.PropertyAccessor { get { return PropertyAccessor; } }

        public bool Resolve()
        {
            if (AddressEntry == null)
            {
                AddressEntry = _session.ResolveEntry(Name, this);
                if (AddressEntry != null)
                {
                    Name = AddressEntry.Name;
                    if (AddressEntry.PrimarySmtpAddress != null)
                    {
                        PropertyAccessor.SetProperty(PR_SMTP_ADDRESS, AddressEntry.PrimarySmtpAddress);
                    }
                }
            }

            return AddressEntry != null;
        }

        public void Delete()
        {
            _owner?.Remove(this);
        }
    }

    public class InMemoryRecipients : InMemoryCollection<InMemoryRecipient>, Recipients
    {
        private readonly InMemoryNameSpace _session;

        internal InMemoryRecipients(InMemoryNameSpace pSession)
        {
            _session = pSession;
        }

        public Recipient this[object pIndex]
        {
            get { return At(pIndex); }
        }

        /// <summary>A To recipient; set Type for Cc or Bcc.</summary>
        public Recipient Add(string pName)
        {
            var recipient = new InMemoryRecipient(_session, this, pName);
            Append(recipient);
            return recipient;
        }

        /// <summary>The names of one type joined with "; ", or null when there are none.</summary>
        internal string Names(OlMailRecipientType pType)
        {
            var names = new List<string>();
            foreach (InMemoryRecipient recipient in this)
            {
                if (recipient.Type == (int)pType)
                {
                    names.Add(recipient.Name);
                }
            }

            return names.Count == 0 ? null : string.Join("; ", names);
        }

        /// <summary>Replaces the recipients of one type with the ";"-separated names.</summary>
        internal void SetNames(OlMailRecipientType pType, string pNames)
        {
            RemoveAll(r => r.Type == (int)pType);
            foreach (string name in (pNames ?? string.Empty).Split(';'))
            {
                if (name.Trim().Length > 0)
                {
                    Add(name.Trim()).Type = (int)pType;
                }
            }
        }

        internal void CopyTo(InMemoryRecipients pTarget)
        {
            foreach (InMemoryRecipient recipient in this)
            {
                pTarget.Add(recipient.AddressEntry != null && recipient.AddressEntry.PrimarySmtpAddress != null
                    ? string.Format("\"{0}\" <{1}>", recipient.Name, recipient.AddressEntry.PrimarySmtpAddress) : recipient.Name).Type = recipient.Type;
            }
        }
    }

    /// <summary>An address-book entry; an Exchange user's entry is also its ExchangeUser.</summary>
    public class InMemoryAddressEntry : ExchangeUser
    {
        internal InMemoryAddressEntry(string pName, string pAddress, string pType, OlAddressEntryUserType pUserType, OlDisplayType pDisplayType,
            string pSmtpAddress, InMemoryAddressEntries pMembers, object pParent)
        {
            Name = pName;
            Address = pAddress;
            Type = pType;
            AddressEntryUserType = pUserType;
            DisplayType = pDisplayType;
            PrimarySmtpAddress = pSmtpAddress;
            Members = pMembers;
            Parent = pParent;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public string Type { get; private set; }
        public OlAddressEntryUserType AddressEntryUserType { get; private set; }
        public OlDisplayType DisplayType { get; private set; }
        public string PrimarySmtpAddress { get; private set; }

        /// <summary>The Recipient, or the list's AddressEntries, the entry belongs to.</summary>
        public object Parent { get; private set; }

        /// <summary>A distribution list's members, else null.</summary>
        public InMemoryAddressEntries Members { get; private set; }
        AddressEntries AddressEntry.Members { get { return Members; } }

        public ExchangeUser GetExchangeUser()
        {
            return AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ? this : null;
        }

        internal InMemoryAddressEntry CopyFor(object pParent)
        {
            return new InMemoryAddressEntry(Name, Address, Type, AddressEntryUserType, DisplayType, PrimarySmtpAddress, Members, pParent);
        }
    }

    public class InMemoryAddressEntries : InMemoryCollection<InMemoryAddressEntry>, AddressEntries
    {
    }
}
