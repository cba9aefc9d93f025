/*
 * Lists the steps of a package's processing, numbered in order from saving files to changing the
 * sent item. PACKAGE_UNRECOVERABLE marks a package that cannot go on.
 */
namespace OutlookAddIn.Entity
{
    public enum PACKAGE_STATE
    {
        PENDING_FILE_PERSISTENCE    = 0,
        PENDING_WORKSPACE_INITIATE  = 1,
        PENDING_PACKAGE_UPLOAD      = 2,
        PENDING_WORKSPACE_COMMIT    = 3,
        PENDING_EMAIL_DELIVERY      = 4,
        PENDING_SENT_ITEM_MODIFICATION = 5,
        PACKAGE_UNRECOVERABLE       = 6
    }
}
