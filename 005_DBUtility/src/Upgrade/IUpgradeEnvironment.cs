using DBUtility.DatabaseHandler;

namespace DBUtility.Upgrade
{
  /// <summary>
  /// Reflects the required dependencies for a single database upgrade step.
  /// </summary>
  public interface IUpgradeEnvironment
  {
    /// <summary>
    /// The database connection (authenticated and open) that is used to interrogate and manipulate the database with.
    /// </summary>
    DatabaseConnection DatabaseConnection { get; }

    /// <summary>
    /// Reference to the database handler instance that provided the database connection, to be use whenever database specific information and/or actions are required.
    /// </summary>
    IDatabaseHandler DatabaseHandler { get; }

    /// <summary>
    /// The database version at the start time of this upgrade step.
    /// </summary>
    DatabaseVersion StartingVersion { get; }

    /// <summary>
    /// The database version at the end of of this upgrade step (intended version).
    /// </summary>
    DatabaseVersion EndingVersion { get; }
    
    /// <summary>
    /// The database version at the last successful upgrade step.
    /// </summary>
    DatabaseVersion IntermediateVersion { get; set; }

    /// <summary>
    /// This property returns the scripts directory, where it should be able to locate upgrade and script files for the current database.
    /// </summary>
    string ScriptsDirectory { get; }

    /// <summary>
    /// Directory where Installer has been run to install the ETL Agent.
    /// </summary>
    string InstallDirectory { get; }

    /// <summary>
    /// This is the canonical path to ApplicationData.
    /// </summary>
    string AppDataDirectory { get; }

    /// <summary>
    /// Temporary directory that this application can use for its scratch space, preferably a precondition of this application.
    /// </summary>
    string TempDirectory { get; }

    /// <summary>
    /// This is the backup directory where all db backups will be saved
    /// </summary>
    string BackupDirectory { get; }
  }
}
