namespace DBUtility.Upgrade
{
  /// <summary>
  /// A specific database upgrade step designed to work with the "UpgradeDatabase"/"CreateScript" action 
  /// (which composes the upgrade from multiple database specific upgrade steps).
  /// </summary>
  /// <remarks>
  /// The method calls are arranged in the order specified by this interface.
  ///    1. VerifyStateForUpgrade()
  ///    2. Upgrade()
  /// </remarks>
  internal interface IUpgrader
  {
    /// <summary>
    /// Database version this upgrade depends on having been applied/present.
    /// </summary>
    DatabaseVersion UpgradesFrom { get; }

    /// <summary>
    /// Database version this upgrade will bring the database up to, provided it was successful.
    /// </summary>
    DatabaseVersion UpgradesTo { get; }

    /// <summary>
    /// Human-understandable description of the upgrade applied.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Method to verify this upgrade can/should work on the database.  Return false if the current state of the database is in conflict with the upgrade.
    /// </summary>
    /// <param name="pUpgradeEnvironment">Resources supplied to upgrade against.</param>
    /// <returns>Success if the database is in a state consistent with the database version this upgrade was compiled against and is about to upgrade from.</returns>
    bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment);

    /// <summary>
    /// Method to apply this upgrade to the database.
    /// </summary>
    /// <param name="pUpgradeEnvironment">Resources supplied to upgrade against.</param>
    void Upgrade(IUpgradeEnvironment pUpgradeEnvironment);
  }
}
