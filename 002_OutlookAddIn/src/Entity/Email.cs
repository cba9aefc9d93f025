/*
 * Wraps one Outlook mail item together with helper objects for delivery date, attachments,
 * properties, recipients, sender and body. The constructor hands each helper a back-reference to
 * this email, so the helpers reach the mail item through it. MailItem stays null until SetMailItem
 * is called, and Move, Send, Save and IsSupportedAccountType all act on it. IsSupportedAccountType
 * decides from the sending account's type whether the mail is handled.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Entity
{
    public class Email : IEmail
    {
        private readonly IEntityFactory _entityFactory;

        public Email(
            Outlook.Application pApplication,
            IEntityFactory pEntityFactory,
            IDeliveryDate pDeliveryDate,
            IAttachments pAttachments,
            IProperties pProperties,
            IRecipients pRecipients,
            ISender pSender,
            IBody pBody)
        {
            Application = pApplication;
            _entityFactory = pEntityFactory;
            this.DeliveryDate = pDeliveryDate;
            // Helpers get the back-reference before MailItem is set, so they must not read
            // MailItem during SetEmail; Attachments takes it through a property instead of
            // SetEmail.
            this.DeliveryDate.SetEmail(this);
            this.Attachments = pAttachments;
            this.Attachments.Email = this;
            this.Properties = pProperties;
            this.Properties.SetEmail(this);
            this.Recipients = pRecipients;
            this.Recipients.SetEmail(this);
            this.Sender = pSender;
            this.Sender.SetEmail(this);
            this.Body = pBody;
            this.Body.SetEmail(this);
        }

        public Outlook.Application Application { get; private set; }
        public Outlook.MailItem MailItem { get; private set; }
        public IDeliveryDate DeliveryDate { get; private set; }
        public IAttachments Attachments { get; private set; }
        public IProperties Properties { get; private set; }
        public IRecipients Recipients { get; private set; }
        public ISender Sender { get; private set; }
        public IBody Body { get; private set; }

        public void SetMailItem(Outlook.MailItem pMailItem)
        {
            MailItem = pMailItem;
        }

        public Outlook.MailItem Move(Outlook.MAPIFolder pDestinationFolder)
        {
            // The moved item is returned; the as cast yields null if Outlook returns something
            // other than a MailItem.
            return MailItem.Move(pDestinationFolder) as Outlook.MailItem;
        }

        public void Send()
        {
            MailItem.Send();
        }

        public void Save()
        {
            MailItem.Save();
        }

        /// <summary>
        /// Returns true when the account type cannot be read or is exactly "olExchange" or
        /// "olPop3", and false otherwise. The out value is the type without its "ol" prefix in
        /// upper case, for example "olPop3" becomes "POP3", and it stays empty when there is no
        /// such prefix.
        /// </summary>
        public bool IsSupportedAccountType(out string pAccountType)
        {
            var lAccountType = string.Empty;
            pAccountType = string.Empty;
            var lSendUsingAccount = _entityFactory.CreateSendUsingAccount(MailItem);

            if (lSendUsingAccount != null)
            {
                lAccountType = lSendUsingAccount.GetAccountType();
            }

            // The prefix test ignores case, but the support test below is case-sensitive, so
            // "OLEXCHANGE" yields "EXCHANGE" yet returns false.
            if (!string.IsNullOrEmpty(lAccountType) && lAccountType.StartsWith("ol", StringComparison.OrdinalIgnoreCase))
            {
                //Remove OL to get the account type
                pAccountType = lAccountType.Substring(2).ToUpper();
            }

            // Unable to get account type, return true by default.
            if (string.IsNullOrEmpty(lAccountType))
            {
                Log.Logger.Log.Debug("Sender account type is null or empty");
                return true;
            }

            Log.Logger.Log.Debug(string.Format("Sender account type {0}",lAccountType));

            if (lAccountType.Equals("olExchange") || lAccountType.Equals("olPop3"))
            {
                Log.Logger.Log.Debug("Sender account type supported");
                return true;
            }

            Log.Logger.Log.Info("Sender account type not supported");
            return false;
        }
    }
}
