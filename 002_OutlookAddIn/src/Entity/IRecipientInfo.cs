/*
 * Gets a display name and an email address from an Outlook AddressEntry.
 */
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Entity
{
    public interface IRecipientInfo
    {
        string GetDisplayName(AddressEntry pAddressEntry);

        string GetEmailAddress(AddressEntry pAddressEntry);
    }
}
