/*
 * How often notifications go out: never, immediately or daily. NONE is zero, the default.
 */
namespace OutlookAddIn.Settings
{
    public enum NOTIFICATION_FREQUENCY
    {
        NONE = 0,
        IMMEDIATELY,
        DAILY
    }
}
