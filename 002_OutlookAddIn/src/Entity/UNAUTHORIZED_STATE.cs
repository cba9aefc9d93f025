/*
 * Gives why an authorization failed: bad, expired or missing credentials, or a disabled or locked
 * account.
 */
namespace OutlookAddIn.Entity
{
    public enum UNAUTHORIZED_STATE
    {
        BAD_CREDENTIALS         = 0,
        CREDENTIALS_EXPIRED     = 1,
        CREDENTIALS_NOT_PROVIDED = 2,
        ACCOUNT_DISABLED        = 3,
        ACCOUNT_LOCKED          = 4
    }
}
