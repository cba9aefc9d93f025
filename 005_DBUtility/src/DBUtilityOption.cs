using System.Resources;
using log4net;

namespace DBUtility
{
    /// <summary>
    /// The DBUtilityOption enumeration, used to reference the command line options that are passed to this utility.
    /// </summary>
    public enum DBUtilityOption
    {
        /// <summary>
        /// Each name maps to a resource key "Option_" plus the name, so renaming a member changes
        /// which command-line text is looked up.
        /// </summary>
        Preview,
        PreviewWithExecution,
        Install,
        Upgrade,
        /// <summary>
        /// Specifies the base directory for the ETL installation.
        /// </summary>
        InstallerDir,
        /// <summary>
        /// Specifies the DBUtility installation directory for upgrade executions.
        /// </summary>
        InstallationDir,
        /// <summary>
        /// Specifies the Application Data directory for upgrade executions.
        /// </summary>
        AppDataDir,
        /// <summary>
        /// Specifies the database type to replicate from.
        /// </summary>
        DatabaseType,
        ScriptsDir,
        /// <summary>
        /// Specifies the directory where backups are saved.
        /// </summary>
        BackupDir,
        /// <summary>
        /// Specifies the connection string to use
        /// </summary>
        ConnectionString,
        PlugInsDir,
        LicenseCode,
        CreateU2K,
        Language,
        /// <summary>
        /// Show help.
        /// </summary>
        Help,
        /// <summary>
        /// Verbose logging.
        /// </summary>
        Verbose,
        /// <summary>
        /// Write log to file.
        /// </summary>
        LogFile,
        /// <summary>
        /// Run with the DBUtility UI.
        /// </summary>
        UI,
        /// <summary>
        /// The action to perform on the database.
        /// </summary>
        Action,
        /// <summary>
        /// Pause before returning.
        /// </summary>
        Pause,
        /// <summary>
        /// Sets the directory where database scripts are stored.
        /// </summary>
        ScriptDir,
        /// <summary>
        /// Name of the machine on the network that the database server is installed on.
        /// </summary>
        ServerName,
        /// <summary>
        /// Specifies the network port used to connect to the database server.
        /// </summary>
        Port,
        /// <summary>
        /// Name of the instance installed on the target database server. The instance is paired with the database type and the network port to identify the server and service the ETL Agent is going to connect to.
        /// </summary>
        InstanceName,
        /// <summary>
        /// Name of the database to open.
        /// </summary>
        DatabaseName,
        /// <summary>
        /// Name of the user account to use for authentication when connecting to the database.
        /// </summary>
        UserName,
        /// <summary>
        /// Specifies the password for the user account.
        /// </summary>
        Password,
        /// <summary>
        /// How to authenticate to the database server.
        /// </summary>
        AuthenticationType,
        /// <summary>
        /// Specify the application name used when connecting to the database.
        /// </summary>
        ApplicationName,
        /// <summary>
        /// Specifies the number of seconds to wait while creating a connection to the database.
        /// </summary>
        ConnectionTimeout,
        /// <summary>
        /// Specifies the file used to capture output from the executed statement.
        /// </summary>
        ScriptFile,
        /// <summary>
        /// Specifies the file used to capture recoverable errors reported from the database.
        /// </summary>
        ErrorFile,
        /// <summary>
        /// Specifies the DBUtility debug options file that can be used to bypass file selection.
        /// </summary>
        OptionsFile,
        /// <summary>
        /// Specifies the file used for DBUtility to save support debugging information.
        /// </summary>
        ResultFile,
        /// <summary>
        /// Specifies SQLite database file path.
        /// </summary>
        SQLiteFilePath,
        /// <summary>
        /// Sets the date/time portion of the EFT Replicate REG KEY
        /// </summary>
        /// <remarks>This valid is ignored by UpgradeDatabase</remarks>
        EFTTime
    }
}
