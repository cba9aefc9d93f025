/*
 * Keeps package settings for each email. It stores, fetches and removes them, purges stale
 * records, and saves them with Serialize.
 */
using OutlookAddIn.Entity;
using OutlookAddIn.Settings;

namespace OutlookAddIn.GUI
{
    public interface ISendOptions
    {
        void UpdatePackageSettingsForEmail(IEmail pEmail, IPackageSettings pPackageSettings);

        IPackageSettings GetPackageSettingsForEmail(IEmail pEmail);

        void RemovePackageSettingsForEmail(IEmail pEmail);

        void PurgeStaleSendOptionsRecords();

        void Serialize();
    }
}
