/*
 * Advance and Revert act on the IEmail passed through SetEmail.
 */
namespace OutlookAddIn.Entity
{
    public interface IDeliveryDate
    {
        void SetEmail(IEmail pEmail);
        void Advance();
        void Revert();
    }
}
