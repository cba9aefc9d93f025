using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using DBUtility.Exception;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;


namespace DBUtility.DatabaseHandler
{
    /// <summary>Handler for Oracle Database Management System.</summary>
    internal class OracleDatabaseHandler : AbstractDatabaseHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OracleDatabaseHandler));

        public const int MaxObjectNameLength = 30;

        private const string ScriptsDirectory = "Oracle";

        private const string StatementDelimiter = "/";

        private const string _versionTableName   = "TBL_SCHEMA_VERSION";

        private const string _initializedTableName = "TBL_ACTIONS";

        /// <summary>
        /// Constructor
        /// </summary>
        public OracleDatabaseHandler()
            : base(
                DatabaseType.Oracle,
                new global::DBUtility.DatabaseProperties.OracleDatabaseProperties(),
                ScriptsDirectory)
        {
        }

        /// <summary>
        /// The name of the table in this database that contains the
        /// schema version information.
        /// </summary>
        public override String VersionTableName
        {
            get { return _versionTableName; }
        }

        /// <summary>
        /// The name of the table in this database that will be in an
        /// initialized database.  All uninitialized databases *must* be
        /// missing this table, and all initialized databases *must* have
        /// this table.
        /// </summary>
        public override String InitializedTableName
        {
            get { return _initializedTableName; }
        }

        /// <summary>
        /// Determines whether the user currently connected has all of the privileges that we know he'll need to run
        /// a database update. This is an extremely useful feature for DBAs who don't run a database update as SYS 
        /// (or some other all-powerful user) because it gives them significantly better guidance for behind-the-scenes 
        /// database preparations.
        /// </summary>
        /// <param name="pDatabaseConnection"></param>
        /// <param name="pRequiredPrivileges">
        /// A list of required privileges, which itself is a list of strings to match against.
        /// For example, to require either of the privileges 'DBA' or 'MODIFY', call
        /// ValidateUserPrivileges(conn, [['DBA', 'MODIFY']]. To require either 'DBA' or 'MODIFY' AND 'SOMETHING_ELSE',
        /// call ValidateUserPrivileges(conn, [['DBA', 'MODIFY'], ['SOMETHING_ELSE']].
        /// This method takes care of details like matching case.
        /// </param>
        /// <returns>Returns true if a required privilege is missing or the privileges could not be checked, false if not.</returns>
        public static bool ValidateUserPrivileges(DatabaseConnection pDatabaseConnection, List<List<String>> pRequiredPrivileges)
        {
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            // A null list is treated as "nothing required" and reports success; an empty list
            // reaches the loop and also reports valid.
            if (pRequiredPrivileges == null)
            {
                Logger.Debug("OracleDatabaseHandler.ValidateUserPrivileges(): pRequiredPrivileges is empty, returning.");
                ScriptLog.Comment(DBUtilityStrings.UpgradePreview_NoPrivilegesRequired);
                return false;
            }

            // Get the user privileges
            List<String> currentUserPrivileges = GetUserPrivileges(pDatabaseConnection);

            // Make sure we got some privileges. If none then we shouldn't emit warnings, since the
            // real cause of this problem is probably lower privileges in the actual database upgrade.
            if (currentUserPrivileges == null)
            {
                Logger.Error("OracleDatabaseHandler.ValidateUserPrivileges(): Failed to obtain any current privileges, unable to verify required privileges.");
                ScriptLog.Comment(DBUtilityStrings.UpgradePreview_FailedToObtainCurrentPrivileges);
                return true;
            }

            bool noPrivilegesDetected = false;

            // Check to see if our user has the required privileges
            foreach (List<String> privilegeMatchList in pRequiredPrivileges)
            {
                // Each member under this level is a list we need to match on
                if (privilegeMatchList == null || privilegeMatchList.Count == 0)
                {
                    Logger.Error("OracleDatabaseHandler.ValidateUserPrivileges(): Encountered a null or empty List in the pRequiredPrivileges list.");
                    continue; // skip this list, try the next
                }

                bool listHasMatch = false;
                String requiredPrivileges = String.Empty;
                foreach (String requiredPrivilege in privilegeMatchList)
                {
                    if (requiredPrivileges.Length > 0)
                    {
                        requiredPrivileges += DBUtilityStrings.UpgradePreview_PrivilegeMatchListSeparator;
                    }
                    requiredPrivileges += requiredPrivilege.ToUpperInvariant();

                    // Current privileges are uppercase, ensure we uppercase this privilege
                    if (currentUserPrivileges.Contains(requiredPrivilege.ToUpperInvariant()))
                    {
                        // We match the required privilege!
                        listHasMatch = true;
                        break;
                    }
                }

                if (!listHasMatch)
                {
                    noPrivilegesDetected = true;
                    String errorMessage = DBUtilityStrings.UpgradePreview_PrivilegeMatchFailedSingular;
                    if (privilegeMatchList.Count > 1)
                    {
                        errorMessage = DBUtilityStrings.UpgradePreview_PrivilegeMatchFailedPlural;
                    }

                    ScriptLog.Comment(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            errorMessage,
                            requiredPrivileges));
                }
            }

            if (noPrivilegesDetected)
            {
                String finalErrorMessage =
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.UpgradePreview_PrivilegesInvalid,
                        pDatabaseConnection.Handler.DatabaseProperties.UserName);

                ScriptLog.Comment(String.Empty);
                ScriptLog.Comment(finalErrorMessage);
                ScriptLog.Comment(String.Empty);
            }
            else
            {
                ScriptLog.Comment(DBUtilityStrings.UpgradePreview_PrivilegesValid);
            }

            // True means at least one group had no match, matching the return description above
            // rather than the method name.
            return noPrivilegesDetected;
        }

        /// <summary>
        /// Prepares a statement string so that it's ready to be written into
        /// a file as a part of a query sequence.
        /// </summary>
        public override String FormatStatementForScript(String pStatement)
        {
            if (String.IsNullOrEmpty(pStatement))
            {
                return pStatement;
            }

            pStatement = ResolveStatementVariables(pStatement);

            StringBuilder formattedStatement = new StringBuilder();
            formattedStatement.Append(pStatement);
            formattedStatement.Append(Environment.NewLine);
            formattedStatement.Append(StatementDelimiter);
            formattedStatement.Append(Environment.NewLine);

            return formattedStatement.ToString();
        }

        /// <summary>
        /// Gets the size of the database, in bytes.
        /// </summary>
        public override Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection)
        {
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            try
            {
                using (DbCommand command = pDatabaseConnection.CreateCommand())
                {
                    command.Connection = pDatabaseConnection.Connection;
                    command.CommandText = @"select sum(bytes) from user_segments";

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                return new Tuple<DatabaseSize, String>(null, DBUtilityStrings.DatabaseSizeNoDataOracle);
                            }
                            // Oracle returns the size as a NUMBER, read here as a decimal; a
                            // schema with no segments gives NULL and the no-data message.
                            return new Tuple<DatabaseSize, String>(
                                new DatabaseSize(reader.GetDecimal(0)), null);
                        }
                        else
                        {
                            return new Tuple<DatabaseSize, String>(null, DBUtilityStrings.DatabaseSizeNoDataOracle);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                String errorMessage = DBUtilityStrings.DatabaseSizeUnexpectedError;
                Logger.Error(errorMessage, e);
                return new Tuple<DatabaseSize, String>(null, errorMessage);
            }
        }

        /// <summary>
        /// Derived class overrides
        /// </summary>
        public override bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
        {
            return false;
        }

        /// <summary>
        /// Handles cleaning the tables in the destination database
        /// </summary>
        /// <param name="pDatabaseConnection"></param>
        public override void CleanSchema(DatabaseConnection pDatabaseConnection)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Normally, this might seem like a DML (data manipulation language) function, since we query 
        /// the database for current user privileges, but it primarily operates on the actual user's 
        /// database setup and identity, so it's treated like a DDL (data definition language) operation.
        /// </summary>
        private static List<String> GetUserPrivileges(DatabaseConnection pDatabaseConnection)
        {
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            List<String> userPrivileges = new List<String>();

            try
            {
                using (DbCommand command = pDatabaseConnection.CreateCommand())
                {
                    command.Connection = pDatabaseConnection.Connection;
                    // Only the first column of each row is read; SESSION_PRIVS exposes the
                    // privilege name there.
                    command.CommandText = @"SELECT * FROM SESSION_PRIVS";

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                Logger.Debug(
                                    "OracleDatabaseHandler.GetUserPrivileges(): Encountered a NULL result for user privilege query. Skipping...");
                                continue;
                            }
                            String privilege = (String) reader[0];
                            Logger.DebugFormat(
                                "OracleDatabaseHandler.GetUserPrivileges(): Resolved user privilege: {0}", privilege);
                            userPrivileges.Add(privilege);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("OracleDatabaseHandler.GetUserPrivileges(): Experienced exception while executing query.", e);
            }

            return userPrivileges;
        }
    }
}
