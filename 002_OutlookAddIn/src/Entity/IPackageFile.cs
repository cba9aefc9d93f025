/*
 * Describes one file in a package: its alias, name, path and size as a long. It also holds its own
 * upload-attempt count and flags for surrogate state, upload completion and validity.
 */
using System.IO;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;

namespace OutlookAddIn.Entity
{
    public interface IPackageFile
    {
        string Alias { get; set; }

        string Name { get; set; }

        string Path { get; set; }

        long Size { get; set; }

        int UploadAttempts { get; set; }

        bool IsSurrogate { get; set; }

        bool WasSurrogate { get; set; }

        bool Uploaded { get; set; }

        bool Valid { get; set; }
    }
}
