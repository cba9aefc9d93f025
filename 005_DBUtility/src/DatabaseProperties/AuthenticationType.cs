using System;

namespace DBUtility.DatabaseProperties
{
  /// <summary>
  /// Type of authentication to use via the database.
  /// </summary>
  internal enum AuthenticationType
  {
    /// <summary>
    /// Undefined value, generally not to be used.
    /// </summary>
    None,
    /// <summary>
    /// Username and password authentication, also called Mixed Mode.
    /// </summary>
    SQLServer,
    /// <summary>
    /// Username authentication via a Domain account.
    /// </summary>
    Windows
  }
}
