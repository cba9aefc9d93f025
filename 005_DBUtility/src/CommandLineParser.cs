/*
 * Turns the program's command-line arguments into a DBUtilityOptions object using Mono.Options.
 * The constructor registers one callback per DBUtilityOption, and each callback writes its value
 * into the options object. Parse runs the registered set over the arguments, which fires those
 * callbacks in argument order. It then hands the arguments no option claimed to
 * DBUtilityOptions.Initialize. Callers construct the parser, call Parse, and then read
 * DBUtilityOptions. Pause, Verbose and Help store true.ToString() whatever value arrives, so their
 * presence alone turns them on. Action goes through HandleActionOption so that a second action is
 * refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;
using Mono.Options;

namespace DBUtility {
    /// <summary>
    /// Parses command line options</summary>
    internal class CommandLineParser {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CommandLineParser));

        /// <summary>
        /// Built once in the constructor and reused by every Parse call; it holds the callbacks
        /// that write into DBUtilityOptions.
        /// </summary>
        private readonly OptionSet _optSet;

        /// <summary>
        /// Constructs a command-line parser</summary>
        public CommandLineParser() {
            // Created before any callback is registered; the lambdas read this property when they
            // fire during Parse, not when they are added here.
            DBUtilityOptions = new DBUtilityOptions();
            // Filled locally and stored in _optSet only after every option has been added.
            OptionSet optSet = new OptionSet();

            // Log File
            optSet.Add(DBUtilityOption.LogFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.LogFile, v));

            // Action
            optSet.Add(DBUtilityOption.Action.GetCommandLineOption(), HandleActionOption);

            // Script Dir
            optSet.Add(DBUtilityOption.ScriptDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ScriptDir, v));

            // Server Name
            optSet.Add(DBUtilityOption.ServerName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ServerName, v));

            // Port
            optSet.Add(DBUtilityOption.Port.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Port, v));

            // Instance Name
            optSet.Add(DBUtilityOption.InstanceName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.InstanceName, v));

            // Database Name
            optSet.Add(DBUtilityOption.DatabaseName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.DatabaseName, v));

            // Username
            optSet.Add(DBUtilityOption.UserName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.UserName, v));

            // Password
            optSet.Add(DBUtilityOption.Password.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Password, v));

            // Authentication Type
            optSet.Add(DBUtilityOption.AuthenticationType.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.AuthenticationType, v));

            // Database Type
            optSet.Add(DBUtilityOption.DatabaseType.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.DatabaseType, v));

            // Application Name
            optSet.Add(DBUtilityOption.ApplicationName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ApplicationName, v));

            // Connection Timeout
            optSet.Add(DBUtilityOption.ConnectionTimeout.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ConnectionTimeout, v));

            // Script File
            optSet.Add(DBUtilityOption.ScriptFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ScriptFile, v));

            // Error File
            optSet.Add(DBUtilityOption.ErrorFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ErrorFile, v));

            // Options File
            optSet.Add(DBUtilityOption.OptionsFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.OptionsFile, v));

            // Result File
            optSet.Add(DBUtilityOption.ResultFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ResultFile, v));

            // Installer Dir
            optSet.Add(DBUtilityOption.InstallerDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.InstallerDir, v));

            // Installation Dir
            optSet.Add(DBUtilityOption.InstallationDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.InstallationDir, v));

            // AppData Dir
            optSet.Add(DBUtilityOption.AppDataDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.AppDataDir, v));

            // Backup Dir
            optSet.Add(DBUtilityOption.BackupDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.BackupDir, v));

            // Connection String
            optSet.Add(DBUtilityOption.ConnectionString.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ConnectionString, v));

            // Pause option
            optSet.Add(DBUtilityOption.Pause.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Pause, true.ToString()));

            // Verbose option
            optSet.Add(DBUtilityOption.Verbose.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Verbose, true.ToString()));

            // Help option
            optSet.Add(DBUtilityOption.Help.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Help, true.ToString()));

            // SQLite Config Path
            optSet.Add(DBUtilityOption.SQLiteFilePath.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.SQLiteFilePath, v));

            // EFT Time
            optSet.Add(DBUtilityOption.EFTTime.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.EFTTime, v));

            // From here on, each option spec maps to exactly one handler, so Parse can route every
            // recognised argument.
            _optSet = optSet;
        }

        #region Properties

        /// <summary>
        /// Target of every registered callback; the private setter keeps replacement inside this
        /// class, so callers see the values gathered by Parse.
        /// </summary>
        public DBUtilityOptions DBUtilityOptions {
            get;
            private set;
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Values accumulate in the same DBUtilityOptions across calls, because the constructor
        /// creates the object once and nothing here clears it.
        /// </summary>
        public void Parse(string[] pArgs) {
            Logger.Debug("CommandLineParser.Parse(): Parsing arguments...");

            try {
                // Mono.Options invokes the matching callbacks while scanning and returns the
                // arguments that matched no registered option. Those leftovers are passed on
                // unchanged, so an empty list means every argument was claimed.
                List<string> extraArgs = _optSet.Parse(pArgs);
                // attempt to bind extra args
                DBUtilityOptions.Initialize(extraArgs);
            }
            catch (OptionException ex) {
                // Only Mono.Options' own parse errors are wrapped here; a DBUtilityException raised
                // inside a handler, such as a duplicate action, passes through unchanged.
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.CommandLineParseErrorMessage, ex.Message), ex);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Ensures that multiple actions are not specified in the arguments
        /// </summary>
        /// <param name="pArgument">Action to set</param>
        private void HandleActionOption(string pArgument) {
            // The check asks only whether an action is already stored, not which one, so repeating
            // the same action twice is also refused.
            if (!DBUtilityOptions.GetDBUtilityAction().Equals(DBUtilityAction.None)) {
                // Raised from inside a Mono.Options callback; Parse catches only OptionException,
                // so this error reaches the caller as it is.
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    DBUtilityStrings.DuplicateActionErrorMessage);
            }

            // The action is stored only after the check passes, so the first action given is the
            // one that stays.
            DBUtilityOptions.SetOption(DBUtilityOption.Action, pArgument);
        }

        #endregion Private Methods
    }
}
