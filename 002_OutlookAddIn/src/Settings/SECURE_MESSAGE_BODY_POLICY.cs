/*
 * Policy for the message body: forced secure, forced not secure, or left to the user.
 */
namespace OutlookAddIn.Settings
{
    public enum SECURE_MESSAGE_BODY_POLICY
    {
        FORCE_SECURE = 0,
        FORCE_NOT_SECURE = 1,
        LET_USER_CHOOSE = 2
    }
}
