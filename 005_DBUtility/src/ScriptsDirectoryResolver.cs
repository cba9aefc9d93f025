using System;
using System.Globalization;
using System.IO;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;
using Microsoft.Win32;

namespace DBUtility {
    /// <summary>
    /// Resolves script sub-directories based on specific rules</summary>
    public static class ScriptsDirectoryResolver {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ScriptsDirectoryResolver));

        private const string EftAppDataPath = @"SOFTWARE\CaldaVel Inc.\EFT Server 4.0\Config";
        private const string EftAppDataKey = @"AppDataPath";

        /// <summary>
        /// Resolves scripts directory based on a set of application rules</summary>
        /// <param name="pOptions">EFT DB Utility options</param>
        /// <param name="pDatabaseHandler">database handler for a specific database type</param>
        /// <returns>path to a valid scripts directory</returns>
        /// <exception cref="DBUtilityException">is thrown when scripts directory could not be resolved</exception>
        public static string ResolveScriptsDirectory(DBUtilityOptions pOptions, DatabaseHandler.IDatabaseHandler pDatabaseHandler) {
            if (pOptions == null) {
                throw new ArgumentNullException("pOptions");
            }

            // first try the specified script directory and append database service script path
            string value = pOptions.GetOption(DBUtilityOption.ScriptDir);
            // The option value goes through the same normalization as the registry value, so a
            // null or empty option still yields the handler's subdirectory as a relative path.
            string baseDirectory = CheckDirectory(value, pDatabaseHandler);
            if (baseDirectory != null) {
                return baseDirectory;
            }

            // An explicit directory that fails the check is an argument error; only an absent
            // option falls through to the registry.
            if (value != null) {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InvalidScriptsDirErrorMessage, DBUtilityOption.ScriptDir.GetCommandLineArgument()));
            }

            // no explicit script directory was given so try the registry
            Logger.Debug(@"ScriptsDirectory.CheckDirectory(): Attempting to locate the EFT application data path by reading the registry key:  " + EftAppDataPath + @":" + EftAppDataKey);
            // The key path is opened under HKLM, so a 32-bit process on 64-bit Windows may be
            // redirected to the WOW6432Node view.
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(EftAppDataPath);
            if (registryKey == null) {
                Logger.Debug(@"ScriptsDirectory.CheckDirectory(): Failed to locate registry subkey: " + EftAppDataPath);
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UnableToResolveScriptsDirErrorMessage, DBUtilityOption.ScriptDir.GetCommandLineArgument()));
            }

            // Every failure inside this block, including the one thrown just below, is caught and
            // rethrown as the same general error, so callers see one message for any registry
            // problem.
            try {
                // A value that is not a string makes the cast throw, which the catch turns into
                // the general error.
                baseDirectory = CheckDirectory((string) registryKey.GetValue(EftAppDataKey), pDatabaseHandler);
                if (baseDirectory != null) {
                    return baseDirectory;
                }
                Logger.Debug(@"ScriptsDirectory.CheckDirectory(): Failed to read the registry key: " + EftAppDataPath + @":" + EftAppDataKey);
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UnableToResolveScriptsDirErrorMessage, DBUtilityOption.ScriptDir.GetCommandLineArgument()));
            }
            catch (System.Exception ex) {
                Logger.Debug(@"ScriptsDirectory.CheckDirectory(): Encountered exception while reading the registry key: " + EftAppDataPath + @":" + EftAppDataKey, ex);
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UnableToResolveScriptsDirErrorMessage, DBUtilityOption.ScriptDir.GetCommandLineArgument()));
            }
        }

        /// <summary>
        /// Returns the base directory joined with the handler's scripts subdirectory, ending in a
        /// separator, or null when that folder does not exist.
        /// </summary>
        private static string CheckDirectory(string pBaseDirectory, DatabaseHandler.IDatabaseHandler pDatabaseHandler) {
            string scriptsSubdirectory = string.Empty;
            string resolvedScriptsDirectory = string.Empty;

            scriptsSubdirectory = pDatabaseHandler.ScriptsSubdirectory;

            // normalize base directory (e.g.: registry value may not have ended with a slash)
            if (!String.IsNullOrEmpty(pBaseDirectory)) {
                resolvedScriptsDirectory = pBaseDirectory.Trim();
            }

            if (!String.IsNullOrEmpty(scriptsSubdirectory)) {
                // append decent directory separator if this is not the first directory (e.g.: at start of string)
                if (resolvedScriptsDirectory.Length > 0 && !resolvedScriptsDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase)) {
                    resolvedScriptsDirectory += Path.DirectorySeparatorChar;
                }

                resolvedScriptsDirectory += scriptsSubdirectory;
            }

            // end the resulting path with a slash for good form
            if (resolvedScriptsDirectory.Length > 0 && !resolvedScriptsDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase)) {
                resolvedScriptsDirectory += Path.DirectorySeparatorChar;
            }

            Logger.Debug("ScriptsDirectory.CheckDirectory(): Checking scripts directory: " + resolvedScriptsDirectory);

            // An empty result happens only when both base and subdirectory are empty; it is
            // rejected rather than treated as the current directory.
            if (!string.IsNullOrEmpty(resolvedScriptsDirectory) && Directory.Exists(resolvedScriptsDirectory)) {
                Logger.InfoFormat(DBUtilityStrings.UsingScriptsDirectoryMessage, resolvedScriptsDirectory);
                return resolvedScriptsDirectory;
            }

            Logger.Debug("ScriptsDirectory.CheckDirectory(): Invalid scripts directory: " + resolvedScriptsDirectory);
            return null;
        }
    }
}
