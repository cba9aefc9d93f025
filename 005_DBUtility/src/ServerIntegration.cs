using System;
using DBUtility.DatabaseHandler;
using DBUtility.Upgrade;

namespace DBUtility
{
    /// <summary>
    /// Acts as the server interface for the Server Diagnostics.
    /// </summary>
    public class ServerIntegration
    {
        /// <summary>
        /// Each call resets the result text and exception flag first, so they describe only the
        /// most recent call.
        /// </summary>
        public ServerIntegration()
        {
        }
        #region Members
        private string _resultString;
        #endregion

        #region Properties
        public string ResultString
        {
            get { return _resultString; }
        }

        private bool _exceptionOccurred;
        public bool ExceptionOccurred
        {
            get { return _exceptionOccurred; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Acts as the interface for the ServerDiagnostics Tool to check the database status.
        /// </summary>
        /// <param name="pConnectionString">Connection string to connect to the database</param>
        /// <param name="pDatabaseType">Database type</param>
        /// <returns>true if the database is considered valid; false Otherwise.</returns>
        public bool IsDatabaseValid(string pConnectionString,
                                                     DatabaseType pDatabaseType)
        {
            _resultString = string.Empty;
            _exceptionOccurred = false;
            if (string.IsNullOrEmpty(pConnectionString))
            {
                _resultString = "ServerIntegration.IsDatabaseValid(): Invalid argument: pConnectionString";
                return false;
            }

            try
            {
                // Only the connection string option is set, so every directory falls back to the
                // current working directory.
                var options = new DBUtilityOptions();
                options.SetOption(DBUtilityOption.ConnectionString, pConnectionString);

                IDatabaseHandler databaseHandler =
                    DatabaseHandlerFactory.GetDatabaseHandler(pDatabaseType);
                databaseHandler.InitializeProperties(options, pDatabaseType);

                // Verify Database version.
                DatabaseManager dbManager = DatabaseManager.NewInstance(databaseHandler, options);
                // Connects and disconnects internally; the display string is taken afterwards from
                // the refreshed state.
                bool valid = dbManager.IsDatabaseValid();
                _resultString = dbManager.GetDatabaseStateAsDisplayString();

                return valid;
            }
            catch (System.Exception eu)
            {
                _exceptionOccurred = true;
                // Exceptions never leave this class; the caller must read ExceptionOccurred and
                // ResultString.
                _resultString = eu.ToString();
                return false;
            }
        }

        /// <summary>
        /// Depends on the UpgradeScripts being present as there is no other way of demanding the version.
        /// </summary>
        /// <returns></returns>
        public string ResolveRequiredDatabaseVersion()
        {
            _resultString = string.Empty;
            _exceptionOccurred = false;
            string outString = null;
            try
            {
                // The required version comes from a fresh processor with no connection, so this
                // works without a database; on failure the result is null.
                var upgradeProcessor = new UpgradeProcessor();
                outString = upgradeProcessor.RequiredVersion.ToString();
                return outString;
            }
            catch (System.Exception eu)
            {
                _exceptionOccurred = true;
                _resultString = eu.ToString();
                return outString;
            }
        }
        #endregion
    }
}
