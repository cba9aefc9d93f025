using System;

namespace DBUtility.DatabaseProperties
{
  /// <summary>
  /// Connection settings for one database type. Its values are expected to be filled by
  /// InitializeProperties before use.
  /// </summary>
  public interface IDatabaseProperties
  {
    /// <summary>
    /// Name of the .net data provider to use for database connectivity.
    /// </summary>
    string ProviderName { get; }

    /// <summary>
    /// Database connectivity string.
    /// </summary>
    /// <returns>The connection string value.</returns>
    string ConnectionString { get; }

    /// <summary>
    /// Database connectivity string usable for logging purposes, without sensible data like credentials.
    /// </summary>
    /// <returns>The user displayable connection string value.</returns>
    string DisplayableConnectionString { get; }

    /// <summary>
    /// Database username used for SQL query execution authentication.
    /// </summary>
    string UserName { get; }

    /// <summary>
    /// Initialize the database properties
    /// </summary>
    /// <param name="pOptions">DBUtility options.</param>
    /// <param name="pDatabaseType">Type of the database that is running this utility.</param>
    void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType);  
  }
}
