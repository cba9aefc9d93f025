/*
 * Tests, creates, reads and removes named string properties on an email. The other members take
 * only a property name, so the email comes from SetEmail.
 */
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Entity
{
    public interface IProperties
    {
        void SetEmail(IEmail pEmail);

        bool HasProperty(string pPropertyName);

        void CreateProperty(string pPropertyName, string pPropertyValue);

        void RemoveProperty(string pPropertyName);

        string GetPropertyValue(string pPropertyName);
    }
}
