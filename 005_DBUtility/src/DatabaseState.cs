namespace DBUtility
{
  /// <summary>
  /// Enumerates the possible states/conditions the database can be in.
  /// </summary>
  public enum DatabaseState
  {
    /// <summary>
    /// Error constant value to indicate unavailable information.
    /// </summary>
    Unknown,

    /// <summary>
    /// The database is in its initialized state; no schema or version present.
    /// </summary>
    Uninitialized,

    /// <summary>
    /// The database is in a defined state this app can work on, but it is older than the current version and needs upgrading.
    /// </summary>
    VersionOlder,

    /// <summary>
    /// The database is in a defined state and is of the current intended version.
    /// </summary>
    VersionCurrent,

    /// <summary>
    /// The database is in a defined state, but the database is of a later version than this utility can work with safely.
    /// </summary>
    /// <remarks>This is typically caused by 2 versions of this utility being used against the same database, or against a database that has compatibility with more than one utility.</remarks>
    VersionNewer,

    /// <summary>
    /// The database is in an error state, requiring intervention of an administrator before this app can continue.
    /// </summary>
    Error,
  }
}
