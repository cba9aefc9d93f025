/*
 * Works on the recipients of the email given to SetEmail: listing them, removing, and adding by
 * string or Recipient.
 */
namespace OutlookAddIn.Entity
{
    public interface IRecipients
    {
        void SetEmail(IEmail pEmail);

        Recipient[] GetEnumeratedAddresses();

        void Remove();

        void Add(string pRecipient);

        void Add(Recipient pRecipient);
    }
}
