using System;
using Chillitom;
using DBUtility.DatabaseHandler;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Holds everything an upgrader needs for one run. Every value except IntermediateVersion is
    /// fixed at construction.
    /// </summary>
    class DefaultUpgradeEnvironment : IUpgradeEnvironment
    {
        public DefaultUpgradeEnvironment(DatabaseConnection pDatabaseConnection, IDatabaseHandler pDatabaseHandler, DatabaseVersion pStartingVersion, DatabaseVersion pEndingVersion,
            string pScriptsDirectory, string pInstallDirectory, string pAppDataDirectory, string pTempDirectory, string pBackupDirectory)
        {
            DatabaseConnection = pDatabaseConnection;
            DatabaseHandler = pDatabaseHandler;
            StartingVersion = pStartingVersion;
            EndingVersion = pEndingVersion;
            ScriptsDirectory = pScriptsDirectory;
            InstallDirectory = pInstallDirectory;
            AppDataDirectory = pAppDataDirectory;
            TempDirectory = pTempDirectory;
            BackupDirectory = pBackupDirectory;

            // A copy of the starting version, so moving the intermediate version through the steps
            // never changes StartingVersion itself.
            IntermediateVersion = new DatabaseVersion(pStartingVersion);
        }

        /// <summary>
        /// The connection to the database that will be upgraded.
        /// </summary>
        public DatabaseConnection DatabaseConnection { get; private set; }

        /// <summary>
        /// Database handler for the database.
        /// </summary>
        public IDatabaseHandler DatabaseHandler { get; private set; }

        /// <summary>
        /// The version of the database that is currently installed.
        /// </summary>
        public DatabaseVersion StartingVersion { get; private set; }

        /// <summary>
        /// The version of the database to which the database is being upgraded.
        /// </summary>
        public DatabaseVersion EndingVersion { get; private set; }

        /// <summary>
        /// Provides the UpgradeHandler with an honest appraisal of where it is in the upgrade process.
        /// This value should be set before the handler's pre and post routines are called, after which
        /// this value must be updated as the upgrade proceeds through each step.
        /// </summary>
        public DatabaseVersion IntermediateVersion { get; set; }

        /// <summary>
        /// Constains the directory where the SQL scripts for the application being installed.
        /// </summary>
        public string ScriptsDirectory { get; private set; }

        /// <summary>
        /// Constains the directory where the application is installed.
        /// </summary>
        public string InstallDirectory { get; private set; }

        /// <summary>
        /// Gets the directory for any locally stored files for the application.
        /// </summary>
        public string AppDataDirectory { get; private set; }

        /// <summary>
        /// Gets the directory to use a backup diles our data directory.
        /// </summary>
        public string BackupDirectory { get; private set; }

        /// <summary>
        /// Constains the directory where temporary files whose access is not restricted should be stored.
        /// </summary>
        public string TempDirectory { get; private set; }

        /// <summary>
        /// Override from Object to provide debugging details.
        /// </summary>
        /// <returns>A string representation of this object with debugging details.</returns>
        public override string ToString()
        {
            // Lists every property on its own line for debug logs. A property added to this class
            // must also be added here to appear in the output.
            return new ToStringBuilder<DefaultUpgradeEnvironment>()
                .Include(e => e.DatabaseConnection).Include(e => e.DatabaseHandler).Include(e => e.StartingVersion).Include(e => e.EndingVersion).Include(e => e.IntermediateVersion)
                .Include(e => e.ScriptsDirectory).Include(e => e.InstallDirectory).Include(e => e.AppDataDirectory).Include(e => e.TempDirectory).Include(e => e.BackupDirectory)
                .MultiLine(true)
                .Compile()
                .Stringify(this);
        }
    }
}
