using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Central processor class for performing upgrades and installs.  Based on the scenario specified
    /// the UpgradeProcessor will determine the steps required to install or upgrade propretary contents
    /// on a preexisting database.
    /// </summary>
    class UpgradeProcessor
    {
        /// <summary>
        /// Initialize.  Registers all upgrade handlers, calculates the version required for a complete
        /// install, and validates that an upgrade path exists for all possible upgradeable versions.
        /// </summary>
        public UpgradeProcessor()
        {
            // Order matters: RequiredVersion needs the registered upgraders, and path validation
            // needs RequiredVersion.
            InitializeUpgraders();
            CalculateRequiredVersion();
            ValidateUpgradePaths();
        }

        /// <summary>
        /// The version required for a complete install.
        /// </summary>
        public DatabaseVersion RequiredVersion { get; private set; }

        /// <summary>
        /// Upgrade the environment.
        /// </summary>
        /// <param name="pUpgradeEnvironment">The environment in which the upgrade operation will take place.</param>
        public void Upgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            Logger.Debug("UpgradeProcessor.Upgrade(): Upgrading from version: " + pUpgradeEnvironment.StartingVersion + " to version: " + pUpgradeEnvironment.EndingVersion);

            // The check fails early, before any table is created, when the starting version cannot
            // reach the required version.
            if (!HasUpgradePath(pUpgradeEnvironment.StartingVersion))
            {
                throw new DBUtilityException(DBUtilityErrorType.DatabaseUpgradeFailed,
                    string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.NoUpgradePathErrorMessage, pUpgradeEnvironment.StartingVersion, RequiredVersion));
            }

            //
            // initialize the version table if it does not yet exit
            //
            try
            {
                // The version table is created holding the starting version, so a failure in any
                // later step still leaves a correct record of the version reached.
                if (!DatabaseVersion.VersionTableExists(pUpgradeEnvironment.DatabaseConnection))
                {
                    DatabaseVersion.CreateVersionTable(pUpgradeEnvironment.DatabaseConnection, pUpgradeEnvironment.StartingVersion);
                }
            }
            catch (System.Exception e)
            {
                throw new DBUtilityException(DBUtilityErrorType.DatabaseUpgradeFailed, string.Format(CultureInfo.CurrentCulture, 
                	DBUtilityStrings.FailedToUpdateVersionErrorMessage, pUpgradeEnvironment.StartingVersion), e);
            }

            //
            // Process all neccessary upgraders for the database
            //
            pUpgradeEnvironment.IntermediateVersion = pUpgradeEnvironment.StartingVersion;
            while (pUpgradeEnvironment.IntermediateVersion.CompareTo(pUpgradeEnvironment.EndingVersion) < 0)
            {
                DatabaseVersion currentDatabaseVersion = pUpgradeEnvironment.IntermediateVersion;

                IUpgrader upgrader = GetUpgrader(currentDatabaseVersion);
                if (upgrader == null)
                {
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseUpgradeFailed, 
                        string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.MissingUpgraderErrorMessage, currentDatabaseVersion));
                }

                DatabaseVersion upgradesTo = upgrader.UpgradesTo;

                string logMessage = string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.ExecutingUpgraderMessage, currentDatabaseVersion, upgradesTo, upgrader.Description);
                Logger.Info(logMessage);

                // If this step throws, the loop stops and the stored version stays at the last
                // step that completed.
                upgrader.Upgrade(pUpgradeEnvironment);

                // The version in memory is advanced before the database row, so if the update
                // fails the environment is one step ahead of the table.
                pUpgradeEnvironment.IntermediateVersion = upgradesTo;

                try
                {
                    // The version is recorded after every step, not once at the end, so a rerun
                    // starts from the last step that completed.
                    DatabaseVersion.UpdateDatabaseVersion(pUpgradeEnvironment.DatabaseConnection, upgradesTo);
                }
                catch (System.Exception e)
                {
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseUpgradeFailed, string.Format(CultureInfo.CurrentCulture, 
                    	DBUtilityStrings.FailedToUpdateVersionErrorMessage, upgradesTo), e);
                }
            }
        }

        /// <summary>
        /// Calls the Pre() methods of an upgrader within the current upgrade environment.  The method will
        /// verify that all of the schemas provided for the connection provided are present, that the owner
        /// at the database connection provided has permission to access and modify the database and that
        /// logins used in the connection strings provided exist.
        /// </summary>
        /// <param name="pUpgradeEnvironment">The environment in which the install operation will take place.</param>
        /// <returns>True, if modifications will be performed as part of install.</returns>
        public bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            Logger.Debug("UpgradeProcessor.VerifyStateForUpgrade(): Verifying state for upgrade from version: " + pUpgradeEnvironment.StartingVersion + " to version: " + pUpgradeEnvironment.EndingVersion);

            // This walks the same chain as Upgrade but only runs the checks. IntermediateVersion
            // is left at the ending version afterwards.
            pUpgradeEnvironment.IntermediateVersion = pUpgradeEnvironment.StartingVersion;

            bool changesMade = false;

            while (pUpgradeEnvironment.IntermediateVersion.CompareTo(pUpgradeEnvironment.EndingVersion) < 0)
            {
                DatabaseVersion currentDatabaseVersion = pUpgradeEnvironment.IntermediateVersion;

                IUpgrader upgrader = GetUpgrader(currentDatabaseVersion);
                if (upgrader == null)
                {
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseUpgradeFailed, 
                        string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.MissingUpgraderErrorMessage, currentDatabaseVersion));
                }

                DatabaseVersion upgradesTo = upgrader.UpgradesTo;

                string logMessage = string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.VerifyingStateUpgraderMessage, currentDatabaseVersion, upgradesTo, upgrader.Description);
                // A blank comment line separates the output for each step in the script log.
                ScriptLog.Comment(string.Empty);
                ScriptLog.Comment(logMessage);
                // The result uses |= so that any single step reporting changes makes the whole run
                // return true.
                changesMade |= upgrader.VerifyStateForUpgrade(pUpgradeEnvironment);

                pUpgradeEnvironment.IntermediateVersion = upgradesTo;
            }

            return changesMade;
        }

        /// <summary>
        /// Registers all of the upgrader available for upgrading a MSSQLServer database.
        /// </summary>
        protected virtual void InitializeUpgraders()
        {
            // Each source version may be registered only once. The highest target version becomes
            // RequiredVersion, so a new step goes at the end of the chain.
            AddUpgrader(new UnicodeMigrationUpgrader());
            AddUpgrader(new DBOSchemaUpgrader());
            AddUpgrader(new SimpleUpgrader("2.0.0.0", "3.0.0.0", DBUtilityStrings.UpgraderDescription_InsertTblGroupsSP));
            AddUpgrader(new SimpleUpgrader("3.0.0.0", "4.0.0.0", DBUtilityStrings.UpgraderDescription_DropResultCodes));
            AddUpgrader(new SimpleUpgrader("4.0.0.0", "5.0.0.0", DBUtilityStrings.UpgraderDescription_FixAbortedTransfers));
            AddUpgrader(new SimpleUpgrader("5.0.0.0", "6.0.0.0", DBUtilityStrings.UpgraderDescription_FixFinishedTransfers));
            AddUpgrader(new SimpleUpgrader("6.0.0.0", "7.0.0.0", DBUtilityStrings.UpgraderDescription_ReFixFinishedTransfers));
            AddUpgrader(new SimpleUpgrader("7.0.0.0", "7.1.0.0", DBUtilityStrings.UpgraderDescription_FixMDNOnOracle));
            AddUpgrader(new SimpleUpgrader("7.1.0.0", "8.0.0.0", DBUtilityStrings.UpgraderDescription_AddMissingOracleIndexes));
            AddUpgrader(new SimpleUpgrader("8.0.0.0", "9.0.0.0", DBUtilityStrings.UpgraderDescription_AddNodeName));
            AddUpgrader(new SimpleUpgrader("9.0.0.0",  "9.1.0.0",  DBUtilityStrings.UpgraderDescription_FixUpgradeEventAction));
            AddUpgrader(new SimpleUpgrader("9.1.0.0",  "9.2.0.0",  DBUtilityStrings.UpgraderDescription_UpdateEventActionDescr));
            AddUpgrader(new SimpleUpgrader("9.2.0.0",  "10.0.0.0", DBUtilityStrings.UpgraderDescription_WorkspacesAuditing));
            AddUpgrader(new SimpleUpgrader("10.0.0.0", "11.0.0.0", DBUtilityStrings.UpgraderDescription_OutlookAddInAuditing));
            AddUpgrader(new SimpleUpgrader("11.0.0.0", "11.1.0.0", DBUtilityStrings.UpgraderDescription_ExpandEventNameColumn));
            AddUpgrader(new SimpleUpgrader("11.1.0.0", "12.0.0.0", DBUtilityStrings.UpgraderDescription_InsertTblEventRuleTransfers));
            AddUpgrader(new SimpleUpgrader("12.0.0.0", "12.1.0.0", DBUtilityStrings.UpgraderDescription_FixOutlookProcedureForOracle));
            AddUpgrader(new SimpleUpgrader("12.1.0.0", "13.0.0.0", DBUtilityStrings.UpgraderDescription_AllowWorkspacePathBeNull));
            AddUpgrader(new SimpleUpgrader("13.0.0.0", "14.0.0.0", DBUtilityStrings.UpgraderDescription_FixPurgeScript));
            AddUpgrader(new SimpleUpgrader("14.0.0.0", "15.0.0.0", DBUtilityStrings.UpgraderDescription_AddActionGUID));
            AddUpgrader(new SimpleUpgrader("15.0.0.0", "16.0.0.0", DBUtilityStrings.UpgraderDescription_OptimizeAS2MessageSearch));
            AddUpgrader(new SimpleUpgrader("16.0.0.0", "17.0.0.0", DBUtilityStrings.UpgraderDescription_AddSPForAS2));
            AddUpgrader(new SimpleUpgrader("17.0.0.0", "18.0.0.0", DBUtilityStrings.UpgraderDescription_AddGDPRAudit));
            AddUpgrader(new SimpleUpgrader("18.0.0.0", "19.0.0.0", DBUtilityStrings.UpgraderDescription_AddSyncToExecuteBatchSP));
            AddUpgrader(new SimpleUpgrader("19.0.0.0", "20.0.0.0", DBUtilityStrings.UpgraderDescription_UpdateTraffic1SP));
            AddUpgrader(new SimpleUpgrader("20.0.0.0", "21.0.0.0", DBUtilityStrings.UpgraderDescription_UpdateFactTableRefresh));
            AddUpgrader(new SimpleUpgrader("21.0.0.0", "22.0.0.0", DBUtilityStrings.UpgraderDescription_AddWorkspaceActionIndex));
        }

        /// <summary>
        /// Registers the upgrader in upgraders collection.
        /// </summary>
        protected void AddUpgrader(IUpgrader pUpgrader)
        {
            // Two steps from the same version would make the chain ambiguous, so a duplicate stops
            // construction.
            if (_upgraders.ContainsKey(pUpgrader.UpgradesFrom))
            {
                throw new System.InvalidOperationException("Encountered upgrade handler with duplicate From value: " + pUpgrader);
            }

            Logger.Debug("UpgradeProcessor.AddUpgrader(): Adding upgrade handler: " + pUpgrader);
            _upgraders.Add(pUpgrader.UpgradesFrom, pUpgrader);
        }

        /// <summary>
        /// Validates that a complete upgrade path exists from the required database version backwards to
        /// the initial database version.
        /// </summary>
        protected virtual void ValidateUpgradePaths()
        {
            // The chain from the initial version and the chain from every registered source
            // version must all reach RequiredVersion.
            ValidateUpgradePath(DatabaseVersion.InitialVersion);
            foreach (DatabaseVersion databaseVersion in _upgraders.Keys)
            {
                ValidateUpgradePath(databaseVersion);
            }

            Logger.Debug("UpgradeProcessor.ValidateUpgradePaths(): Validated all upgrade paths.");
        }

        /// <summary>
        /// Validases that the upgrade path from the specified database either ends at the required version
        /// or reaches a version for which no handler is registered.
        /// </summary>
        /// <param name="pDatabaseVersion">The version from which to start validating the upgrade path.</param>
        protected void ValidateUpgradePath(DatabaseVersion pDatabaseVersion)
        {
            DatabaseVersion databaseVersion = new DatabaseVersion(pDatabaseVersion);

            // Following the steps until RequiredVersion is reached. A gap in the chain throws
            // here; a cycle that never reaches RequiredVersion would loop forever.
            while (!databaseVersion.Equals(RequiredVersion))
            {
                IUpgrader upgrader = GetUpgrader(databaseVersion);
                if (upgrader == null)
                {
                    throw new System.InvalidOperationException(
                        "Detected an invalid upgrade path. Failed to locate an upgrade handler capable of upgrading from version: " + databaseVersion);
                }
                databaseVersion = upgrader.UpgradesTo;
            }
        }

        /// <summary>
        /// Determines if a there is a registered upgrader that will upgrade the database from its current
        /// version to the required version.
        /// </summary>
        /// <param name="pStartingVersion">The current version of the database.</param>
        /// <returns>True, if a complete upgrade path exists from currentVersion to the required version.</returns>
        private bool HasUpgradePath(DatabaseVersion pStartingVersion)
        {
            DatabaseVersion tempDatabaseVersion = pStartingVersion;

            // Steps are followed while an upgrader exists; the path is complete only if the chain
            // ends exactly at RequiredVersion.
            while (_upgraders.ContainsKey(tempDatabaseVersion))
            {
                tempDatabaseVersion = _upgraders[tempDatabaseVersion].UpgradesTo;
            }

            return tempDatabaseVersion.CompareTo(RequiredVersion) == 0;
        }

        /// <summary>
        /// Retreives the registered upgrader from the supplied database version.
        /// </summary>
        /// <param name="pDatabaseVersion">The version from which to find a registered upgrader.</param>
        /// <returns>The registered upgrade from the supplied version, or NULL if no upgrader is registered for the version.</returns>
        private IUpgrader GetUpgrader(DatabaseVersion pDatabaseVersion)
        {
            Logger.Debug("UpgradeProcessor.GetUpgrader(): Retrieving upgrade handler for version: " + pDatabaseVersion);

            IUpgrader returnValue = null;
            if (_upgraders.ContainsKey(pDatabaseVersion))
            {
                returnValue = _upgraders[pDatabaseVersion];
            }

            Logger.Debug("UpgradeProcessor.GetUpgrader(): Retrieved upgrader: " + returnValue);

            return returnValue;
        }

        /// <summary>
        /// Determines the minimum version required for a complete install based on the upgraders currently
        /// registered.
        /// </summary>
        private void CalculateRequiredVersion()
        {
            // Picks the largest target version. Aggregate with no seed throws on an empty
            // registry, so at least one upgrader must be registered.
            RequiredVersion = _upgraders.Aggregate((l, r) => l.Value.UpgradesTo > r.Value.UpgradesTo ? l : r).Value.UpgradesTo;
            Logger.Debug("UpgradeProcessor.CalculateRequiredVersion(): Required database version: " + RequiredVersion);
        }

        protected static readonly ILog Logger = LogManager.GetLogger(typeof(UpgradeProcessor));
        protected readonly Dictionary<DatabaseVersion, IUpgrader> _upgraders = new Dictionary<DatabaseVersion, IUpgrader>();
    }
}
