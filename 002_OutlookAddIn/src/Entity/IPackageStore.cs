/*
 * Manages the folders on disk that hold packages. It creates a folder, registers it with its
 * package, finds or removes it by package or folder name, and locks a package's files.
 * GetPackageFolderListCopy returns an untyped ArrayList copy.
 */
using System.Collections;
using System.IO;

namespace OutlookAddIn.Entity
{
    public interface IPackageStore
    {
        ArrayList GetPackageFolderListCopy();

        void LockPackageFiles(IPackage pPackage);

        DirectoryInfo CreatePackageFolder();

        void AddPackageFolder(DirectoryInfo pPackageFolder, IPackage pPackage);

        void RemovePackageFolder(IPackage pPackage);

        void RemovePackageFolder(string pFolderName);

        DirectoryInfo FindPackageFolder(string pFolderName);

        int GetMaxPackageStorePathLength();
    }
}
