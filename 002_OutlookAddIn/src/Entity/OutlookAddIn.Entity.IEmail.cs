/*
 * Wraps an Outlook MailItem set through SetMailItem, exposing delivery date, attachments,
 * properties, recipients, sender and body as separate objects, with Move, Send, Save and an
 * account-type check that hands the type name back as an out string.
 */
namespace OutlookAddIn.Entity
{
    using System.Security.Cryptography;

    using Microsoft.Office.Interop.Outlook;

    using Log;

    using OutlookAddIn.Settings;

    public interface IEmail
    {
        // Properties

        Application Application { get; }
        MailItem MailItem { get; }
        IDeliveryDate DeliveryDate { get; }
        IAttachments Attachments { get; }
        IProperties Properties { get; }
        IRecipients Recipients { get; }
        ISender Sender { get; }
        IBody Body { get; }

        // Methods

        void SetMailItem(MailItem pMailItem);
        MailItem Move(MAPIFolder pDestinationFolder);
        void Send();
        void Save();
        bool IsSupportedAccountType(out string pAccountType);
    }
}
