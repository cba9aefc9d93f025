/*
 * Opens a connection for one database handler, works out how the database's stored schema version
 * compares with the version the chosen upgrade processor requires, and then reports validity, runs
 * the upgrade, or writes an upgrade preview to the script log. Callers obtain an instance through
 * NewInstance and must call ConnectToDatabaseServer before anything that reads the connection or
 * the state. Connecting calls RefreshDatabaseState, which sets CurrentVersion and DatabaseState.
 * The preview, upgrade, fact-refresh and schema-clean methods branch on those two values and on
 * the shared _databaseConnection. SQLite differs from other database types in its provider
 * factory, its upgrade processor and several branches below.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using log4net;
using DBUtility.DatabaseHandler;
using DBUtility.Exception;
using DBUtility.Resources;
using DBUtility.Upgrade;
using DBUtility.Utilities;

namespace DBUtility
{
    /// <summary>
    /// Built only through NewInstance. One instance keeps at most one open connection at a time in
    /// _databaseConnection.
    /// </summary>
    internal class DatabaseManager
    {
        #region Members
        /// <summary>
        /// Joined to the resolved installer directory with a backslash to form TempDirectory.
        /// </summary>
        public static readonly string RelativeEftTempDir = "Temp";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseManager));

        private readonly IDatabaseHandler _databaseHandler;
        private readonly DBUtilityOptions _options;
        private readonly UpgradeProcessor _upgradeProcessor;
        /// <summary>
        /// Null until ConnectToDatabaseServer succeeds. Set back to null only when
        /// DisconnectFromDatabaseServer closes it without a DbException. RefreshFactTables and
        /// CleanSchema throw while it is null.
        /// </summary>
        private DatabaseConnection _databaseConnection;
        #endregion

        #region Properties
        public DatabaseVersion CurrentVersion { get; private set; }

        public UpgradeProcessor Upgrader { get; private set; }

        /// <summary>
        /// Comes from the processor picked in the constructor, so SQLite and other database types
        /// can require different versions.
        /// </summary>
        public DatabaseVersion RequiredVersion
        {
            get { return _upgradeProcessor.RequiredVersion; }
        }

        /// <summary>
        /// Stays Unknown until the first RefreshDatabaseState. No other method assigns it.
        /// </summary>
        public DatabaseState DatabaseState { get; private set; }
        #endregion

        #region Private Properties
        /// <summary>
        /// Resolved again on every read, so option changes made after construction are picked up.
        /// </summary>
        private string ScriptsDirectory
        {
            get { return ScriptsDirectoryResolver.ResolveScriptsDirectory(_options, _databaseHandler); }
        }

        private string InstallerDirectory
        {
            get { return ResolveDirectoryOption(DBUtilityOption.InstallerDir); }
        }

        private string InstallationDirectory
        {
            get { return ResolveDirectoryOption(DBUtilityOption.InstallationDir); }
        }

        private string AppDataDirectory
        {
            get { return ResolveDirectoryOption(DBUtilityOption.AppDataDir); }
        }

        private string BackupDirectory
        {
            get { return ResolveDirectoryOption(DBUtilityOption.BackupDir); }
        }

        /// <summary>
        /// For example, an InstallerDir option of C:\EFT\ loses its trailing backslash and gives
        /// C:\EFT\Temp. With no InstallerDir option, the current working directory plus \Temp is
        /// used.
        /// </summary>
        private string TempDirectory
        {
            get
            {
                string resolvedInstallerDirectory = InstallerDirectory;
                return resolvedInstallerDirectory + "\\" + RelativeEftTempDir;
            }
        }
        #endregion

        #region Constructors
        private DatabaseManager(IDatabaseHandler pDatabaseHandler, DBUtilityOptions pOptions)
        {
            DatabaseState = DatabaseState.Unknown;
            CurrentVersion = DatabaseVersion.InitialVersion;

            _databaseHandler = pDatabaseHandler;
            _options = pOptions;

            // The processor is fixed here for the life of the instance and decides both
            // RequiredVersion and how Upgrade runs.
            if (pDatabaseHandler.DatabaseType == DatabaseType.SQLite)
            {
                _upgradeProcessor = new UpgradeSQLiteProcessor();
            }
            else
            {
                _upgradeProcessor = new UpgradeProcessor();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates a new DatabaseManager object used to manage the specified database according to the upgrade information
        /// stored in the scripts directory of this DBUtility executable's directory.
        /// </summary>
        /// <param name="pDatabaseHandler">Database handler used to manage the target database.</param>
        /// <param name="pOptions">Command line options used to customize the behavior of the DBUtility.</param>
        /// <returns></returns>
        public static DatabaseManager NewInstance(IDatabaseHandler pDatabaseHandler, DBUtilityOptions pOptions)
        {
            return new DatabaseManager(pDatabaseHandler, pOptions);
        }

        /// <summary>
        /// Returns a value indicating the current database state as a human-readable string that can be displayed in
        /// a user interface.
        /// </summary>
        /// <returns></returns>
        public string GetDatabaseStateAsDisplayString()
        {
            // Unknown, the state before any connection, has no case of its own and falls to the
            // default text, which is not localized.
            string result;
            switch (DatabaseState)
            {
                case DatabaseState.Error:
                {
                    result = DBUtilityStrings.InErrorStateMessage;
                    break;
                }
                case DatabaseState.Uninitialized:
                {
                    result = DBUtilityStrings.InUninitializedStateMessage;
                    break;
                }
                case DatabaseState.VersionOlder:
                {
                    result = string.Format(CultureInfo.CurrentCulture,
                        DBUtilityStrings.InOlderStateMessage,
                        CurrentVersion, RequiredVersion);
                    break;
                }
                case DatabaseState.VersionCurrent:
                {
                    result = string.Format(CultureInfo.CurrentCulture,
                        DBUtilityStrings.InCurrentStateMessage,
                        CurrentVersion);
                    break;
                }
                case DatabaseState.VersionNewer:
                {
                    result = string.Format(CultureInfo.CurrentCulture,
                        DBUtilityStrings.InNewerStateMessage,
                        CurrentVersion, RequiredVersion);
                    break;
                }
                default:
                {
                    result = "Unrecognized DatabaseState: " + DatabaseState;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// DatabaseManager the database this DatabaseManager is assigned to manage's current validity for EFT. This operation invloves
        /// connecting to the database using the connection properties in this object.
        /// </summary>
        /// <returns></returns>
        public bool IsDatabaseValid()
        {
            // The connection is opened only to classify the database and is closed again before
            // the result is judged. A connection failure escapes as the DBUtilityException thrown
            // by ConnectToDatabaseServer.
            ConnectToDatabaseServer(); //NOTE: Includes RefreshDatabaseState() call internally.
            DisconnectFromDatabaseServer();

            string databaseVersionString = GetDatabaseStateAsDisplayString();
            // Only VersionCurrent logs at Info and only VersionOlder logs as a warning. Every
            // other state, including Unknown, is logged as an error.
            switch (DatabaseState)
            {
                case DatabaseState.Error:
                {
                    Logger.Error(databaseVersionString);
                    break;
                }
                case DatabaseState.Uninitialized:
                {
                    Logger.Error(databaseVersionString);
                    break;
                }
                case DatabaseState.VersionOlder:
                {
                    Logger.Warn(databaseVersionString);
                    break;
                }
                case DatabaseState.VersionCurrent:
                {
                    Logger.Info(databaseVersionString);
                    break;
                }
                case DatabaseState.VersionNewer:
                {
                    Logger.Error(databaseVersionString);
                    break;
                }
                default:
                {
                    // On this check we do not accept unknown cases to go through.
                    Logger.Error(databaseVersionString);
                    break;
                }
            }

            if (_databaseHandler.DatabaseType == DatabaseType.SQLite)
            {
                return (DatabaseState == DatabaseState.VersionCurrent || DatabaseState == DatabaseState.VersionNewer);
            }
            else
            {
                var newVersion = new DatabaseVersion("9.1.0.0");
                return (DatabaseState == DatabaseState.VersionCurrent || (DatabaseState == DatabaseState.VersionNewer && CurrentVersion >= newVersion));
            }
        }

        /// <summary>
        /// Instructs this DatabaseManager to run the database upgrade process at the connected database. There must not be any other
        /// connections present during this operation, so all connections must be closed before starting this process.
        /// </summary>
        public void UpgradeDatabase()
        {
            // Needs an open connection, because the environment is built around
            // _databaseConnection and the CurrentVersion read at connect time.
            IUpgradeEnvironment upgradeEnvironment = CreateUpgradeEnvironment();
            _upgradeProcessor.Upgrade(upgradeEnvironment);
            // Refresh the current database state to ensure that it is the desired version.
            this.RefreshDatabaseState();
            // Any state other than VersionCurrent is treated as failure, including Error when the
            // version cannot be read back after the upgrade.
            if (DatabaseState.VersionCurrent != DatabaseState) {
                throw new DBUtilityException(DBUtilityErrorType.DatabaseUpgradeFailed, DBUtilityStrings.InvalidStateAfterUpgradeErrorMessage);
            }
            Logger.Info(DBUtilityStrings.DatabaseUpgradeSucceeded);
        }

        /// <summary>
        /// Expects an open connection. The time is formatted with the invariant culture so the
        /// literal does not depend on the machine's locale.
        /// </summary>
        public void RefreshFactTables(DateTime EFTTime)
        {
            Logger.Debug("sp_fact_update: BEGIN");
            if (_databaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }
            var strEFTTime = "";
            // Oracle gets a TO_DATE call at whole-second precision. Every other type gets a quoted
            // string literal that keeps milliseconds.
            if (DatabaseType.Oracle.Equals(_databaseConnection.DatabaseType))
            {
                strEFTTime = "TO_DATE('" + EFTTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "', 'YYYY-MM-DD HH24:MI:SS')";
            }
            else
            {
                strEFTTime = "'" + EFTTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            }
            _databaseConnection.ExecuteNonQuery(" EXEC sp_fact_update " + strEFTTime);
        }

        /// <summary>
        /// Expects an open connection even for non-SQLite types, where nothing is changed and only
        /// an Info line is logged.
        /// </summary>
        public void CleanSchema()
        {
            Logger.Debug("clean table configuration...");
            if (_databaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }
            if (DatabaseType.SQLite.Equals(_databaseConnection.DatabaseType))
            {
                _databaseHandler.CleanSchema(_databaseConnection);
            }
            else
            {
                Logger.Info("This function is only implemented for SQLite");
            }
        }

        /// <summary>
        /// Generates the upgrade SQL for the database associated with this DatabaseManager and writes it to 
        /// the specified script log.
        /// </summary>
        /// <param name="pScriptLog"></param>
        public void GenerateUpgradeScript(ILog pScriptLog)
        {
            // Points the connection's ScriptLog at the caller's log before running the processor,
            // so the statements the processor issues are recorded there.
            IUpgradeEnvironment upgradeEnvironment = CreateUpgradeEnvironment();
            upgradeEnvironment.DatabaseConnection.ScriptLog = pScriptLog;
            _upgradeProcessor.Upgrade(upgradeEnvironment);
        }

        /// <summary>
        /// Returns whether the database this DatabaseManager is assigned to manage is a valid upgrade target for EFT.
        /// This operation invloves connecting to the database using the connection properties in this DatabaseManager
        /// and gathering database information.
        /// 
        /// This operation can fail under a variety of circumstances, the causes and handling techniques for the cause the
        /// method to fail can be read from the resulting DBUtilityException and are not listed here.
        /// </summary>
        /// <param name="pDatabaseType">Database type.</param>
        /// <returns></returns>
        public bool PreviewDatabaseUpgrade(DatabaseType pDatabaseType)
        {
            // Check general state.
            PreviewHandleDatabaseState();

            // Check user rights.
            bool exitAfterPreview = PreviewHandleVerifyStateForUpgrade();

            // Estimate upgrade execution time.
            PreviewHandleDatabaseSize(pDatabaseType);
            // The oldest-transaction estimate is skipped for SQLite. The size estimate above runs
            // for every type.
            if (pDatabaseType != DatabaseType.SQLite)
            {
                PreviewHandleDatabaseAge();
            }

            // Preview upgrade SQL.
            PreviewHandleUpgradeScript();

            // True when either the handler's user check or the processor's verification asked for
            // the run to stop after the preview.
            return exitAfterPreview;
        }

        /// <summary>
        /// Disconnects from the database server if there is an open connection.
        /// </summary>
        public void DisconnectFromDatabaseServer()
        {
            // Does nothing when no connection is open, so it can be called more than once.
            if (_databaseConnection != null)
            {
                try
                {
                    _databaseConnection.Close();
                    _databaseConnection = null;
                    Logger.Info("Successfully disconnected from the database.");
                }
                catch (DbException e)
                {
                    Logger.Error("Failed to close the database connection.", e);
                }
            }
        }

        /// <summary>
        /// Connects to the database server using the current connection properties.
        /// </summary>
        public void ConnectToDatabaseServer()
        {
            // The raw connection string is used to open the connection, but only
            // DisplayableConnectionString is written to the log or put into error messages.
            string connectionString = _databaseHandler.DatabaseProperties.ConnectionString;
            try
            {
                string providerName = _databaseHandler.DatabaseProperties.ProviderName;

                if (!string.IsNullOrEmpty(connectionString))
                {
                    // Detection is by case-insensitive substring. For example,
                    // "Driver={X};Server=s" contains DRIVER= and switches to ODBC. DSN and DRIVER
                    // are checked before PROVIDER, so a string that holds both kinds of key uses
                    // ODBC.
                    if (connectionString.IndexOf("DSN=", StringComparison.OrdinalIgnoreCase) != -1 || connectionString.IndexOf("DRIVER=", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        Logger.Debug("DatabaseManager.ConnectToDatabaseServer(): Connection string contains ODBC-style parameters, using ODBC provider.");
                        providerName = "System.Data.Odbc";
                    }
                    else if (connectionString.IndexOf("PROVIDER=", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        Logger.Debug("DatabaseManager.ConnectToDatabaseServer(): Connection string contains OLEDB-style parameters, using OLEDB provider.");
                        providerName = "System.Data.OleDB";
                    }
                }

                DbProviderFactory providerFactory = null;
                // SQLite ignores providerName and always uses the System.Data.SQLite factory
                // instance instead of the DbProviderFactories lookup.
                if (_databaseHandler.DatabaseType == DatabaseType.SQLite)
                {
                    Logger.Info("Connecting to database using provider: System.Data.SQLite");
                    providerFactory = System.Data.SQLite.SQLiteFactory.Instance;
                }
                else
                {
                    Logger.Info("Connecting to database using provider: " + providerName);
                    providerFactory = DbProviderFactories.GetFactory(providerName);
                }
            
                Logger.Info("Connecting to database using connection string: " + _databaseHandler.DatabaseProperties.DisplayableConnectionString);
                DbConnection underlyingConnection = providerFactory.CreateConnection();
                underlyingConnection.ConnectionString = connectionString;
                underlyingConnection.Open();
                _databaseConnection = new DatabaseConnection(_databaseHandler, providerFactory, underlyingConnection);
            }
            catch (System.Exception e)
            {
                throw new DBUtilityException(DBUtilityErrorType.DatabaseConnectionFailed, string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.DatabaseConnectionFailedErrorMessage, _databaseHandler.DatabaseProperties.DisplayableConnectionString), e);
            }
            // Runs only after the connection has opened. It catches its own failures and records
            // them as the Error state instead of throwing.
            RefreshDatabaseState();
        }

        private void RefreshDatabaseState()
        {
            try
            {
                try {
                    CurrentVersion = DatabaseVersion.GetDatabaseVersion(_databaseConnection);
                }
                catch (FormatException ex) {
                    // A version string that System.Version cannot parse makes the database count
                    // as Error on every type except Oracle. On Oracle the state becomes
                    // VersionCurrent and the method returns early, skipping the initialized check
                    // and the debug log.
                    if (_databaseHandler.DatabaseType != DatabaseType.Oracle) {
                        throw;
                    }
                    // On Oracle the version string may be in an unexpected format.
                    // In this situation we log a warning and treat the database as current.
                    Logger.Warn("The version string was in an unexpected format.", ex);
                    DatabaseState = DatabaseState.VersionCurrent;
                    return;
                }

                if (DatabaseVersion.IsDatabaseInitialized(_databaseConnection))
                {
                    int comparison = CurrentVersion.CompareTo(_upgradeProcessor.RequiredVersion);
                    if (comparison < 0)
                    {
                        DatabaseState = DatabaseState.VersionOlder;
                    }
                    else if (comparison > 0) {
                        DatabaseState = DatabaseState.VersionNewer;
                    }
                    else
                    {
                        DatabaseState = DatabaseState.VersionCurrent;
                    }
                }
                else
                {
                    // Neither the version table nor the handler's initialized table exists.
                    DatabaseState = DatabaseState.Uninitialized;
                }
            }
            catch (System.Exception e)
            {
                // Any other failure, including a missing connection or a SELECT that returns no
                // rows on a non-SQLite database, ends in the Error state.
                Logger.Error("Failed to load database version information.", e);
                DatabaseState = DatabaseState.Error;
            }

            Logger.Debug("DatabaseManager.RefreshDatabaseState(): Database version: " + CurrentVersion + ", Database state: " + DatabaseState);
        }
        #endregion

        #region Help Methods
        /// <summary>
        /// Takes a snapshot of the versions and of every directory at call time. Each call resolves
        /// the directory options again from _options.
        /// </summary>
        private IUpgradeEnvironment CreateUpgradeEnvironment()
        {
            var upgradeEnvironment = new DefaultUpgradeEnvironment(
                _databaseConnection,
                _databaseHandler,
                CurrentVersion,
                RequiredVersion,
                ScriptsDirectory,
                InstallationDirectory,
                AppDataDirectory,
                TempDirectory,
                BackupDirectory);

            Logger.Debug("DatabaseManager.CreateUpgradeEnvironment(): Upgrade environment: " + upgradeEnvironment);
            return upgradeEnvironment;
        }

        /// <summary>
        /// Removes at most one trailing backslash, so C:\Backup\ becomes C:\Backup. When the option
        /// was not given, the process's current working directory is returned instead.
        /// </summary>
        private string ResolveDirectoryOption(DBUtilityOption pOption)
        {
            if (_options.HasOption(pOption))
            {
                string s = _options.GetOption(pOption);
                if (s.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
                {
                    s = s.Substring(0, s.Length - 1);
                }
                return s;
            }

            return Directory.GetCurrentDirectory();
        }
        #endregion

        #region Preview
        /// <summary>
        /// Must run after a connect. In the Unknown state the default branch throws GeneralError,
        /// which stops the whole preview.
        /// </summary>
        private void PreviewHandleDatabaseState()
        {
            bool databaseInfoShouldBeCollected = false;

            switch (DatabaseState)
            {
                case(DatabaseState.Error):
                {
                    ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_DatabaseState, DBUtilityStrings.UpgradePreview_DatabaseState_Error));
                    break;
                }
                case(DatabaseState.Uninitialized):
                {
                    ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_DatabaseState, DBUtilityStrings.UpgradePreview_DatabaseState_Uninitialized));
                    break;
                }
                // Only an older database gets the upgrade warnings, written before its state line.
                case(DatabaseState.VersionOlder):
                {
                    ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_UpgradeWarning1));
                    ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_UpgradeWarning2));
                    ScriptLog.Comment(string.Empty);
                    ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_UpgradeWarning3));
                    ScriptLog.Comment(string.Empty);
                    ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_DatabaseState, DBUtilityStrings.UpgradePreview_DatabaseState_Older));
                    databaseInfoShouldBeCollected = true;
                    break;
                }
                case(DatabaseState.VersionCurrent):
                {
                    ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_DatabaseState, DBUtilityStrings.UpgradePreview_DatabaseState_Current));
                    databaseInfoShouldBeCollected = true;
                    break;
                }
                case(DatabaseState.VersionNewer):
                {
                    ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_DatabaseState, DBUtilityStrings.UpgradePreview_DatabaseState_Newer));
                    databaseInfoShouldBeCollected = true;
                    break;
                }
                default:
                {
                    throw new DBUtilityException(DBUtilityErrorType.GeneralError, "Unrecognized DatabaseState: " + DatabaseState);
                }
            }

            // Version lines are written only for the three versioned states, not for Error or
            // Uninitialized.
            if (databaseInfoShouldBeCollected)
            {
                ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_DatabaseVersion_Current, CurrentVersion));
                ScriptLog.Comment(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_DatabaseVersion_Required, RequiredVersion));
            }
        }
        
        private void PreviewHandleDatabaseSize(DatabaseType databaseType)
        {
            // Size is reported only for databases that might be upgraded now: Older or Current.
            if ((!DatabaseState.VersionOlder.Equals(DatabaseState)) && (!DatabaseState.VersionCurrent.Equals(DatabaseState)))
            {
                Logger.Debug("DatabaseManager.PreviewHandleDatabaseSize(): Database is not in the \"Older\" or \"Current\" state, skipping.");
                return;
            }

            Tuple<DatabaseSize, string> result = _databaseHandler.ResolveDatabaseSize(_databaseConnection);

            string message = null;

            if (databaseType == DatabaseType.SQLite)
            {
                message = DBUtilityStrings.UpgradePreviewSQLite_DatabaseSize;
            }
            else
            {
                message = DBUtilityStrings.UpgradePreview_DatabaseSize;
            }

            // The handler returns either a size or, when Item1 is null, a text to show in its
            // place.
            string messageResult = string.Format(CultureInfo.CurrentCulture, message, result.Item1 == null ? result.Item2 : result.Item1.ToString());
            ScriptLog.Comment(string.Empty);
            ScriptLog.Comment(messageResult);
        }

        private void PreviewHandleDatabaseAge()
        {
            if ((!DatabaseState.VersionOlder.Equals(DatabaseState)) && (!DatabaseState.VersionCurrent.Equals(DatabaseState)))
            {
                Logger.Debug("DatabaseManager.PreviewHandleDatabaseAge(): Database is not in the \"Older\" or \"Current\" state, skipping.");
                return;
            }

            // As with size, a missing date is replaced by the handler's accompanying text. A
            // present date is shown in the current culture's long date format.
            Tuple<DateTime?, string> result = _databaseHandler.ResolveOldestTransaction(_databaseConnection);

            string messageResult = string.Format(CultureInfo.CurrentCulture,
                DBUtilityStrings.UpgradePreview_OldestTransaction,
                (!result.Item1.HasValue) ? result.Item2 : result.Item1.Value.ToString("D", CultureInfo.CurrentCulture));
            ScriptLog.Comment(string.Empty);
            ScriptLog.Comment(messageResult);
        }

        /// <summary>
        /// Returns false without any checks unless the database is Older or Current, so those
        /// states never request an early exit.
        /// </summary>
        private bool PreviewHandleVerifyStateForUpgrade()
        {
            if ((!DatabaseState.VersionOlder.Equals(DatabaseState)) && (!DatabaseState.VersionCurrent.Equals(DatabaseState)))
            {
                Logger.Debug("DatabaseManager.PreviewHandleVerifyStateForUpgrade(): Database is not in the \"Older\" or \"Current\" state, skipping.");
                return false;
            }

            bool exitAfterPreview = _databaseHandler.ValidateCurrentUser(_databaseConnection, CurrentVersion);

            IUpgradeEnvironment upgradeEnvironment = CreateUpgradeEnvironment();
            // Sends anything the processor writes during verification to the same script log as
            // the rest of the preview.
            upgradeEnvironment.DatabaseConnection.ScriptLog = ScriptLog.Log;

            // To Verify rights inside the upgrade processor.
            exitAfterPreview = exitAfterPreview | _upgradeProcessor.VerifyStateForUpgrade(upgradeEnvironment);

            return exitAfterPreview;
        }

        private void PreviewHandleUpgradeScript()
        {
            // Upgrade SQL is generated only when the database is Older, which is the only state
            // where an upgrade would have work to do.
            if (!DatabaseState.VersionOlder.Equals(DatabaseState))
            {
                Logger.Debug("DatabaseManager.PreviewHandleUpgradeScript(): Database is not in the \"Older\" state, skipping.");
                return;
            }

            ScriptLog.Comment(string.Empty);
            ScriptLog.Comment(DBUtilityStrings.UpgradePreview_SQLCommands);
            ScriptLog.Comment(string.Empty);
            GenerateUpgradeScript(ScriptLog.Log);
        }
        #endregion
    }
}
