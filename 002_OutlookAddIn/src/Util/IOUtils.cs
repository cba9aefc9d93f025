/*
 * Formats byte counts as readable sizes and parses them back, using unit names and a
 * comma-separated list of format strings from a resource file. The strings are loaded once, in two
 * sets: U.S. English and the Office UI language. Callers pick a set with a bool, and the parse
 * side must use the same set as the format side for the unit names to match. The class also builds
 * unique temp folders under the system temp path, makes numbered file names, extracts extensions
 * and creates parent directories; several methods log and swallow failures, returning an empty or
 * default value.
 */
using OutlookAddIn.Log;
using OutlookAddIn.Settings;
using System;
using System.Globalization;
using System.IO;
using System.Resources;
namespace OutlookAddIn.Util {
    internal static class IOUtils {
        #region Fields

        /// <summary>
        /// The subfolder of the system temp path that holds every folder made by CreateTempFolder;
        /// GetMaxTempFolderPathLength uses the same name.
        /// </summary>
        private const string ROOT_TEMP_FOLDER_NAME = "EFTOutlookAddin";

        /// <summary>
        /// The classic Windows path length limit, in characters.
        /// </summary>
        public static readonly int MaxPath = 260;

        /// <summary>
        /// Each unit string has a _DEFAULT copy in the 1033 culture and a _LOCALIZED copy in the
        /// Office UI culture, selected by the pUseCurrentCulture flags.
        /// </summary>
        private static readonly string FILE_SIZE_UNIT_KILOBYTES_DEFAULT;
        private static readonly string FILE_SIZE_UNIT_MEGABYTES_DEFAULT;
        private static readonly string FILE_SIZE_UNIT_GIGABYTES_DEFAULT;
        private static readonly string FILE_SIZE_UNIT_TERABYTES_DEFAULT;
        private static readonly string FILE_SIZE_UNIT_PETABYTES_DEFAULT;
        private static readonly string FILE_SIZE_UNIT_EXABYTES_DEFAULT;
        private static readonly string FILE_SIZE_UNIT_ZETTABYTES_DEFAULT;
        private static readonly string FILE_SIZE_FORMATS_DEFAULT;

        private static readonly string FILE_SIZE_UNIT_KILOBYTES_LOCALIZED;
        private static readonly string FILE_SIZE_UNIT_MEGABYTES_LOCALIZED;
        private static readonly string FILE_SIZE_UNIT_GIGABYTES_LOCALIZED;
        private static readonly string FILE_SIZE_UNIT_TERABYTES_LOCALIZED;
        private static readonly string FILE_SIZE_UNIT_PETABYTES_LOCALIZED;
        private static readonly string FILE_SIZE_UNIT_EXABYTES_LOCALIZED;
        private static readonly string FILE_SIZE_UNIT_ZETTABYTES_LOCALIZED;
        private static readonly string FILE_SIZE_FORMATS_LOCALIZED;

        /// <summary>
        /// Static field initializers run before the static constructor body, so both cultures exist
        /// when the resources are read. This one asks the running Outlook for its UI language ID;
        /// if that call throws, the type initializer fails and every later use of IOUtils throws
        /// TypeInitializationException.
        /// </summary>
        private static CultureInfo _cultureInfoLocalized = CultureInfo.GetCultureInfo(Globals.ThisAddIn.Application.LanguageSettings[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI]);
        /// <summary>
        /// 1033 is the LCID for English (United States).
        /// </summary>
        private static CultureInfo _cultureInfoDefault = CultureInfo.GetCultureInfo(1033);
        private static ResourceManager _resourceManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Each string is looked up once; ResourceManager falls back to the neutral resources when
        /// a culture has no entry of its own.
        /// </summary>
        static IOUtils() {
            // Initialized standard file size format resources
            _resourceManager = new ResourceManager("OutlookAddIn.Resources.Util.IOUtils", typeof(IOUtils).Assembly);
            FILE_SIZE_UNIT_KILOBYTES_DEFAULT = _resourceManager.GetString("FileSizeUnitKB", _cultureInfoDefault);
            FILE_SIZE_UNIT_MEGABYTES_DEFAULT = _resourceManager.GetString("FileSizeUnitMB", _cultureInfoDefault);
            FILE_SIZE_UNIT_GIGABYTES_DEFAULT = _resourceManager.GetString("FileSizeUnitGB", _cultureInfoDefault);
            FILE_SIZE_UNIT_TERABYTES_DEFAULT = _resourceManager.GetString("FileSizeUnitTB", _cultureInfoDefault);
            FILE_SIZE_UNIT_PETABYTES_DEFAULT = _resourceManager.GetString("FileSizeUnitPB", _cultureInfoDefault);
            FILE_SIZE_UNIT_EXABYTES_DEFAULT = _resourceManager.GetString("FileSizeUnitEB", _cultureInfoDefault);
            FILE_SIZE_UNIT_ZETTABYTES_DEFAULT = _resourceManager.GetString("FileSizeUnitZB", _cultureInfoDefault);
            FILE_SIZE_FORMATS_DEFAULT = _resourceManager.GetString("FileSizeFormats", _cultureInfoDefault);

            // Initialized localized file size format resources
            FILE_SIZE_UNIT_KILOBYTES_LOCALIZED = _resourceManager.GetString("FileSizeUnitKB", _cultureInfoLocalized);
            FILE_SIZE_UNIT_MEGABYTES_LOCALIZED = _resourceManager.GetString("FileSizeUnitMB", _cultureInfoLocalized);
            FILE_SIZE_UNIT_GIGABYTES_LOCALIZED = _resourceManager.GetString("FileSizeUnitGB", _cultureInfoLocalized);
            FILE_SIZE_UNIT_TERABYTES_LOCALIZED = _resourceManager.GetString("FileSizeUnitTB", _cultureInfoLocalized);
            FILE_SIZE_UNIT_PETABYTES_LOCALIZED = _resourceManager.GetString("FileSizeUnitPB", _cultureInfoLocalized);
            FILE_SIZE_UNIT_EXABYTES_LOCALIZED = _resourceManager.GetString("FileSizeUnitEB", _cultureInfoLocalized);
            FILE_SIZE_UNIT_ZETTABYTES_LOCALIZED = _resourceManager.GetString("FileSizeUnitZB", _cultureInfoLocalized);
            FILE_SIZE_FORMATS_LOCALIZED = _resourceManager.GetString("FileSizeFormats", _cultureInfoLocalized);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The format list is indexed by how many times the size was divided by 1024, so entry 0
        /// serves plain bytes and each later entry the next larger unit. With pUseDecimalFormat
        /// false, division stops as soon as the value isn't an exact multiple of 1024. Any
        /// exception is logged and an empty string returned.
        /// </summary>
        public static string FormatFileSize(decimal pSize, bool pUseDecimalFormat, bool pUseCurrentCulture) {
            string formattedFileSize = string.Empty;
            decimal size = pSize;
            int idx = 0;

            try {
                string[] formats = (pUseCurrentCulture ? FILE_SIZE_FORMATS_LOCALIZED : FILE_SIZE_FORMATS_DEFAULT).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // With decimal format, 1536 passes 1536 ≥ 1024, so idx becomes 1 and size 1.5, and
                // formats[1] gets 1.5. Without it, 1536 % 1024 is 512, so the loop breaks at idx 0
                // and formats[0] gets 1536; 2048 divides evenly and yields formats[1] with 2.
                for (; idx < formats.Length && size >= 1024m; ++idx, size /= 1024m) {
                    if (!pUseDecimalFormat && size % 1024m > 0) {
                        break;
                    }
                }

                if (pUseCurrentCulture) {
                    formattedFileSize = string.Format(_cultureInfoLocalized, formats[idx], size);
                }
                else {
                    // Without a provider, string.Format formats the number in the thread's current
                    // culture.
                    formattedFileSize = string.Format(formats[idx], size);
                }
            }
            catch (Exception e) {
                Logger.Log.Error("Formatting file size", e);
            }

            return formattedFileSize;
        }

        /// <summary>
        /// Expects exactly "number unit" separated by spaces; any other part count returns false
        /// and leaves the refs unchanged. The result of long.TryParse is not checked, so text that
        /// isn't a whole long sets pFileSize to 0. The unit must match a FILE_SIZE_UNIT member name
        /// in exact case, or Enum.Parse throws, which is logged and gives false with pFileSize
        /// already set.
        /// </summary>
        public static bool GetFormattedFileSizeParts(string pFormattedFileSize, ref long pFileSize, ref FILE_SIZE_UNIT pFileSizeUnit) {
            string[] formattedFileSizeParts = pFormattedFileSize.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (formattedFileSizeParts.Length == 2) {
                try {
                    long.TryParse(formattedFileSizeParts[0], out pFileSize);
                    pFileSizeUnit = (FILE_SIZE_UNIT)Enum.Parse(typeof(FILE_SIZE_UNIT), formattedFileSizeParts[1]);

                    return true;
                }
                catch (Exception e) {
                    Logger.Log.Error("Getting file size parts from formatted string", e);
                }
            }

            return false;
        }

        /// <summary>
        /// Converts "number unit" back to bytes by multiplying by 1024 raised to the unit's rank,
        /// matching the unit against the chosen resource set while ignoring case. If mbUnit is
        /// "MB", "2 MB" gives 2 × 1048576 = 2097152. A unit that matches none leaves the bare
        /// number, and text that isn't two parts returns 0.
        /// </summary>
        public static decimal FileSizeInBytesFromFormatted(string pFormattedFileSize, bool pUseCurrentCulture) {
            string[] formattedFileSizeParts = pFormattedFileSize.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            decimal sizeInBytes = 0;

            string kbUnit = (pUseCurrentCulture ? FILE_SIZE_UNIT_KILOBYTES_LOCALIZED : FILE_SIZE_UNIT_KILOBYTES_DEFAULT);
            string mbUnit = (pUseCurrentCulture ? FILE_SIZE_UNIT_MEGABYTES_LOCALIZED : FILE_SIZE_UNIT_MEGABYTES_DEFAULT);
            string gbUnit = (pUseCurrentCulture ? FILE_SIZE_UNIT_GIGABYTES_LOCALIZED : FILE_SIZE_UNIT_GIGABYTES_DEFAULT);
            string tbUnit = (pUseCurrentCulture ? FILE_SIZE_UNIT_TERABYTES_LOCALIZED : FILE_SIZE_UNIT_TERABYTES_DEFAULT);
            string pbUnit = (pUseCurrentCulture ? FILE_SIZE_UNIT_PETABYTES_LOCALIZED : FILE_SIZE_UNIT_PETABYTES_DEFAULT);
            string ebUnit = (pUseCurrentCulture ? FILE_SIZE_UNIT_EXABYTES_LOCALIZED : FILE_SIZE_UNIT_EXABYTES_DEFAULT);
            string zbUnit = (pUseCurrentCulture ? FILE_SIZE_UNIT_ZETTABYTES_LOCALIZED : FILE_SIZE_UNIT_ZETTABYTES_DEFAULT);

            // decimal.TryParse uses the Office UI culture for the localized unit set and the
            // thread's current culture otherwise, matching FormatFileSize. If it fails, it sets
            // sizeInBytes to 0.
            if (formattedFileSizeParts.Length == 2 && decimal.TryParse(formattedFileSizeParts[0], NumberStyles.Number, (pUseCurrentCulture ? _cultureInfoLocalized : CultureInfo.CurrentCulture), out sizeInBytes)) {
                if (formattedFileSizeParts[1].Equals(kbUnit, StringComparison.OrdinalIgnoreCase)) {
                    sizeInBytes *= 1024m;
                }
                else if (formattedFileSizeParts[1].Equals(mbUnit, StringComparison.OrdinalIgnoreCase)) {
                    sizeInBytes *= 1048576m;
                }
                else if (formattedFileSizeParts[1].Equals(gbUnit, StringComparison.OrdinalIgnoreCase)) {
                    sizeInBytes *= 1073741824m;
                }
                else if (formattedFileSizeParts[1].Equals(tbUnit, StringComparison.OrdinalIgnoreCase)) {
                    sizeInBytes *= 1099511627776m;
                }
                else if (formattedFileSizeParts[1].Equals(pbUnit, StringComparison.OrdinalIgnoreCase)) {
                    sizeInBytes *= 1125899906842624m;
                }
                else if (formattedFileSizeParts[1].Equals(ebUnit, StringComparison.OrdinalIgnoreCase)) {
                    sizeInBytes *= 1152921504606846976m;
                }
                else if (formattedFileSizeParts[1].Equals(zbUnit, StringComparison.OrdinalIgnoreCase)) {
                    sizeInBytes *= 1180591620717411303424m;
                }
            }

            return sizeInBytes;
        }

        /// <summary>
        /// Creates the root folder if needed, then draws new 32-hex-digit GUID names until one
        /// isn't taken, and creates that folder. On failure the exception is logged, and the return
        /// value may be empty or a path whose folder wasn't created, so a non-empty result alone
        /// doesn't prove the folder exists.
        /// </summary>
        public static string CreateTempFolder() {
            string rootTempFolder = Path.Combine(Path.GetTempPath(), ROOT_TEMP_FOLDER_NAME);
            string uniqueFolderName = string.Empty;
            string uniqueFolderPath = string.Empty;

            try {
                if (!Directory.Exists(rootTempFolder)) {
                    Directory.CreateDirectory(rootTempFolder);
                }

                do {
                    uniqueFolderName = Guid.NewGuid().ToString("N");
                    uniqueFolderPath = Path.Combine(rootTempFolder, uniqueFolderName);
                } while (Directory.Exists(uniqueFolderPath));

                Directory.CreateDirectory(uniqueFolderPath);
            }
            catch (Exception e) {
                Logger.Log.Error("Creating temporary folder", e);
            }

            return uniqueFolderPath;
        }

        /// <summary>
        /// "report.pdf" with 3 gives "report - 3.pdf", and "README" with 3 gives "README - 3"; when
        /// there is no extension, the whole input name is used.
        /// </summary>
        public static string CreateUniqueFileName(string pFileName, int differentiatingId) {
            string fileNameNoExt = Path.GetFileNameWithoutExtension(pFileName);
            string fileExt = GetFileExtension(pFileName);

            if (string.IsNullOrWhiteSpace(fileExt)) {
                return string.Format("{0} - {1}", pFileName, differentiatingId);
            }

            return string.Format("{0} - {1}.{2}", fileNameNoExt, differentiatingId, fileExt);
        }

        /// <summary>
        /// Returns the last extension without its dot, for example "gz" for "a.tar.gz", or an empty
        /// string when there is none.
        /// </summary>
        public static string GetFileExtension(string pFileName) {
            string fileExt = string.Empty;

            if (Path.HasExtension(pFileName)) {
                fileExt = Path.GetExtension(pFileName);

                if (fileExt.StartsWith(".")) {
                    fileExt = fileExt.Substring(1);
                }
            }

            return fileExt;
        }

        /// <summary>
        /// DirectoryInfo.Create also makes every missing ancestor, so a deep path works in one
        /// call; an existing parent is left alone.
        /// </summary>
        public static void CreateParentDirectoryIfNotExists(string pPath) {
            DirectoryInfo parentDirInfo = Directory.GetParent(pPath);

            if (!parentDirInfo.Exists) {
                parentDirInfo.Create();
            }
        }

        /// <summary>
        /// Builds a sample path the same way CreateTempFolder does. A GUID in "N" form is always 32
        /// characters, so the length doesn't depend on which GUID is drawn; the extra 1 counts the
        /// separator before a file name placed inside.
        /// </summary>
        public static int GetMaxTempFolderPathLength() {
            string rootTempFolder = Path.Combine(Path.GetTempPath(), ROOT_TEMP_FOLDER_NAME);
            string uniqueFolderName = Guid.NewGuid().ToString("N");
            string uniqueFolderPath = Path.Combine(rootTempFolder, uniqueFolderName);

            return (uniqueFolderPath.Length + 1);
        }

        #endregion
    }
}
