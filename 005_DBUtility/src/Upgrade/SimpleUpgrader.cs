using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Upgrader to do a simple database upgrade.
    /// </summary>
    class SimpleUpgrader : AbstractUpgrader
    {
        /// <summary>
        /// Construct with the supplied upgrade transition.
        /// </summary>
        /// <param name="pUpgradesFrom">The current version of the database.</param>
        /// <param name="pUpgradesTo">The version of the database to which the this handler is capable of upgrading.</param>
        /// <param name="pDescription">The description of the changes performed by this handler.</param>
        public SimpleUpgrader(string pUpgradesFrom, string pUpgradesTo, string pDescription)
            : base(pUpgradesFrom, pUpgradesTo, pDescription)
        { }

        /// <summary>
        /// Implements IUpgrader.Upgrade()
        /// </summary>
        /// <param name="pUpgradeEnvironment">The environment in which the upgrade operation will take place.</param>
        public override void Upgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            string sqlUpgradeScript = System.IO.Path.Combine(pUpgradeEnvironment.ScriptsDirectory, "upgrade_" + UpgradesFrom + "-" + UpgradesTo + ".sql");
            Logger.Info("Executing commands from " + sqlUpgradeScript + ".");
            // Statements run one by one in file order; if one fails, the ones before it stay
            // applied and the version row is not updated for this step.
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
            // A simple step needs no preconditions, so it logs a pass and reports no changes.
            ScriptLog.Comment(DBUtilityStrings.UpgradePreview_PassNoChecksRequired);
            return false;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SimpleUpgrader));
    }
}
