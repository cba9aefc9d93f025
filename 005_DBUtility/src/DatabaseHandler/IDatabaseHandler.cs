using System;
using DBUtility.DatabaseProperties;
using DBUtility.Utilities;

namespace DBUtility.DatabaseHandler
{
  /// <summary>
  /// Database-specific operations used by the utility. Resolve methods report problems through the
  /// second tuple item rather than by throwing.
  /// </summary>
  public interface IDatabaseHandler
  {
    /// <summary>
    /// Database type information
    /// </summary>
    DatabaseType DatabaseType { get; }

    /// <summary>
    /// Database properties information
    /// </summary>
    IDatabaseProperties DatabaseProperties { get; }

    /// <summary>
    /// Subdirectory containing scripts of the database.
    /// </summary>
    string ScriptsSubdirectory { get; }

    /// <summary>
    /// This property stores the table name where the version of the database is kept.
    /// </summary>
    string VersionTableName { get; }

    /// <summary>
    /// This property stores the table name where the version of the database has been initialized.
    /// </summary>
    string InitializedTableName { get; }

    /// <summary>
    /// Initialize the database properties
    /// </summary>
    /// <param name="pOptions">DBUtility options.</param>
    /// <param name="pDatabaseType">Type of the database that is running this utility.</param>
    void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType);

    /// <summary>
    /// This method obtains the resource text for the given command.
    /// </summary>
    /// <param name="pCommand">Command identifier.</param>
    string GetTypedResource(SqlCommand pCommand);

    /// <summary>
    /// This method obtains the resource text for the given name.
    /// </summary>
    /// <param name="pId">Resource identifier.</param>
    string GetTypedResource(string pId);

    /// <summary>
    /// Format a database statement for database script execution.
    /// </summary>
    /// <param name="pStatement">Valid SQL statement including configuration values whether are required.</param>
    /// <returns>"null" whether statement cannot be resolved properly. Database statement otherwise.</returns>
    string FormatStatementForScript(string pStatement);

    /// <summary>
    /// Format a database statement for database execution.
    /// </summary>
    /// <param name="pStatement">Valid SQL statement including configuration values whether are required.</param>
    /// <returns>"null" whether statement cannot be resolved properly. Database statement otherwise.</returns>
    string FormatStatementForDatabase(string pStatement);

    /// <summary>
    /// Returns a database SIZE
    /// </summary>
    /// <param name="pDatabaseConnection"></param>
    /// <returns></returns>
    Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection);

    /// <summary>
    /// Resolve the datetime for oldest transaction.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <returns>If is not possible to resolve the datetime, the second tuple item stores the error string.</returns>
    Tuple<DateTime?, string> ResolveOldestTransaction(DatabaseConnection pDatabaseConnection);

    /// <summary>
    /// Validate database user's account with regard to the settings in the database.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <param name="pCurrentVersion">Current database version.</param>
    /// <returns>"true" whether possibly unexpected behavior is detected, "false" otherwise.</returns>
    bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion);

    /// <summary>
    /// Database specific schema cleaning.
    /// The main usage is to delete Temporary Data
    /// </summary>
    /// <param name="pDatabaseConnection"></param>
    void CleanSchema(DatabaseConnection pDatabaseConnection);

  }
}
