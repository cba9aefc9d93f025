using System;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Upgrades the database from version 1.0.0.0 to the DBO schema version.
    /// </summary>
    class DBOSchemaUpgrader : AbstractUpgrader
    {
        /// <summary>
        /// Construct
        /// </summary>
        public DBOSchemaUpgrader()
            : base("1.0.0.0", UpgradesToVersion.ToString(), DBUtilityStrings.UpgraderDescription_DBOSchema)
        { }

        /// <summary>
        /// Gets the database version that this upgrader migrates to.
        /// </summary>
        public static DatabaseVersion DBOUpgradesTo
        {
            // Exposes the same instance as UpgradesToVersion, so callers share one object and must
            // not change it.
            get { return DBOSchemaUpgrader.UpgradesToVersion; }
        }


        /// <summary>
        /// Implements IUpgrader.Upgrade()
        /// </summary>
        /// <param name="pUpgradeEnvironment">The environment in which the upgrade operation will take place.</param>
        public override void Upgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            string sqlUpgradeScript = System.IO.Path.Combine(pUpgradeEnvironment.ScriptsDirectory, "upgrade_1.0.0.0-2.0.0.0.sql");
            Logger.Info("Executing commands from " + sqlUpgradeScript + ".");
            // Each statement read from the script is run in file order; a failing statement throws
            // out of the loop, leaving earlier statements applied and the recorded version
            // unchanged.
            using (SQLCommandReader reader = new SQLCommandReader(sqlUpgradeScript, true))
            {
                foreach (string commandText in reader)
                {
                    pUpgradeEnvironment.DatabaseConnection.ExecuteNonQuery(commandText);
                }
            }
        }

        /// <summary>
        /// "Implements IUpgrader.VerifyStateForUpgrade()"
        /// </summary>
        /// <param name="pUpgradeEnvironment">The environment in which the upgrade operation will take place.</param>
        public override bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            // No checks are needed for this step, so it reports that it will make no changes.
            ScriptLog.Comment(DBUtilityStrings.UpgradePreview_PassNoChecksRequired);
            return false;
        }

        /// <summary>
        /// The static fields are declared after the constructor but are initialized before any
        /// instance is created, so UpgradesToVersion is set when the base constructor reads it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DBOSchemaUpgrader));

        /// <summary>
        /// Current Upgrade Version
        /// </summary>
        private static readonly DatabaseVersion UpgradesToVersion = new DatabaseVersion("2.0.0.0");
    }
}
