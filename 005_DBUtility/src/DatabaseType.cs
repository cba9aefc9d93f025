namespace DBUtility
{
  /// <summary>
  /// Enumerates the member to identify the type of database currently handled.
  /// </summary>
  public enum DatabaseType
  {
    /// <summary>
    /// Specifies an unavailable database in the system.
    /// </summary>
    None,

    /// <summary>
    /// Specifies a SQL Server database.
    /// </summary>
    SQLServer,
    /// <summary>
    /// Specifies an Oracle instance.
    /// </summary>
    Oracle,

    /// <summary>
    /// Specifies a database in SQLite.
    /// SQLite database, the single file for a database
    /// </summary>
    SQLite
  }
}
