/*
 * Collects SQL Server connection settings from parsed options and turns them into a connection
 * string through SqlConnectionStringBuilder. InitializeProperties runs the base initialization and
 * returns early when that already produced a connection string. Otherwise it length-checks the
 * optional database and application names, parses the required authentication type, and requires a
 * user name for SQL Server authentication. Only then does it build the string.
 * ConstructConnectionString reads the fields set there, together with the inherited server,
 * instance, port and credential values.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using DBUtility.DatabaseHandler;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;

namespace DBUtility.DatabaseProperties
{
    /// <summary>Holds data we need to connect to a Microsoft SQL Server database.</summary>
    internal class SQLServerDatabaseProperties : AbstractDatabaseProperties
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SQLServerDatabaseProperties));

        private const string SQLServerProviderName = "System.Data.SqlClient";

        /// <summary>
        /// _databaseName and _applicationName stay null when their options are absent, and
        /// ConstructConnectionString then leaves those keys out.
        /// </summary>
        private string _databaseName;
        private string _applicationName;
        /// <summary>
        /// Set only on the path that builds a new connection string. It decides between integrated
        /// security and user-name security.
        /// </summary>
        private AuthenticationType _authenticationType;

        /// <summary>Constructor</summary>
        public SQLServerDatabaseProperties()
        {
            ProviderName = SQLServerProviderName;
        }

        /// <summary>
        /// Initializes all of the database properties for this particular database.
        /// </summary>
        public override void InitializeProperties(
            DBUtilityOptions pOptions,
            DatabaseType pDatabaseType)
        {
            Logger.Debug("SQLServerDatabaseProperties.InitializeProperties(): BEGIN.");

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
            // Database Name (optional, sets database)
            ///////////////
            _databaseName = pOptions.GetOption(DBUtilityOption.DatabaseName);
            // A name longer than SQLServerDatabaseHandler.MaxObjectNameLength is reported as an
            // invalid command-line argument.
            if (_databaseName != null && _databaseName.Length > SQLServerDatabaseHandler.MaxObjectNameLength)
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.DatabaseNameTooLongErrorMessage,
                        DBUtilityOption.DatabaseName.GetCommandLineArgument(),
                        SQLServerDatabaseHandler.MaxObjectNameLength));
            }

            ///////////////
            // Application Name (optional, overrides assembly name for connection string)
            ///////////////
            _applicationName = pOptions.GetOption(DBUtilityOption.ApplicationName);
            // The limit of 128 is fixed here: a 129-character application name throws, while 128
            // characters pass.
            if (_applicationName != null && _applicationName.Length > 128)
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.ApplicationNameTooLongErrorMessage,
                        DBUtilityOption.ApplicationName.GetCommandLineArgument(),
                        128));
            }

            ///////////////
            // Authentication Type (required)
            ///////////////
            string authenticationType = GetRequiredOption(pOptions, DBUtilityOption.AuthenticationType);
            try
            {
                // The parse ignores case, so "windows" and "Windows" both match. Enum.Parse also
                // accepts numeric text. Any parse failure is rethrown as DBUtilityException with
                // the original exception as its inner exception.
                _authenticationType = (AuthenticationType) Enum.Parse(typeof (AuthenticationType), authenticationType, true);
            }
            catch (System.Exception e)
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.InvalidAuthenticationTypeErrorMessage,
                        DBUtilityOption.AuthenticationType.GetCommandLineArgument(),
                        authenticationType),
                    e);
            }
            
            // If authentication type is set to "SQLServer", user and password are required
            if (AuthenticationType.SQLServer.Equals(_authenticationType) && this.UserName == null)
            {
                // UserName comes from the base initialization. Only SQL Server authentication
                // demands it, and Password may still be null.
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.MissingRequiredOptionErrorMessage, 
                        DBUtilityOption.UserName.GetCommandLineArgument()));
            }

            // Runs last, after every field that ConstructConnectionString reads has been set.
            InitializeConnectionString();
        }

        /// <summary>
        /// The connection string to this database.
        /// </summary>
        protected override string ConstructConnectionString()
        {
            Logger.Debug("SQLServerDatabaseProperties.ConstructConnectionString(): BEGIN");

            // The builder's indexer accepts keyword synonyms such as "server", "UID", "PWD" and
            // "Timeout" and maps them to canonical keys. Timeout is always set from
            // ConnectionTimeoutSeconds, and Application Name is set only when given.
            SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();

            // Assemble server string
            string server = ServerName;
            // The server value becomes host, host\instance, or host\instance,port. For example,
            // ServerName "db1", InstanceName "SQLEXPRESS" and Port 1433 give
            // "db1\SQLEXPRESS,1433".
            if (InstanceName != null)
                server += @"\" + InstanceName;
            if (Port != null)
                server += "," + Port.ToString();
            connectionString[@"server"] = server;

            // Database is optional
            if (_databaseName != null)
                connectionString[@"database"] = _databaseName;

            // Assemble security string
            if (AuthenticationType.Windows.Equals(_authenticationType))
            {
                // Windows authentication adds neither UID nor PWD.
                connectionString[@"Integrated Security"] = true;
            }
            else
            {
                // Every other authentication type sends the user name, and PWD is added only when
                // a password was supplied.
                connectionString[@"Integrated Security"] = false;
                connectionString[@"UID"] = UserName;
                if (Password != null)
                    connectionString[@"PWD"] = Password;
            }

            // Required timeout value 
            connectionString[@"Timeout"] = ConnectionTimeoutSeconds;

            // Application name is optional (overrides assembly name for connection string)
            if (_applicationName != null)
                connectionString[@"Application Name"] = _applicationName;


            // Finally, return connection string
            return connectionString.ConnectionString;
        }
    }
}
