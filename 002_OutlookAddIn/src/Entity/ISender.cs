/*
 * Gives the display name and address of the sender of the email passed to SetEmail.
 */
namespace OutlookAddIn.Entity
{
    public interface ISender
    {
        void SetEmail(IEmail pEmail);

        string GetDisplayName();

        string GetEmailAddress();
    }
}
