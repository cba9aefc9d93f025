/*
 * Describes one file in a package, built from a file on disk and its attachment display name. A
 * display name ending in the surrogate suffix marks a surrogate: its real file is found through
 * SurrogateAttachments and supplies the name, size and path, and Valid records whether that file
 * was found. Package.VerifyFilesExist reads this Valid flag.
 */
using System;
using System.IO;

namespace OutlookAddIn.Entity
{
    [Serializable]
    public sealed class PackageFile : IPackageFile
    {
        public static readonly string SurrogateSuffix = SurrogateAttachments.Suffix;

        public string Alias { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }

        public int UploadAttempts { get; set; }

        public bool IsSurrogate { get; set; }

        public bool WasSurrogate { get; set; }

        public bool Uploaded { get; set; }

        public bool Valid { get; set; }

        /// <summary>
        /// Used by XmlSerializer; a file made this way is not Valid until its properties are set.
        /// </summary>
        public PackageFile()
        {
            Alias = string.Empty;
            Name = string.Empty;
            Path = string.Empty;
            Size = 0; 
            UploadAttempts = 0;
            IsSurrogate = false;
            WasSurrogate = false;
            Uploaded = false;
            Valid = false;
        }

        public PackageFile(FileInfo pFileInfo, string pDisplayName, string pAlias)
        {
            Valid = true;
            Uploaded = false;
            Alias = pAlias;
            // A non-surrogate file keeps the display name as Name, not the name of the file on
            // disk.
            if (pDisplayName.EndsWith(SurrogateSuffix))
            {
                IsSurrogate = true;
                ProcessSurrogateFile(pFileInfo, pDisplayName);
            }
            else
            {
                IsSurrogate = false;
                Path = pFileInfo.FullName;
                Size = pFileInfo.Length;
                Name = pDisplayName;
            }
        }

        private void ProcessSurrogateFile(FileInfo pFileInfo, string pDisplayName)
        {
            var surrogatePath = SurrogateAttachments.GetSurrogatePath(pFileInfo);
            if (File.Exists(surrogatePath))
            {
                var surrogateFile = new FileInfo(surrogatePath);
                Name = surrogateFile.Name;
                Size = surrogateFile.Length;
                Path = surrogatePath;
                Valid = true;
            }
            else
            {
                // When the surrogate file is missing, Path stays null, Size stays 0, and Valid is
                // turned off.
                Name = pDisplayName;
                Valid = false;
            }
        }
    }
}
