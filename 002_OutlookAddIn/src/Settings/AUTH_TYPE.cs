/*
 * Authentication modes used by settings and connection parameters: IWA or MANUAL.
 */
namespace OutlookAddIn.Settings
{
    public enum AUTH_TYPE
    {
        IWA,
        MANUAL
    }
}
