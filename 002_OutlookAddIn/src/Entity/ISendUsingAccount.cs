/*
 * Reports the sending account's type and the number of accounts, and sets the account.
 */
namespace OutlookAddIn.Entity
{
    public interface ISendUsingAccount
    {
        string GetAccountType();

        void SetAccount();

        int GetNumberOfAccounts();
    }
}
