/*
 * Size units from KB to ZB; each ordinal is one step up the scale.
 */
namespace OutlookAddIn.Settings
{
    public enum FILE_SIZE_UNIT
    {
        KB = 0,
        MB = 1,
        GB = 2,
        TB = 3,
        PB = 4,
        EB = 5,
        ZB = 6
    }
}
