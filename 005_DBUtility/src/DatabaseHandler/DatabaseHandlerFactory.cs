using log4net;

namespace DBUtility.DatabaseHandler
{
    /// <summary>
    /// Factory method to serve up an implementation of IDatabaseHandler that
    /// corresponds to the given database type.
    /// </summary>
    public static class DatabaseHandlerFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseHandlerFactory));

        /// <summary>
        /// Factory method to create an IDatabaseHandler instance for pDatabaseType.
        /// </summary>
        public static IDatabaseHandler GetDatabaseHandler(DatabaseType pDatabaseType)
        {
            IDatabaseHandler handler;

            // An unknown type is logged and yields null, so callers must check the result before
            // use.
            switch (pDatabaseType)
            {
                case DatabaseType.Oracle:        handler = new OracleDatabaseHandler();    break;
                case DatabaseType.SQLServer:     handler = new SQLServerDatabaseHandler(); break;
                case DatabaseType.SQLite:        handler = new SQLiteDatabaseHandler();    break;

                default:
                    Logger.Error(
                        "DatabaseHandler.GetDatabaseHandler(): Unhandled database type: " + pDatabaseType);
                    handler = null;
                    break;
            }

            return handler;
        }
    }
}
