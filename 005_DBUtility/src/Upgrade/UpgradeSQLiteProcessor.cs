namespace DBUtility.Upgrade
{
    /// <summary>
    /// Handles upgrades to a SQLite database.
    /// </summary>
    class UpgradeSQLiteProcessor : UpgradeProcessor
    {
        /// <summary>
        /// Registers all of the upgrader available for upgrading a SQLite database.
        /// </summary>
        protected override void InitializeUpgraders()
        {
            // First dataabse created for SQLite. No real upgrades required.
            AddUpgrader(new SimpleUpgrader("0.0.0.0", "1.0.0.0", "Upgrade from 0.0.0.0 to 1.0.0.0"));

        }

        /// <summary>
        /// Validates that a complete upgrade path exists from the required database version backwards to
        /// the initial database version.
        /// </summary>
        protected override void ValidateUpgradePaths()
        {
            ValidateUpgradePath(new DatabaseVersion("1.0.0.0"));
            // Every registered source version must also reach the required version, so a broken
            // chain fails at startup.
            foreach (DatabaseVersion databaseVersion in _upgraders.Keys)
            {
                ValidateUpgradePath(databaseVersion);
            }

            Logger.Debug("UpgradeSQLiteProcessor.ValidateUpgradePaths(): Validated all upgrade paths.");
        }
    }
}
