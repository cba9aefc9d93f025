/*
 * Serializable value holding one mail recipient: its type, display name, address and a combined
 * RFC 822 style string. The three-argument constructor trims surrounding quotes from the name and
 * address, then derives Rfc822Address from the trimmed values.
 */
namespace OutlookAddIn.Entity
{
    using Microsoft.Office.Interop.Outlook;

    [System.Serializable]
    public class Recipient
    {
        public OlMailRecipientType Type { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string Rfc822Address { get; set; }

        public Recipient()
        {
        }

        public Recipient(OlMailRecipientType pType, string pEmailAddress, string pDisplayName)
        {
            // Only leading and trailing single and double quotes are removed, e.g. 'Ann' becomes
            // Ann. A null or empty input leaves its property null.
            char[] charsToTrim = {'\'', '"'};

            Type = pType;

            if (!string.IsNullOrEmpty(pDisplayName))
            {
                DisplayName = pDisplayName.Trim(charsToTrim);
            }

            if (!string.IsNullOrEmpty(pEmailAddress))
            {
                EmailAddress = pEmailAddress.Trim(charsToTrim);
            }

            Rfc822Address = GetRfc822Address(DisplayName, EmailAddress);
        }

        private string GetRfc822Address(string pDisplayName, string pEmailAddress)
        {
            string result = string.Empty;

            // With a name D and address E this gives "D" <E>. With only an address, the address
            // fills both parts as "E" <E>. Without an address the result is empty even if a name
            // is set.
            if (!string.IsNullOrEmpty(pDisplayName) && !string.IsNullOrEmpty(pEmailAddress))
            {
                result = string.Format("\"{0}\" <{1}>", pDisplayName, pEmailAddress);
            }
            else if (!string.IsNullOrEmpty(pEmailAddress))
            {
                result = string.Format("\"{0}\" <{1}>", pEmailAddress, pEmailAddress);
            }

            return result;
        }
    }
}
