/*
 * Runs one database maintenance action chosen on the command line and turns its outcome into an
 * error code. Process calls SubprocessWrapper, which runs Subprocess and converts any exception
 * into a DBUtilityErrorType after logging it and, when an error file was given, writing it there.
 * Subprocess sets up console logging and parses the arguments into DBUtilityOptions. It then
 * applies the logging, pause and error-file options and hands control to HandleAction, which
 * dispatches to one handler per action. Most handlers resolve a database handler, build a
 * DatabaseManager, connect, check the state, act, disconnect and write the state to an optional
 * result file. The instance fields carry settings from Subprocess to the exception handling and
 * pause steps that run after it.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using DBUtility.Exception;
using DBUtility.DatabaseHandler;
using DBUtility.Resources;
using DBUtility.Utilities;

using Kajabity.Tools.Java;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace DBUtility
{
    internal class DBUtility
    {
        /// <summary>
        /// Log output goes through the root-logger appenders that InitializeConsoleLog and
        /// InitializeLogging add at run time.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (DBUtility));

        private const string AppenderName = "dbutility-file-appender";
        private const string ConsoleLayoutPattern = "%m%n";
        /// <summary>
        /// File entries carry an ISO 8601 timestamp, the level padded to five characters, the
        /// message and a newline. Console entries carry only the message and a newline.
        /// </summary>
        private const string FileLayoutPatern = "%d{ISO8601} %-5p %m%n";

        /// <summary>
        /// Rolling limits for the log file: when it reaches 10MB it is rolled, and at most 10 older
        /// files are kept.
        /// </summary>
        private const int DefaultMaxBackupIndex = 10;
        private const string DefaultMaxFileSize = "10MB";

        /// <summary>
        /// Set in Subprocess. When true, HandleException shows usage only for the exception that
        /// help raises, without logging an error or writing the error file.
        /// </summary>
        private bool _helpOptionSpecified;
        /// <summary>
        /// Read by Process after the run. It is set only once parsing has succeeded, so a parse
        /// failure never pauses.
        /// </summary>
        private bool _pauseOptionSpecified;

        /// <summary>
        /// Selects which usage text DisplayUsage shows. It keeps its default until
        /// GetDBUtilityAction succeeds in Subprocess.
        /// </summary>
        private DBUtilityAction _currentAction;
        /// <summary>
        /// These two flags make the logging initializers idempotent, so the same kind of appender
        /// is not added twice to the root logger.
        /// </summary>
        private bool _fileLoggingInitialized;
        private bool _consoleLoggingInitialized;
        /// <summary>
        /// Path taken from the error-file option. Null means WriteLastError skips writing.
        /// </summary>
        private string _errorFilename;
        /// <summary>
        /// Kept so EnableVerboseLogging can lower its threshold after the appender has been
        /// created.
        /// </summary>
        private ConsoleAppender _consoleAppender;

        /// <summary>
        /// The pause comes after the wrapper returns, so the prompt appears on success and on
        /// failure, as long as the pause option was parsed.
        /// </summary>
        public DBUtilityErrorType Process(string[] pArgs)
        {
            DBUtilityErrorType iErrorType = SubprocessWrapper(pArgs);
            if (_pauseOptionSpecified)
            {
                Pause();
            }
            return iErrorType;
        }

        /// <summary>
        /// No exception leaves this method. A DBUtilityException keeps its own error type. Anything
        /// else is wrapped as GeneralError, with the original as inner exception so its message
        /// reaches the log.
        /// </summary>
        public DBUtilityErrorType SubprocessWrapper(string[] pArgs)
        {
            try
            {
                Subprocess(pArgs);
                return DBUtilityErrorType.Success;
            }
            catch (DBUtilityException e)
            {
                HandleException(e);
                return e.ErrorType;
            }
            catch (System.Exception e)
            {
                HandleException(new DBUtilityException(DBUtilityErrorType.GeneralError, DBUtilityStrings.UnhandledExceptionErrorMessage, e));
                return DBUtilityErrorType.GeneralError;
            }
        }

        /// <summary>
        /// The None case is reached when the action option is present but empty, because
        /// GetDBUtilityAction maps an empty value to None. A missing action option has already
        /// failed in Subprocess.
        /// </summary>
        private static void HandleAction(DBUtilityOptions pOptions)
        {
            Logger.Debug("DBUtility.HandleAction(): Handling action: " + pOptions.GetDBUtilityAction());
            switch (pOptions.GetDBUtilityAction())
            {
                case DBUtilityAction.CheckVersion:
                    HandleActionCheckVersion(pOptions);
                    break;
                case DBUtilityAction.UpgradeSchema:
                    HandleActionUpgradeSchema(pOptions);
                    break;
                case DBUtilityAction.CreateScript:
                    HandleActionCreateScript(pOptions);
                    break;
                case DBUtilityAction.UpgradeScript:
                    HandleActionUpgradeScript(pOptions);
                    break;
                case DBUtilityAction.UpgradePreview:
                    HandleActionUpgradePreview(pOptions);
                    break;
                case DBUtilityAction.RefreshFactTables:
                    HandleActionRefreshFactTables(pOptions);
                    break;
                case DBUtilityAction.CleanSchema:
                    HandleCleanSchema(pOptions);
                    break;
                case DBUtilityAction.None:
                    throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.MissingRequiredOptionErrorMessage, DBUtilityOption.Action.GetCommandLineArgument()));
                default:
                    throw new DBUtilityException(DBUtilityErrorType.GeneralError, "Unhandled Action: " + pOptions.GetDBUtilityAction());
            }
        }

        /// <summary>
        /// The manager's DatabaseState is recorded after IsDatabaseValid without going through
        /// ProcessDatabaseState. So an Error, Uninitialized or newer state does not throw here and
        /// reaches the result file as its numeric value.
        /// </summary>
        private static void HandleActionCheckVersion(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.CheckingVersionMessage);

            IDatabaseHandler iDatabaseHandler = ResolveDatabaseHandler(pOptions);
            iDatabaseHandler.InitializeProperties(pOptions, iDatabaseHandler.DatabaseType);

            DatabaseManager iDatabaseManager = DatabaseManager.NewInstance(iDatabaseHandler, pOptions);
            iDatabaseManager.IsDatabaseValid();

            RecordDatabaseState(pOptions, iDatabaseManager.DatabaseState, false);
        }

        /// <summary>
        /// ProcessDatabaseState throws for Error, Uninitialized and VersionNewer before any change
        /// is made. Only VersionOlder leads to UpgradeDatabase; VersionCurrent just disconnects and
        /// records. No result file is written when any step throws.
        /// </summary>
        private static void HandleActionUpgradeSchema(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.UpgradingSchemaMessage);

            IDatabaseHandler iDatabaseHandler = ResolveDatabaseHandler(pOptions);
            iDatabaseHandler.InitializeProperties(pOptions, iDatabaseHandler.DatabaseType);

            DatabaseManager iDatabaseManager = DatabaseManager.NewInstance(iDatabaseHandler, pOptions);
            iDatabaseManager.ConnectToDatabaseServer();
            ProcessDatabaseState(iDatabaseManager);

            if (DatabaseState.VersionOlder.Equals(iDatabaseManager.DatabaseState))
            {
                iDatabaseManager.UpgradeDatabase();
            }

            iDatabaseManager.DisconnectFromDatabaseServer();

            RecordDatabaseState(pOptions, iDatabaseManager.DatabaseState, false);
        }

        /// <summary>
        /// Builds a create script for a database type other than SQLite into a new file. It runs
        /// the six create files through ScriptCreationExecutor in the order listed.
        /// </summary>
        private static void HandleActionCreateScript(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.GenerateCreateScriptMessage);

            // This check runs before ResolveDatabaseHandler, so SQLite is refused before the
            // scripts directory is looked up.
            CheckRequiredOption(pOptions, DBUtilityOption.DatabaseType);
            if (DatabaseType.SQLite.Equals(ResolveDatabaseType(pOptions)))
            {
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, DBUtilityStrings.SQLiteUnsupported);
            }

            CheckRequiredOption(pOptions, DBUtilityOption.ScriptFile);
            string iScriptFile = pOptions.GetOption(DBUtilityOption.ScriptFile);

            IDatabaseHandler iDatabaseHandler = ResolveDatabaseHandler(pOptions);
            string iScriptsDirectory = ScriptsDirectoryResolver.ResolveScriptsDirectory(pOptions, iDatabaseHandler);

            // An existing file is never overwritten. The check comes before any writing, so a
            // rejected run leaves that file untouched.
            if (File.Exists(iScriptFile))
            {
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.ScriptFileAlreadyExistsErrorMessage, iScriptFile));
            }

            // Each name is joined to the scripts directory by plain concatenation, with no
            // separator added.
            string[] iCreateFiles = {
				"create_1_tables.sql",
				"create_2_primary_keys.sql",
				"create_3_foreign_keys.sql",
				"create_4_indexes.sql",
				"create_5_sprocs.sql",
				"create_6_views.sql"
			};

            // On any failure the partial script is deleted and the original exception is rethrown
            // with its stack intact. Because the catch lies outside the using block, the executor
            // is disposed before the delete runs.
            try
            {
                using (ScriptCreationExecutor iScriptCreationExecutor = new ScriptCreationExecutor(iScriptFile, iDatabaseHandler))
                {
                    foreach (string iCreateFile in iCreateFiles)
                    {
                        iScriptCreationExecutor.ExecuteSqlFile(iScriptsDirectory + iCreateFile);
                    }
                }
            }
            catch (System.Exception)
            {
                if (File.Exists(iScriptFile))
                {
                    File.Delete(iScriptFile);
                }

                throw;
            }
        }

        /// <summary>
        /// State check used by the upgrade, upgrade-script and refresh actions. Error,
        /// Uninitialized and VersionNewer become DatabaseInErrorState exceptions. VersionOlder is
        /// logged as a warning with the current and required versions, and VersionCurrent is logged
        /// as info.
        /// </summary>
        private static void ProcessDatabaseState(DatabaseManager pDatabaseManager)
        {
            switch (pDatabaseManager.DatabaseState)
            {
                case DatabaseState.Error:
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseInErrorState, DBUtilityStrings.InErrorStateMessage);

                case DatabaseState.Uninitialized:
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseInErrorState, DBUtilityStrings.InUninitializedStateMessage);

                case DatabaseState.VersionOlder:
                    string iInOlderStateMessage = string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InOlderStateMessage, pDatabaseManager.CurrentVersion, pDatabaseManager.RequiredVersion);
                    Logger.Warn(iInOlderStateMessage);
                    break;

                case DatabaseState.VersionCurrent:
                    string iInCurrentStateMessage = string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InCurrentStateMessage, pDatabaseManager.CurrentVersion);
                    Logger.Info(iInCurrentStateMessage);
                    break;

                case DatabaseState.VersionNewer:
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseInErrorState, string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InNewerStateMessage, pDatabaseManager.CurrentVersion, pDatabaseManager.RequiredVersion));

                default:
                    throw new DBUtilityException(DBUtilityErrorType.GeneralError, "Unhandled DatabaseState: " + pDatabaseManager.DatabaseState);
            }
        }

        /// <summary>
        /// Handles states the same way as UpgradeSchema, but the upgrade SQL goes to the script
        /// file through ScriptLog instead of being applied. ScriptLog is pointed at the file only
        /// after the existence check, so an existing file is never reused.
        /// </summary>
        private static void HandleActionUpgradeScript(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.GenerateUpgradeScriptMessage);

            CheckRequiredOption(pOptions, DBUtilityOption.ScriptFile);
            string iScriptFile = pOptions.GetOption(DBUtilityOption.ScriptFile);

            if (File.Exists(iScriptFile))
            {
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.ScriptFileAlreadyExistsErrorMessage, iScriptFile));
            }

            ScriptLog.Initialize(iScriptFile);

            IDatabaseHandler iDatabaseHandler = ResolveDatabaseHandler(pOptions);
            iDatabaseHandler.InitializeProperties(pOptions, iDatabaseHandler.DatabaseType);
            DatabaseManager iDatabaseManager = DatabaseManager.NewInstance(iDatabaseHandler, pOptions);
            iDatabaseManager.ConnectToDatabaseServer();
            ProcessDatabaseState(iDatabaseManager);

            if (DatabaseState.VersionOlder.Equals(iDatabaseManager.DatabaseState))
            {
                iDatabaseManager.GenerateUpgradeScript(ScriptLog.Log);
            }

            iDatabaseManager.DisconnectFromDatabaseServer();

            RecordDatabaseState(pOptions, iDatabaseManager.DatabaseState, false);
        }

        /// <summary>
        /// There is no ProcessDatabaseState call here, so the preview runs in every state. This is
        /// the only action that can record HasPrerequisitesFailure as true, taking it from
        /// PreviewDatabaseUpgrade.
        /// </summary>
        private static void HandleActionUpgradePreview(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.UpgradePreviewMessage);

            // Resolved here for PreviewDatabaseUpgrade; ResolveDatabaseHandler resolves it again
            // from the same option.
            DatabaseType iDatabaseType = ResolveDatabaseType(pOptions);

            // SQL
            CheckRequiredOption(pOptions, DBUtilityOption.ScriptFile);
            string iScriptFile = pOptions.GetOption(DBUtilityOption.ScriptFile);
            if (File.Exists(iScriptFile)) throw new DBUtilityException(DBUtilityErrorType.GeneralError, string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.ScriptFileAlreadyExistsErrorMessage, iScriptFile));

            ScriptLog.Initialize(iScriptFile);
            IDatabaseHandler iDatabaseHandler = ResolveDatabaseHandler(pOptions);

            iDatabaseHandler.InitializeProperties(pOptions, iDatabaseHandler.DatabaseType);

            DatabaseManager iDatabaseManager = DatabaseManager.NewInstance(iDatabaseHandler, pOptions);
            iDatabaseManager.ConnectToDatabaseServer();
            bool iHasPrerequisitesFailure = iDatabaseManager.PreviewDatabaseUpgrade(iDatabaseType);
            iDatabaseManager.DisconnectFromDatabaseServer();

            RecordDatabaseState(pOptions, iDatabaseManager.DatabaseState, iHasPrerequisitesFailure);
        }

        /// <summary>
        /// Works on SQL Server only; other types log a message and return without a result file.
        /// Before connecting, it waits about two minutes, then up to ten more minutes while audit
        /// files remain.
        /// </summary>
        private static void HandleActionRefreshFactTables(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.RefreshFACTTableMessage);

            IDatabaseHandler iDatabaseHandler = ResolveDatabaseHandler(pOptions);

            if (!DatabaseType.SQLServer.Equals(iDatabaseHandler.DatabaseType))
            {
                Logger.Info("Refresh Fact Tables is only available for SQL Server.");
                return;
            }

            DateTime iRefreshTime;
            // TryParseExact returns false for a missing (null) option as well as for a malformed
            // value, so both fall back to the current local time.
            if (!DateTime.TryParseExact(pOptions.GetOption(DBUtilityOption.EFTTime), "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.CurrentCulture, DateTimeStyles.None, out iRefreshTime))
            {
                // If no custom time or if fail to parse time, then current time
                iRefreshTime = DateTime.Now;
            }

            // NOW WAIT SO AUDIT SPROC SNAPSHOTS BOTH EARLIER AND LATER ARM/EFT FILES

            // EFT log audit files are of format (EFT_ARM_yyyyMMdd_HH_mm_ss_fff.sql) Ref: AESIdentifierHelper.GetAESEmployeeFlatTableIdentfier()
            TimeSpan iRefreshTimeOffset = iRefreshTime - iRefreshTime.Date;
            // Milliseconds is only the millisecond component (0–999), so the wait ranges from
            // 119,001 to 120,000 ms and is always positive. For example, a refresh time ending
            // 10:15:30.250 gives 120,000 − 250 = 119,750 ms, and adding that moves the refresh
            // time to 10:17:30.000.
            int iRefreshTimeTargetOffset = (2 * 60 * 1000) - iRefreshTimeOffset.Milliseconds; // 2min wait

            if (iRefreshTimeTargetOffset > 0)
            {
                Thread.Sleep(iRefreshTimeTargetOffset);
            }
            // The refresh time moves forward by exactly the time slept.
            iRefreshTime = iRefreshTime.AddMilliseconds(iRefreshTimeTargetOffset);

            // 2min + 10min = 12min
            const int iWaitMax = 120;
            const int iWaitDelay = 5 * 1000; // 5 sec

            // Searches the parent of the current working directory, so the result depends on where
            // the process was started.
            string[] iFiles = Directory.GetFiles("..", @"EFT_ARM_*.sql");

            int iWaitCounter;
            // Polls every 5 seconds while any matching file exists, at most 120 times (600 s),
            // adding 5 s to the refresh time on each poll. If no file exists at the start, the
            // body never runs.
            for (iWaitCounter = 0; iFiles.Length != 0 && iWaitCounter < iWaitMax; iFiles = Directory.GetFiles("..", @"EFT_ARM_*.sql"), iWaitCounter++)
            {
                Thread.Sleep(iWaitDelay);
                iRefreshTime = iRefreshTime.AddMilliseconds(iWaitDelay);
            }
            // If files are still present, the action stops without connecting and writes no result
            // file. It ends with a general error.
            if (iFiles.Length != 0)
            {
                Logger.Error("EFT audit logging has failed.");
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, "EFT audit logging has failed.");
            }

            iDatabaseHandler.InitializeProperties(pOptions, iDatabaseHandler.DatabaseType);

            DatabaseManager iDatabaseManager = DatabaseManager.NewInstance(iDatabaseHandler, pOptions);
            iDatabaseManager.ConnectToDatabaseServer();
            // VersionOlder passes this check with only a warning. The refresh below runs only for
            // VersionCurrent, so an older database is disconnected and recorded without being
            // refreshed.
            ProcessDatabaseState(iDatabaseManager);

            // Here goes the Sproc call to refresh the fact table
            if (DatabaseState.VersionCurrent.Equals(iDatabaseManager.DatabaseState))
            {
                iDatabaseManager.RefreshFactTables(iRefreshTime);
            }

            iDatabaseManager.DisconnectFromDatabaseServer();

            RecordDatabaseState(pOptions, iDatabaseManager.DatabaseState, false);
        }

        /// <summary>
        /// Works on SQLite only; other types log and return without a result file. CleanSchema runs
        /// without a state check beforehand.
        /// </summary>
        private static void HandleCleanSchema(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.CleanSchemaMessage);

            IDatabaseHandler iDatabaseHandler = ResolveDatabaseHandler(pOptions);

            if (!DatabaseType.SQLite.Equals(iDatabaseHandler.DatabaseType))
            {
                Logger.Info("Clean Schema is only available for SQLite.");
                return;
            }

            iDatabaseHandler.InitializeProperties(pOptions, iDatabaseHandler.DatabaseType);

            DatabaseManager iDatabaseManager = DatabaseManager.NewInstance(iDatabaseHandler, pOptions);
            iDatabaseManager.ConnectToDatabaseServer();
            iDatabaseManager.CleanSchema();
            iDatabaseManager.DisconnectFromDatabaseServer();

            RecordDatabaseState(pOptions, iDatabaseManager.DatabaseState, false);
        }

        /// <summary>
        /// Writes Java-style properties: DatabaseState as the enum's integer value in invariant
        /// culture, and HasPrerequisitesFailure as bool.ToString(), which is True or False. It is
        /// reached only at the end of a handler that succeeded, so an exception leaves any earlier
        /// result file in place.
        /// </summary>
        private static void RecordDatabaseState(DBUtilityOptions pOptions, DatabaseState pDatabaseState, bool pHasPrerequisitesFailure)
        {
            if (!pOptions.HasOption(DBUtilityOption.ResultFile))
            {
                Logger.Debug("DBUtility.RecordDatabaseState(): No result file specified on command line, database state will not be recorded.");
                return;
            }

            string iResultFile = pOptions.GetOption(DBUtilityOption.ResultFile);

            // The old file is deleted first, and FileMode.Create would truncate it anyway, so the
            // file ends up holding only the two properties.
            if (File.Exists(iResultFile))
            {
                Logger.Debug("DBUtility.RecordDatabaseState(): Deleting existing result file: " + iResultFile);
                File.Delete(iResultFile);
            }

            JavaProperties iResultProperties = new JavaProperties();
            iResultProperties.SetProperty("DatabaseState", ((int)pDatabaseState).ToString(CultureInfo.InvariantCulture));
            iResultProperties.SetProperty("HasPrerequisitesFailure", pHasPrerequisitesFailure.ToString());
            using (FileStream iFileStream = new FileStream(iResultFile, FileMode.Create))
            {
                iResultProperties.Store(iFileStream, null);
            }

            Logger.Debug("DBUtility.RecordDatabaseState(): Recorded database state to result file: " + iResultFile);
        }

        /// <summary>
        /// Throws InvalidCommandLineArguments, which HandleException answers with usage text. An
        /// option with an empty value counts as present.
        /// </summary>
        private static void CheckRequiredOption(DBUtilityOptions pOptions, DBUtilityOption pOption)
        {
            if (!pOptions.HasOption(pOption))
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.MissingRequiredOptionErrorMessage, pOption.GetCommandLineArgument()));
            }
        }

        /// <summary>
        /// Parses the database-type option without regard to case. A missing option and an unknown
        /// name both end as InvalidCommandLineArguments; for an unknown name, the parse exception
        /// is kept as the inner exception.
        /// </summary>
        private static DatabaseType ResolveDatabaseType(DBUtilityOptions pOptions)
        {
            CheckRequiredOption(pOptions, DBUtilityOption.DatabaseType);
            DatabaseType iDatabaseType;

            string idatabasetype = pOptions.GetOption(DBUtilityOption.DatabaseType);
            try
            {
                iDatabaseType = (DatabaseType)Enum.Parse(typeof(DatabaseType), idatabasetype, true);
            }
            catch (System.Exception e)
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    string.Format(CultureInfo.CurrentCulture,
                        DBUtilityStrings.InvalidTypeErrorMessage,
                        idatabasetype,
                        DBUtilityOption.DatabaseType.GetCommandLineArgument()),
                    e);
            }
            Logger.Debug("DBUtility.ResolveDatabaseType(): Resolved database type: " + iDatabaseType);

            return iDatabaseType;
        }

        /// <summary>
        /// Each call parses the option again and asks the factory for a handler. Callers still call
        /// InitializeProperties themselves where they need it.
        /// </summary>
        private static IDatabaseHandler ResolveDatabaseHandler(DBUtilityOptions pOptions)
        {
            DatabaseType iDatabaseType = ResolveDatabaseType(pOptions);
            IDatabaseHandler iDatabaseHandler = DatabaseHandlerFactory.GetDatabaseHandler(iDatabaseType);
            return iDatabaseHandler;
        }

        /// <summary>
        /// ReadKey(true) waits for one key without echoing it.
        /// </summary>
        private static void Pause()
        {
            Console.WriteLine(DBUtilityStrings.ConsolePausePrompt);
            Console.ReadKey(true);
        }

        /// <summary>
        /// Console logging is set up first so parse errors reach the console. File logging starts
        /// only after parsing, so anything logged before that point never reaches the log file.
        /// </summary>
        private void Subprocess(string[] pArgs)
        {
            InitializeConsoleLog();

            CommandLineParser iCommandLineParser = new CommandLineParser();
            iCommandLineParser.Parse(pArgs);

            DBUtilityOptions iOptions = iCommandLineParser.DBUtilityOptions;

            // Verbose only lowers the console threshold, so it has to follow InitializeConsoleLog.
            if (iOptions.HasOption(DBUtilityOption.Verbose))
            {
                EnableVerboseLogging();
            }

            _pauseOptionSpecified = iOptions.HasOption(DBUtilityOption.Pause);

            if (iOptions.HasOption(DBUtilityOption.LogFile))
            {
                InitializeLogging(iOptions.GetOption(DBUtilityOption.LogFile));
            }

            if (iOptions.HasOption(DBUtilityOption.ErrorFile))
            {
                _errorFilename = iOptions.GetOption(DBUtilityOption.ErrorFile);
                Logger.Debug("DBUtility.Subprocess(): Error file: " + _errorFilename);
            }

            if (iOptions.HasOption(DBUtilityOption.SQLiteFilePath))
            {
                var sqlitefile = iOptions.GetOption(DBUtilityOption.SQLiteFilePath);
                // A path with exactly two leading backslashes gets two more, so
                // \\server\share\a.db becomes \\\\server\share\a.db. A path that already starts
                // with three or more backslashes is left as it is.
                if (sqlitefile.StartsWith(@"\\") && !sqlitefile.StartsWith(@"\\\"))
                {
                    // Needed for UNC path
                    sqlitefile = @"\\" + sqlitefile;
                    iOptions.SetOption(DBUtilityOption.SQLiteFilePath, sqlitefile);
                }
            }

            Logger.Debug("DBUtility.Subprocess(): Current action option: " + iOptions.GetOption(DBUtilityOption.Action));
            // GetDBUtilityAction throws for an unknown action name, before the help and
            // empty-argument checks below can run.
            _currentAction = iOptions.GetDBUtilityAction();
            Logger.Debug("DBUtility.Subprocess(): Resolved action: " + _currentAction);

            _helpOptionSpecified = iOptions.HasOption(DBUtilityOption.Help);
            // Help and an empty argument list both take the exception path so that usage is shown.
            // HandleException suppresses the error message only for help.
            if (pArgs.Length == 0 || _helpOptionSpecified)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, DBUtilityStrings.NoArgumentsErrorMessage);
            }

            // Catches a missing action option. An empty value passes here and is rejected by the
            // None case in HandleAction.
            CheckRequiredOption(iOptions, DBUtilityOption.Action);

            HandleAction(iOptions);
        }

        /// <summary>
        /// Joins the message with the inner exception's message when there is one and logs it at
        /// debug level with the full exception. It then shows usage for command-line errors, or
        /// logs the error otherwise. The error file receives the same joined text.
        /// </summary>
        private void HandleException(DBUtilityException pException)
        {
            string messageText = pException.Message;
            string exceptionSubmessageText = null;

            if (pException.InnerException != null)
            {
                exceptionSubmessageText = pException.InnerException.Message;
            }

            string logMessage = messageText;
            if (exceptionSubmessageText != null)
            {
                logMessage = string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.ExceptionSubmessageLogFormat, messageText, exceptionSubmessageText);
            }
            Logger.Debug(logMessage, pException);

            if (DBUtilityErrorType.InvalidCommandLineArguments.Equals(pException.ErrorType))
            {
                if (!_helpOptionSpecified)
                {
                    Console.WriteLine();
                    Logger.Error(logMessage);
                    WriteLastError(logMessage);
                }

                Console.WriteLine();
                DisplayUsage();
                Console.WriteLine();
            }
            else
            {
                Console.WriteLine();
                Logger.Error(logMessage);
                WriteLastError(logMessage);
            }
        }

        /// <summary>
        /// Replaces the error file with a single line holding the message. Failures are logged and
        /// swallowed because this runs inside the catch blocks of SubprocessWrapper, so an
        /// exception here would escape Process instead of producing the error code.
        /// </summary>
        private void WriteLastError(string pError)
        {
            if (_errorFilename == null)
            {
                Logger.Debug("DBUtility.WriteLastError(): Error file is not set, skipping error file write.");
                return;
            }

            FileInfo iErrorFile = new FileInfo(_errorFilename);
            if (iErrorFile.Exists)
            {
                Logger.Debug("DBUtility.WriteLastError(): Removing existing error file \"" + iErrorFile.FullName + "\"");
                try
                {
                    iErrorFile.Delete();
                }
                catch (System.Exception e)
                {
                    Logger.Error("Failed to delete existing error file \"" + iErrorFile.FullName + "\"", e);
                    return;
                }
            }

            try
            {
                using (StreamWriter wr = new StreamWriter(_errorFilename))
                {
                    wr.WriteLine(pError);
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("Failed to write error \"" + pError + "\" to error file \"" + iErrorFile.FullName + "\"", e);
                return;
            }
        }

        /// <summary>
        /// Looks up "Usage_" plus the current action name in the DBUtilityStrings resources. It
        /// writes that text with {0} as the executable's file name and {1} as the assembly version.
        /// When the key is missing, the lookup is logged and no usage is printed.
        /// </summary>
        private void DisplayUsage()
        {
            Assembly iAssembly = Assembly.GetExecutingAssembly();
            ResourceManager iResourceManager = new ResourceManager("DBUtility.Resources.DBUtilityStrings", iAssembly);
            // The usage of RefreshFactTables is stored as Usage_RefreshFACTTables.
            iResourceManager.IgnoreCase = true;
            string iUsageKey = String.Format(CultureInfo.InvariantCulture, "Usage_{0}", _currentAction);
            String iUsage = iResourceManager.GetString(iUsageKey);
            if (iUsage == null)
            {
                Logger.Error("Failed to locate usage resource for key: " + iUsageKey);
                return;
            }

            Version iVersion = iAssembly.GetName().Version;
            string iProgram = Path.GetFileName(iAssembly.Location);

            Console.Write(iUsage, iProgram, iVersion);
        }

        /// <summary>
        /// The root level is already ALL, so lowering the console threshold to ALL is enough to
        /// show debug output on the console.
        /// </summary>
        private void EnableVerboseLogging()
        {
            Logger.Debug("Enabling verbose logging.");

            if (_consoleAppender == null)
            {
                Logger.Error("EnableVerboseLogging: Called before console appender initialized.");
                return;
            }

            Hierarchy iHierarchy = (Hierarchy)LogManager.GetRepository();
            _consoleAppender.Threshold = iHierarchy.LevelMap["ALL"];
        }

        /// <summary>
        /// Root level ALL lets every event reach the appenders, and each appender filters by its
        /// own threshold; the console starts at INFO.
        /// </summary>
        private void InitializeConsoleLog()
        {
            if (_consoleLoggingInitialized)
            {
                Logger.Debug("DBUtility.InitializeConsoleLog(): Console logging is already initialized...");
                return;
            }
            _consoleLoggingInitialized = true;

            Hierarchy iHierarchy = (Hierarchy)LogManager.GetRepository();
            Logger iRootLogger = iHierarchy.Root;
            iRootLogger.Level = iHierarchy.LevelMap["ALL"];

            _consoleAppender = new ConsoleAppender
                {
                    Layout = new PatternLayout(ConsoleLayoutPattern),
                    Threshold = iHierarchy.LevelMap["INFO"]
                };
            iRootLogger.AddAppender(_consoleAppender);
            // Appenders added in code log nothing until the repository is marked configured.
            iHierarchy.Configured = true;
        }

        /// <summary>
        /// Adds a size-rolling file appender to the root logger that records every level, appends
        /// to an existing file and keeps up to 10 backups of 10MB. A second call is ignored, so
        /// only the first log file is used.
        /// </summary>
        private void InitializeLogging(string pLogFile)
        {
            if (pLogFile == null)
            {
                Logger.Error("pLogFile == null");
                return;
            }

            if (_fileLoggingInitialized)
            {
                Logger.Debug("File logging has already been initialized...");
                return;
            }
            _fileLoggingInitialized = true;

            Hierarchy iHierarchy = (Hierarchy) LogManager.GetRepository();
            Logger iRootLogger = iHierarchy.Root;

            RollingFileAppender iRollingFileAppender = new RollingFileAppender
                {
                    Name = AppenderName,
                    Layout = new PatternLayout(FileLayoutPatern),
                    Threshold = iHierarchy.LevelMap["ALL"],
                    AppendToFile = true,
                    File = pLogFile,
                    MaxSizeRollBackups = DefaultMaxBackupIndex,
                    MaximumFileSize = DefaultMaxFileSize
                };
            // ActivateOptions applies the property values set above, and only then is the appender
            // attached.
            iRollingFileAppender.ActivateOptions();
            iRootLogger.AddAppender(iRollingFileAppender);
        }
    }
}
