/*
 * Manages a root folder of package subfolders under the settings' file store path, along with an
 * in-memory list of them. It works with the file locker so that surrogate files stay locked while
 * their package is registered. The constructor creates the root if needed and seeds the list from
 * subfolders already on disk. CreatePackageFolder only makes a new GUID-named folder, while
 * AddPackageFolder registers it and locks its files. RemovePackageFolder unlocks the files first,
 * then drops the list entry and deletes the folder from disk.
 */
using System;
using System.Collections;
using System.IO;
using OutlookAddIn.Log;
using OutlookAddIn.Settings;

namespace OutlookAddIn.Entity
{
    public class PackageStore
        : IPackageStore

    {
        #region Interface

        /// <summary>
        /// Gets a copy of the list of package folders along with their associated files.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetPackageFolderListCopy()
        {
            // The clone is shallow: the returned list is independent, but its DirectoryInfo
            // objects are the same ones the store holds.
            lock (_packageFolderList)
            {
                return (_packageFolderList.Clone() as ArrayList);
            }
        }

        public void LockPackageFiles(IPackage pPackage)
        {
            _fileLocker.LockPackageFiles(pPackage);
        }

        public DirectoryInfo CreatePackageFolder()
        {
            string guid;
            string folderPath;
            do
            {
                // The "N" format gives 32 hex digits with no hyphens; the loop draws again if a
                // folder with that name already exists.
                guid = Guid.NewGuid()
                    .ToString(@"N");
                folderPath = Path.Combine(_rootPath, guid);
            } while (Directory.Exists(folderPath));
            // The folder is not added to the list here; the caller registers it with
            // AddPackageFolder.
            return Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// Ensures that the package folder
        /// linked to <c>pPackage</c> goes away.
        /// </summary>
        public void RemovePackageFolder(IPackage pPackage)
        {
            if (pPackage != null)
            {
                // Unlocking must come first, because the open read streams would otherwise block
                // deleting the files.
                _fileLocker.UnlockPackageFiles(pPackage);
                // The package GUID serves as the folder name for the lookup.
                RemovePackageFolder(pPackage.GUID);
            }
        }

        public void AddPackageFolder(DirectoryInfo pPackageFolder, IPackage pPackage)
        {
            lock (_packageFolderList)
            {
                // There is no duplicate check: adding the same folder twice leaves two entries,
                // and a removal drops only the first.
                _packageFolderList.Add(pPackageFolder);
            }

            _fileLocker.LockPackageFiles(pPackage);
        }

        /// <summary>
        /// Ensures that the package folder
        /// that corresponds to the provided folder name is gone.
        /// </summary>
        /// <param name="pFolderName"></param>
        public void RemovePackageFolder(string pFolderName)
        {
            int folderIndex;
            lock (_packageFolderList)
            {
                if (GetPackageFolderIndex(
                    pFolderName, out folderIndex))
                {
                    DirectoryInfo folder =
                        _packageFolderList[folderIndex] as
                            DirectoryInfo;
                    // The list entry is dropped even when the folder is already gone from disk.
                    _packageFolderList.RemoveAt(folderIndex);

                    if (!Directory.Exists(folder.FullName))
                    {
                        return;
                    }

                    // Read-only files would make the recursive delete fail, so their attributes
                    // are reset first.
                    ClearPackageFileAttributes(folder);

                    // A failed delete is retried once; if that also fails it is only logged, and
                    // the folder stays on disk while no longer listed.
                    if (!DeletePackageFolder(folder))
                    {
                        DeletePackageFolder(folder);
                    }
                }
            }
        }

        public DirectoryInfo FindPackageFolder(string pFolderName)
        {
            lock (_packageFolderList)
            {
                foreach (DirectoryInfo folderInfo in _packageFolderList)
                {
                    // Names are compared case-sensitively, and null is returned when no folder
                    // matches.
                    if (folderInfo.Name.Equals(pFolderName))
                    {
                        return folderInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the length of a package folder path in the store, plus one.
        /// </summary>
        /// <returns></returns>
        public int GetMaxPackageStorePathLength()
        {
            string guid = Guid.NewGuid()
                .ToString(@"N");
            // Example: a root of "C:\S\Packages" (13 characters) plus a separator and 32 hex
            // digits gives 46, so this returns 47.
            return (Path.Combine(_rootPath, guid).Length + 1);
        }
        #endregion

        #region Member variable(s)
        private const string DEFAULT_PACKAGE_STORE_FOLDER = @"Packages";
        private readonly IAddinSettings _addinSettings;
        private readonly IFileLocker _fileLocker;
        private ArrayList _packageFolderList;
        private string _rootPath;
        #endregion

        #region Constructor(s)
        public PackageStore(
            IAddinSettings pAddinSettings,
            IFileLocker pFileLocker)
        {
            _addinSettings = pAddinSettings;
            _fileLocker = pFileLocker;
            // If the root cannot be created, the folder list is never built.
            if (CreatePackageStore())
            {
                ProvisionPackageFolderList();
            }
        }

        #endregion
        #region Private

        private void ProvisionPackageFolderList()
        {
            DirectoryInfo rootPath = new DirectoryInfo(_rootPath);
            _packageFolderList = new ArrayList();
            // Subfolders already on disk are listed, but their files are not locked here.
            foreach (DirectoryInfo folderInfo in rootPath.GetDirectories())
            {
                _packageFolderList.Add(folderInfo);
            }
        }

        private bool CreatePackageStore()
        {
            _rootPath = Path.Combine(
                _addinSettings.FileStorePath, DEFAULT_PACKAGE_STORE_FOLDER);
            if (!Directory.Exists(_rootPath))
            {
                try
                {
                    Directory.CreateDirectory(_rootPath);
                }
                catch
                {
                    Logger.Log.Fatal("Creating package store root folder");
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Gets the package folder index that corresponds
        /// to the provided folder name.
        /// </summary>
        /// <param name="pFolderName"></param>
        /// <param name="pFolderIndex"></param>
        /// <returns></returns>
        private bool GetPackageFolderIndex(string pFolderName,
            out int pFolderIndex)
        {
            int folderIndex = 0;
            pFolderIndex = -1;
            // Monitor locks are reentrant, so taking this lock again inside RemovePackageFolder
            // does not block.
            lock (_packageFolderList)
            {
                foreach (DirectoryInfo folderInfo in _packageFolderList)
                {
                    if (folderInfo.Name.Equals(pFolderName))
                    {
                        pFolderIndex = folderIndex;
                        return true;
                    }
                    ++folderIndex;
                }
            }
            return false;
        }

        /// <summary>
        /// Ensures that any read-only attributes are cleared from package files.
        /// </summary>
        /// <param name="pPackageFolder"></param>
        private void ClearPackageFileAttributes(DirectoryInfo pPackageFolder)
        {
            // Only files directly inside the package folder are reset, since GetFiles is not
            // recursive; the first failing file ends the loop.
            var fileInfoList = pPackageFolder.GetFiles();
            try
            {
                foreach (FileInfo fileInfo in fileInfoList)
                {
                    File.SetAttributes(fileInfo.FullName, FileAttributes.Normal);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Warn("Resetting package file attributes", ex);
            }
        }

        /// <summary>
        /// Deletes the package folder with its contents. A failure, e.g. while
        /// files in the folder are still in use, is logged and reported
        /// through the return value so that the caller can try again.
        /// </summary>
        /// <param name="pPackageFolder"></param>
        /// <returns></returns>
        private bool DeletePackageFolder(DirectoryInfo pPackageFolder)
        {
            try
            {
                // The recursive delete removes the folder together with every file and subfolder
                // in it.
                pPackageFolder.Delete(true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log.Warn(
                    $"Error deleting package folder: {pPackageFolder.Name}",
                    ex);
                return false;
            }
        }

        #endregion
    }
}
