using System;
using System.Xml.XPath;
using log4net.ObjectRenderer;

namespace DBUtility.Exception
{
  /// <summary>
  /// Result codes of a run. The order of the members also sets their numeric values, so reordering
  /// them changes the values any caller reads.
  /// </summary>
  public enum DBUtilityErrorType
  {
    /// <summary>
    /// Indicates all went well with the scenario.
    /// </summary>
    Success,

    /// <summary>
    /// Indicates the completion of the scenario was not succesful due to a non-specific error.
    /// If view reports status (which the installer UI does) it will prompt the user that the installation could not continue but not why. The user would then see a message indicating that the application is not installed.
    /// </summary>
    GeneralError,

    /// <summary>
    /// Indicates the database is in error state, which requires manual cleanup, before the scenario can be executed.
    /// </summary>
    DatabaseInErrorState,

    /// <summary>
    /// Error indicating that mandatory command-line arguments were not passed on the command line to the utility.
    /// </summary>
    InvalidCommandLineArguments,

    /// <summary>
    /// Error indicating that a connection with the database failed, causing the utility to abort.
    /// </summary>
    DatabaseConnectionFailed,

    /// <summary>
    /// Indicates the upgrade failed due to not having detected a critical precondition for the database that was required for upgrading.
    /// </summary>
    DatabaseUpgradeFailed
  }
}
