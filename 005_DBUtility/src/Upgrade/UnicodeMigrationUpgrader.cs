using System;
using System.Collections.Generic;
using DBUtility.DatabaseHandler;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Handles the upgrade to the schema if the database supports Unicode.
    /// </summary>
    class UnicodeMigrationUpgrader : AbstractUpgrader
    {
        /// <summary>
        /// Construct
        /// </summary>
        public UnicodeMigrationUpgrader()
            : base("0.0.0.0", "1.0.0.0", DBUtilityStrings.UnicodeMigrationUpgraderDescription)
        { }

        /// <summary>
        /// Implements IUpgrader.Upgrade()
        /// </summary>
        /// <param name="pUpgradeEnvironment">The environment in which the upgrade operation will take place.</param>
        public override void Upgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            // Scripts run in array order, each resolved relative to ScriptsDirectory.
            foreach (string scriptName in SqlFiles)
            {
                string sqlUpgradeScript = System.IO.Path.Combine(pUpgradeEnvironment.ScriptsDirectory, scriptName);
                Logger.Info("Executing commands from " + sqlUpgradeScript + ".");
                // The reader is disposed after each script, even when a command throws.
                using (SQLCommandReader reader = new SQLCommandReader(sqlUpgradeScript, true))
                {
                    foreach (string commandText in reader)
                    {
                        // An exception from a command ends the whole upgrade; commands that
                        // already ran are not undone here.
                        pUpgradeEnvironment.DatabaseConnection.ExecuteNonQuery(commandText);
                    }
                }
            }
        }

        /// <summary>
        /// "Implements IUpgrader.VerifyStateForUpgrade()"
        /// </summary>
        /// <param name="pUpgradeEnvironment">The environment in which the upgrade operation will take place.</param>
        public override bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            // Only SQL Server takes this shortcut; every other database type, not only Oracle,
            // goes on to the Oracle privilege check.
            if (pUpgradeEnvironment.DatabaseConnection.DatabaseType.Equals(DatabaseType.SQLServer))
            {
                ScriptLog.Comment(DBUtilityStrings.UpgradePreview_PassNoChecksRequired);
                Logger.Debug("UnicodeMigrationUpgrader.VerifyStateForUpgrade(): Database type is SQL Server, no additional checks are required.");
                return false;
            }

            bool changesMade = false;

            // The privileges CREATE SESSION and CREATE VIEW are passed as two separate
            // single-entry lists.
            var requiredPrivileges = new List<List<string>> { new List<string> { "CREATE SESSION" }, new List<string> { "CREATE VIEW" } };
            // Because changesMade starts as false, the method returns true only when the handler
            // returns true.
            changesMade |= OracleDatabaseHandler.ValidateUserPrivileges(pUpgradeEnvironment.DatabaseConnection, requiredPrivileges);
            return changesMade;
        }
    

        private static readonly ILog Logger = LogManager.GetLogger(typeof(UnicodeMigrationUpgrader));

        private static readonly string[] SqlFiles =
        {
            "upgrade_0.0.0.0-1.0.0.0.sql"
        };
    }
}
