/*
 * Collects Oracle connection settings from parsed options and builds a connection string that
 * carries a full TCP descriptor inline. InitializeProperties runs the base initialization first
 * and, only when that leaves no connection string, length-checks the optional schema name, reads
 * the required instance, user and password, and builds the string from them.
 * ConstructConnectionString combines those values with the inherited ServerName and Port.
 */
using System;
using System.Globalization;
using DBUtility.DatabaseHandler;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;

namespace DBUtility.DatabaseProperties
{
    /// <summary>Holds data we need to connect to an Oracle database.</summary>
    internal class OracleDatabaseProperties : AbstractDatabaseProperties
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OracleDatabaseProperties));

        private const string OracleProviderName = "Oracle.DataAccess.Client";

        /// <summary>
        /// Used only when Port is null and ServerName has no colon.
        /// </summary>
        private const int DefaultPort = 1521;

        private string _schemaName;

        /// <summary>Constructor</summary>
        public OracleDatabaseProperties()
        {
            ProviderName = OracleProviderName;
        }

        /// <summary>
        /// Initializes all of the database properties for this particular database.
        /// </summary>
        public override void InitializeProperties(
            DBUtilityOptions pOptions,
            DatabaseType pDatabaseType)
        {
            Logger.Debug("OracleDatabaseProperties.InitializeProperties(): BEGIN.");

            if (pOptions == null)
            {
                throw new ArgumentNullException("pOptions");
            }

            base.InitializeProperties(pOptions, pDatabaseType);

            // If we already have a connection string, we can skip the rest of this.
            if (ConnectionString != null)
            {
                return;
            }

            ///////////////
            // Database Name (optional, sets schema)
            ///////////////
            _schemaName = pOptions.GetOption(DBUtilityOption.DatabaseName);
            // Null means the option was not given. The limit is
            // OracleDatabaseHandler.MaxObjectNameLength (30), so a 31-character name throws before
            // any required option is read.
            if (_schemaName != null && _schemaName.Length > OracleDatabaseHandler.MaxObjectNameLength)
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.SchemaNameTooLongErrorMessage,
                        DBUtilityOption.DatabaseName.GetCommandLineArgument(),
                        OracleDatabaseHandler.MaxObjectNameLength));
            }

            // These three are assigned before InitializeConnectionString, which is called last.
            // InstanceName ends up as the SERVICE_NAME in the descriptor.
            InstanceName = GetRequiredOption(pOptions, DBUtilityOption.InstanceName);
            UserName     = GetRequiredOption(pOptions, DBUtilityOption.UserName);
            Password     = GetRequiredOption(pOptions, DBUtilityOption.Password);

            InitializeConnectionString();
        }

        /// <summary>
        /// The connection string to this database.
        /// </summary>
        protected override string ConstructConnectionString()
        {
            Logger.Debug("OracleDatabaseProperties.ConstructConnectionString(): BEGIN");

            string serverName = ServerName;
            string port = DefaultPort.ToString(CultureInfo.InvariantCulture);
            // With no Port, ServerName is split at its first colon only, so "dbhost:1600" gives
            // host "dbhost" and port "1600", and "a:b:c" gives host "a" and port "b:c". A name
            // without a colon keeps the 1521 default.
            if (Port == null)
            {
                // Split given server name for a port number embedded in it.
                var splitString = ServerName.Split(new[] { ':' }, 2);
                if (splitString.Length == 2)
                {
                    serverName = splitString[0];
                    port = splitString[1];
                }
            }
            else
            {
                // An explicit Port takes precedence, and ServerName is then used unchanged even if
                // it contains a colon.
                port = Port.Value.ToString(CultureInfo.CurrentCulture);
            }

            // The result is a Data Source descriptor holding the host, port and service name,
            // followed by the User Id and Password keys separated by semicolons.
            var result = new System.Text.StringBuilder("Data Source=(DESCRIPTION=");
            result.AppendFormat("(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1})))", serverName, port);
            result.AppendFormat("(CONNECT_DATA=(SERVICE_NAME={0})));", InstanceName);
            result.AppendFormat("Persist Security Info=true;User Id={0};Password={1}", UserName, Password);
            return result.ToString();
        }
    }
}
