using System;
using System.Data.Common;
using System.Globalization;
using DBUtility.DatabaseHandler;
using log4net;

namespace DBUtility
{
    /// <summary>
    /// An open connection to the database together with the handler of its database type. While
    /// a script log is set, statements are written to that log instead of being executed.
    /// </summary>
    public class DatabaseConnection
    {
        private const string TableNameParameter = "TableName";

        private readonly DbProviderFactory _providerFactory;

        /// <summary>
        /// Instance constructor.
        /// </summary>
        /// <param name="pDatabaseHandler">Handler of the database type.</param>
        /// <param name="pProviderFactory">Factory of the provider that opened the connection.</param>
        /// <param name="pConnection">Open connection to the database.</param>
        public DatabaseConnection(IDatabaseHandler pDatabaseHandler, DbProviderFactory pProviderFactory, DbConnection pConnection)
        {
            Handler = pDatabaseHandler;
            _providerFactory = pProviderFactory;
            Connection = pConnection;
        }

        /// <summary>
        /// Handler of the database type.
        /// </summary>
        public IDatabaseHandler Handler { get; private set; }

        /// <summary>
        /// Database type of the handler.
        /// </summary>
        public DatabaseType DatabaseType
        {
            get { return Handler.DatabaseType; }
        }

        /// <summary>
        /// The open connection.
        /// </summary>
        public DbConnection Connection { get; private set; }

        /// <summary>
        /// When set, ExecuteNonQuery writes statements to this log and does not execute them.
        /// </summary>
        public ILog ScriptLog { get; set; }

        /// <summary>
        /// Creates a command of the provider; the caller sets its connection.
        /// </summary>
        public DbCommand CreateCommand()
        {
            return _providerFactory.CreateCommand();
        }

        /// <summary>
        /// Executes the statement, or writes it to the script log when one is set.
        /// </summary>
        /// <param name="pStatement">SQL statement.</param>
        /// <returns>Rows affected, or 0 when the statement was only written.</returns>
        public int ExecuteNonQuery(string pStatement)
        {
            if (ScriptLog != null)
            {
                ScriptLog.Info(Handler.FormatStatementForScript(pStatement));
                return 0;
            }

            using (DbCommand command = CreateCommand())
            {
                command.Connection = Connection;
                command.CommandText = Handler.FormatStatementForDatabase(pStatement);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Queries the database, also while a script log is set, for a table of the given name.
        /// </summary>
        public bool TableExists(string pTableName)
        {
            using (DbCommand command = CreateCommand())
            {
                command.Connection = Connection;
                command.CommandText = Handler.GetTypedResource(SqlCommand.TableExists);
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = TableNameParameter;
                parameter.Value = pTableName;
                command.Parameters.Add(parameter);
                return IsPositive(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Queries the database for any row in the given table.
        /// </summary>
        public bool TableHasRows(string pTableName)
        {
            using (DbCommand command = CreateCommand())
            {
                command.Connection = Connection;
                // A table name is an identifier, which cannot be passed as a parameter.
                command.CommandText = string.Format(CultureInfo.InvariantCulture, Handler.GetTypedResource(SqlCommand.TableHasRows), pTableName);
                return IsPositive(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Close()
        {
            Connection.Close();
            Connection.Dispose();
        }

        private static bool IsPositive(object pValue)
        {
            return pValue != null && pValue != DBNull.Value && Convert.ToInt64(pValue, CultureInfo.InvariantCulture) > 0;
        }
    }
}
