/*
 * Holds read-only FileStreams open on a package's surrogate files, keyed by the package GUID
 * joined to the file path. While a stream is held, other processes can read the file but cannot
 * write or delete it. LockPackageFiles and UnlockPackageFiles walk the package's file list and
 * open or close one stream per surrogate file. The dictionary is guarded by locking on itself, and
 * failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OutlookAddIn.Log;

namespace OutlookAddIn.Entity
{
    /// <summary>
    /// Keeps surrogate package files in use by holding read streams open on them.
    /// </summary>
    public class FileLocker
        : IFileLocker

    {
        #region Closed data member(s)

        /// <summary>
        /// Maps the full path name of the surrogate file to its' associated
        /// <c>System.IO.FileStream</c> instance.
        /// </summary>
        private readonly Dictionary<string, FileStream> _fileStreamMap;

        #endregion

        #region Constructor(s)

        public FileLocker()
        {
            _fileStreamMap = new Dictionary<string, FileStream>();
        }

        #endregion

        #region Interface

        /// <summary>
        /// Locks read access to all of the surrogate files in the provided package.
        /// </summary>
        /// <param name="pPackage"></param>
        public void LockPackageFiles(IPackage pPackage)
        {
            try
            {
                // A package with no file list is a no-op.
                if (pPackage.Files != null)
                {
                    foreach (PackageFile packageFile in pPackage.Files)
                    {
                        if (packageFile.IsSurrogate)
                        {
                            // Non-surrogate files are skipped, and each file's failure is caught
                            // inside LockFile, so one bad path does not stop the rest.
                            LockFile(pPackage.GUID, packageFile.Path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Locking package files", ex);
            }
        }

        /// <summary>
        /// Releases the lock on all of the surrogate files in the provided package.
        /// </summary>
        /// <param name="pPackage"></param>
        public void UnlockPackageFiles(IPackage pPackage)
        {
            try
            {
                if (pPackage.Files != null)
                {
                    foreach (PackageFile packageFile in pPackage.Files)
                    {
                        if (packageFile.IsSurrogate)
                        {
                            UnlockFile(pPackage.GUID, packageFile.Path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Unlocking package files", ex);
            }
        }

        private void UnlockFile(string pPackageFolderName, string pFilePath)
        {
            try
            {
                // The key must be built exactly as in LockFile: GUID "ab12" and path "C:\x.txt"
                // give the key "ab12C:\x.txt".
                string keyName = pPackageFolderName + pFilePath;
                lock (_fileStreamMap)
                {
                    // Unlocking a file that was never locked does nothing.
                    if (_fileStreamMap.ContainsKey(keyName))
                    {
                        _fileStreamMap[keyName].Close();
                        _fileStreamMap.Remove(keyName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Unlocking file", ex);
            }
        }
        private void LockFile(string pPackageFolderName, string pFilePath)
        {
            try
            {
                string keyName = pPackageFolderName + pFilePath;
                lock (_fileStreamMap)
                {
                    // A second lock on the same key keeps the existing stream and opens nothing
                    // new.
                    if (!_fileStreamMap.ContainsKey(keyName))
                    {
                        // FileShare.Read admits other readers but refuses writers and deleters
                        // until the stream is closed. A missing file throws, and the error is
                        // logged with no entry added.
                        FileStream stream = new FileStream(
                            pFilePath,
                            FileMode.Open,
                            FileAccess.Read,
                            FileShare.Read);
                        _fileStreamMap.Add(keyName, stream);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Locking file", ex);
            }
        }


        #endregion Interface
    }
}
