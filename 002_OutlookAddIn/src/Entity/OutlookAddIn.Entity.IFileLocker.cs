/*
 * Locks a package's files, and unlocks them, through two matching calls.
 */
namespace OutlookAddIn.Entity
{
    public interface IFileLocker
    {
        void LockPackageFiles(IPackage pPackage);
        void UnlockPackageFiles(IPackage pPackage);
    }
}
