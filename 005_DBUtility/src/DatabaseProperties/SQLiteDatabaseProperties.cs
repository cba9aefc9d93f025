using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using log4net;

namespace DBUtility.DatabaseProperties
{
    /// <summary>Holds data we need to know to connect to a SQLite database.</summary>
    internal class SQLiteDatabaseProperties : AbstractDatabaseProperties
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SQLiteDatabaseProperties));

        private const string SQLiteProviderName = "System.Data.SQLite";

        /// <summary>Constructor</summary>
        public SQLiteDatabaseProperties()
        {
            ProviderName = SQLiteProviderName;
        }

        public string SQLiteFilePath { get; private set; }

        /// <summary>
        /// Initializes all of the database properties for this particular database.
        /// </summary>
        public override void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType)
        {
            Logger.Debug("SQLiteDatabaseProperties.InitializeProperties(): BEGIN.");

            if (pOptions == null)
            {
                throw new ArgumentNullException("pOptions");
            }

            base.InitializeProperties(pOptions, pDatabaseType);

            // If we already have a connection string, we can skip the rest of this.
            if (ConnectionString == null)
            {
                // A file path is only required when no ready-made connection string was supplied.
                SQLiteFilePath = GetRequiredOption(pOptions, DBUtilityOption.SQLiteFilePath);
                InitializeConnectionString();
            }
            else
            {
                // With a supplied connection string the path is recovered from its Data Source so
                // the backup and file check still know which file to use.
                SQLiteFilePath = GetSQLiteFilePathFromConnectionString(ConnectionString);
            }

            // Runs on both branches, so a missing file fails here rather than at the first query.
            VerifyDatabaseFileExists();
        }

        /// <summary>
        /// The connection string to this database.
        /// </summary>
        protected override string ConstructConnectionString()
        {
            Logger.Debug("SQLiteDatabaseProperties.ConstructConnectionString(): BEGIN");

            int DefaultSQLiteVersion = 3;

            // Construct new string from components
            var connectionStringPieces = new List<String>();
            // The path is quoted so paths containing spaces or semicolons stay one value.
            connectionStringPieces.Add(String.Format("Data Source=\"{0}\"", SQLiteFilePath));
            connectionStringPieces.Add(String.Format("Version={0}", DefaultSQLiteVersion));

            return String.Join(";", connectionStringPieces);

        }

        /// <summary>
        /// Given a connection string, find the path to the associated SQLite database.
        /// </summary>
        /// <param name="pConnectionString">
        /// A valid connection string.  Must contain a "Data Source" value to parse correctly.
        /// </param>
        /// <returns>
        /// Path to the SQLite database file that is the source of the connection string/
        /// </returns>
        private static String GetSQLiteFilePathFromConnectionString(String pConnectionString)
        {
            DbConnectionStringBuilder connectionString = new DbConnectionStringBuilder();
            connectionString.ConnectionString = pConnectionString;

            // The key lookup is not case sensitive in DbConnectionStringBuilder, so "data source"
            // also matches.
            if (connectionString.ContainsKey("Data Source"))
            {
                // Whitespace is trimmed so a value of only spaces counts as empty and is rejected.
                String dataSource = ((String) connectionString["Data Source"]).Trim();
                if (String.IsNullOrEmpty(dataSource))
                {
                    throw new Exception.DBUtilityException("Invalid \"Data Source\" value in SQLite connection string.");
                }

                return dataSource;
            }
            else
            {
                throw new Exception.DBUtilityException("Data Source not found in SQLite connection string.");
            }
        }

        /// <summary>
        /// Determines whether the database file exists at the database file path.
        /// </summary>
        /// <exception cref="System.IO.FileNotFoundException">Thrown when the database file cannot be found.</exception>
        private void VerifyDatabaseFileExists()
        {
            if (String.IsNullOrEmpty(SQLiteFilePath))
            {
                throw new Exception.DBUtilityException("No SQLite database path found.");
            }

            // Throws FileNotFoundException rather than DBUtilityException, so callers see two
            // different exception types for path problems.
            if (String.IsNullOrEmpty(SQLiteFilePath) || !File.Exists(SQLiteFilePath))
            {
                throw new FileNotFoundException(String.Format("The following SQLite file cannot be found: [{0}]", SQLiteFilePath));
            }
        }
    }
}
