namespace OutlookAddIn.Entity
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn.Extensions;
    using OutlookAddIn.Log;
    using OutlookAddIn.Resources.Entity;

    public class Recipients : IRecipients
    {
        #region Fields

        private readonly IRecipientInfo _recipientInfo;
        private IEmail _email;

        #endregion Fields

        #region Constructor

        public Recipients(IRecipientInfo pRecipientInfo)
        {
            _recipientInfo = pRecipientInfo;
        }

        #endregion Constructor

        #region Methods

        /// <inheritdoc />
        public void SetEmail(IEmail pEmail)
        {
            _email = pEmail;
        }

        /// <inheritdoc />
        public Recipient[] GetEnumeratedAddresses()
        {
            List<Recipient> result = new List<Recipient>();

            // Each top-level recipient is added with its own type; distribution lists are
            // flattened into their members, which take the list's type.
            foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in _email.MailItem.Recipients.ComLinq<Microsoft.Office.Interop.Outlook.Recipient>())
            {
                using (ComObjectWrapper<AddressEntry> addressEntry = recipient.AddressEntry.WithComCleanup())
                {
                    GetEnumeratedAddressesHelper(addressEntry.Resource, recipient, result);
                }
            }

            return result.ToArray();
        }

        /// <inheritdoc />
        public void Remove()
        {
            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.Recipients> recips = _email.MailItem.Recipients.WithComCleanup())
            {
                // Deletes from last to first because the collection is 1-based and reindexes after
                // each Delete; counting upward would skip entries.
                for (int i = recips.Resource.Count; i > 0; i--)
                {
                    recips.Resource[i].Delete();
                }
            }
        }

        /// <inheritdoc />
        public void Add(string pRecipient)
        {
            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.Recipients> recips = _email.MailItem.Recipients.WithComCleanup())
            {
                recips.Resource.Add(pRecipient);
            }
        }

        /// <inheritdoc />
        public void Add(Entity.Recipient pRecipient)
        {
            // The display name is added when Outlook can resolve it; otherwise the quoted form is
            // used so the address itself is preserved.
            string rfc822Address = pRecipient.DisplayName;

            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.Recipients> recips = _email.MailItem.Recipients.WithComCleanup())
            {
                if (pRecipient.DisplayName == null || !Resolves(pRecipient.DisplayName))
                {
                    rfc822Address = pRecipient.Rfc822Address;
                }

                using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.Recipient> recip = recips.Resource.Add(rfc822Address).WithComCleanup())
                {
                    // Type is set after Add, since Add always creates the recipient with the
                    // default type.
                    recip.Resource.Type = (int)pRecipient.Type;
                }
            }
        }

        /// <summary>
        /// This function is a workaround for getting recipient addresses of Distribution List members.
        /// When an Exchange Distribution list is added to the email, Outlook internally expands the list
        /// (calls GetMemberAddresses()) when it is serializing the msg object (in ItemAdapter).
        /// Microsoft does not support accessing this property, however, the GetMemberAddresses() function
        /// also attempts to set the Members property, which fails if called after the object has been serialized.
        /// The AddressLists.AddressList.AddressEntries.Member property obtains the list of members
        /// without attempting to set the property.
        /// </summary>
        private void GetMemberAddresses(AddressEntry pAddressEntry, OlMailRecipientType pRecipientType, List<Recipient> pRecipientsList)
        {
            // Recurses through nested lists. A list that contains itself directly or indirectly
            // would recurse without end.
            if (IsDistributionList(pAddressEntry))
            {
                Logger.Log.Debug(string.Format("GetMemberAddresses.IsDistributionList: DisplayType=\"{0}\"; ", pAddressEntry.DisplayType));
                GetDistributionListMembers(pAddressEntry, pRecipientType, pRecipientsList);
            }
            else
            {
                try
                {
                    string emailAddress = GetEmailAddress(pAddressEntry);
                    string memberDisplayName = GetDisplayName(pAddressEntry);
                    Logger.Log.Debug(string.Format("GetMemberAddresses: Email={0}; Member Display name=\"{1}\"; RecipientType=\"{2}\"", emailAddress, memberDisplayName, pRecipientType));
                    pRecipientsList.Add(new Recipient(pRecipientType, emailAddress, memberDisplayName));
                }
                catch (MemberAccessException ex)
                {
                    // Ignore this failure. Email will still be sent to other recipients
                    Logger.Log.Info("Could not get email address of distribution list member, email will still be sent", ex);
                }
            }
        }

        private void GetDistributionListMembers(AddressEntry pAddressEntry, OlMailRecipientType pRecipientType, List<Recipient> pRecipientsList)
        {
            using (ComObjectWrapper<AddressEntries> members = pAddressEntry.Members.WithComCleanup())
            {
                // This can probably happen in an Imap email list where the "distribution list" is just a single email.
                if (members.Resource != null)
                {
                    foreach (AddressEntry member in members.Resource.ComLinq<AddressEntry>())
                    {
                        GetMemberAddresses(member, pRecipientType, pRecipientsList);
                    }
                }
            }
        }

        private void GetEnumeratedAddressesHelper(AddressEntry pAddressEntry, Microsoft.Office.Interop.Outlook.Recipient pRecipient, List<Recipient> pRecipients)
        {
            // displayName is for display purposes only. We'll just use it to grab the display name of an
            // Exchange distribution list for reporting purposes if needed.
            // If MailItem.Save() is not called before GetEnumeratedAddresses() then this property is empty.
            string displayName = GetDisplayName(pAddressEntry);

            Logger.Log.Debug(string.Format("GetEnumeratedAddressesHelper: DisplayName={0}; Type=\"{1}\";", displayName, pAddressEntry.DisplayType.ToString()));

            try
            {
                if (IsDistributionList(pAddressEntry))
                {
                    GetMemberAddresses(pAddressEntry, (OlMailRecipientType)pRecipient.Type, pRecipients);
                }
                else
                {
                    // The address is read twice, once for the log and once for the entry, so each
                    // call makes another round through the address lookup.
                    Logger.Log.Debug(string.Format("Add email {0} to recipients list", GetEmailAddress(pAddressEntry)));
                    pRecipients.Add(new Recipient((OlMailRecipientType)pRecipient.Type, GetEmailAddress(pAddressEntry), GetDisplayName(pAddressEntry)));
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(string.Format("Getting email for recipient \"{0}\" while enumerating recipients", displayName), ex);
                throw new MemberAccessException(string.Format(Resources.Entity.Recipients.ExceptionAccessingProperty, displayName));
            }
        }

        private bool IsDistributionList(AddressEntry pAddressEntry)
        {
            // Both Exchange lists and personal contact groups are expanded.
            return pAddressEntry.DisplayType == OlDisplayType.olDistList ||
                   pAddressEntry.DisplayType == OlDisplayType.olPrivateDistList;
        }

        private string GetEmailAddress(AddressEntry pAddressEntry)
        {
            return _recipientInfo.GetEmailAddress(pAddressEntry);
        }

        private string GetDisplayName(AddressEntry pAddressEntry)
        {
            return _recipientInfo.GetDisplayName(pAddressEntry);
        }

        private bool Resolves(string pRecipientName)
        {
            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.Recipient> recip = _email.MailItem.Session.CreateRecipient(pRecipientName).WithComCleanup())
            {
                return recip.Resource.Resolve();
            }
        }

        #endregion Methods
    }
}
