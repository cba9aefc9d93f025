using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using DBUtility.DatabaseProperties;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;

namespace DBUtility.DatabaseHandler
{
  /// <summary>
  /// SQL Server database handler, where specific activities needed for a SQL Server database
  /// are collected.
  /// </summary>
  internal class SQLServerDatabaseHandler : AbstractDatabaseHandler
  {
    #region Local Constant String Values

    /// <summary>
    /// Maximum object name length constant for the SQL Server.
    /// </summary>
    /// <remarks>Keep this value aligned with the object name lengths declared in the "create_SQL Server.sql" script.</remarks>
    public const int MaxObjectNameLength = 128;

    /// <summary>
    /// Maximum hostname length constant for the SQL Server.
    /// </summary>
    /// <remarks>
    /// The value 255 is taken from the domain name specification of characters
    /// - https://tools.ietf.org/html/rfc1035#page-10
    /// </remarks>
    public const int MaxHostnameLength = 255;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public SQLServerDatabaseHandler()
      : base(
        DatabaseType.SQLServer,
        new SQLServerDatabaseProperties(),
        ScriptsDirectory)
    {
    }

    #endregion

    #region Other Public Members

    /// <summary>
    /// This property stores the table name where the version of the database is kept.
    /// </summary>
    public override string VersionTableName
    {
      get { return _versionTableName; }
    }

    /// <summary>
    /// This property stores the table name where the version of the database has been initialized.
    /// </summary>
    public override string InitializedTableName
    {
      get { return _initializedTableName; }
    }

    /// <summary>
    /// Appends a "GO" batch separator on its own line after the resolved statement, so each
    /// statement in a generated script runs as a separate batch. For example, "CREATE TABLE T (A
    /// INT)" becomes that text, a newline, "GO" and a newline. Null or empty input comes back
    /// unchanged and gets no separator.
    /// </summary>
    public override string FormatStatementForScript(string pStatement)
    {
      if (string.IsNullOrEmpty(pStatement))
      {
        return pStatement;
      }

      // Variables are resolved before the separator is appended, so "&SchemaName" is replaced only
      // inside the statement text.
      pStatement = this.ResolveStatementVariables(pStatement);

      var result = new StringBuilder();
      result.Append(pStatement);
      result.Append(Environment.NewLine);
      result.Append(StatementDelimiter);
      result.Append(Environment.NewLine);

      return result.ToString();
    }

    /// <summary>
    /// Runs sp_spaceused and parses its second column. The tuple holds either a size or a message,
    /// never both; any failure is logged and returned as a message rather than thrown.
    /// </summary>
    public override Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection)
    {
      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException("pDatabaseConnection");
      }

      try
      {
        using (DbCommand cmd = pDatabaseConnection.CreateCommand())
        {
          cmd.Connection = pDatabaseConnection.Connection;
          cmd.CommandText = "EXEC sp_spaceused";

          using (DbDataReader reader = cmd.ExecuteReader())
          {
            if (reader.Read())
            {
              // NOTE : Index 1 is the 'database_size' string
              if (reader.IsDBNull(1))
              {
                return new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLServer);
              }
              else
              {
                return new Tuple<DatabaseSize, string>(DatabaseSize.ParseDatabaseSize((string) reader[1]), null);
              }
            }
            else
            {
              return new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLServer);
            }
          }
        }
      }
      catch (System.Exception e)
      {
        string errorMsg = DBUtilityStrings.DatabaseSizeUnexpectedError;
        Logger.Error(errorMsg, e);
        return new Tuple<DatabaseSize, string>(null, errorMsg);
      }
    }

    /// <summary>
    /// Validate database user's account with regard to the settings in the database.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <param name="pCurrentVersion">Current database version.</param>
    /// <returns>"true" whether possibly unexpected behavior is detected, "false" otherwise.</returns>
    public override bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
    {
      // Both checks below always run, because |= does not short-circuit; each one writes its own
      // line to the script log even when the other has already flagged a problem.
      bool result = false;

      #region Validation

      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException(nameof(pDatabaseConnection));
      }

      #endregion

      // The blank comment separates this verification block from earlier script log output.
      ScriptLog.Comment(string.Empty);
      ScriptLog.Comment(DBUtilityStrings.UpgradePreview_VerifyingState);

      result |= ValidateUserSchema(pDatabaseConnection, pCurrentVersion);
      result |= ValidateUserPrivileges(pDatabaseConnection);

      return result;
    }

    /// <summary>
    /// Validate database user's account with regard to the agent's database component requirement:
    /// the user has the default schema set to the 'dbo' schema.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <param name="pCurrentVersion">Current database version.</param>
    /// <returns>"true" whether possibly unexpected behavior is detected, "false" otherwise.</returns>
    private static bool ValidateUserSchema(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
    {
      #region Validation

      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException("pDatabaseConnection");
      }

      if (pCurrentVersion == null)
      {
        throw new ArgumentNullException("pCurrentVersion");
      }

      #endregion

      // Databases older than the dbo schema upgrade are not expected to use dbo yet, so the check
      // is skipped and reports no problem.
      if (pCurrentVersion < Upgrade.DBOSchemaUpgrader.DBOUpgradesTo)
      {
        Logger.DebugFormat("SQLServerDatabaseHandler.ValidateUserSchema(): Database has not yet been upgraded to version {0}, skipping dbo schema check.", Upgrade.DBOSchemaUpgrader.DBOUpgradesTo);
        return false;
      }

      bool result;
      string message;

      Tuple<string, string> resolveResult = ResolveDefaultSchemaForUser(pDatabaseConnection);
      // A null schema means the lookup failed or found no row; this counts as possibly unexpected,
      // and the lookup's own message is logged.
      if (resolveResult.Item1 == null)
      {
        message = resolveResult.Item2;
        result = true;
      }
      else
      {
        // The comparison ignores case, so "DBO" and "Dbo" are accepted as well.
        if (resolveResult.Item1.Equals("dbo", StringComparison.OrdinalIgnoreCase))
        {
          message = DBUtilityStrings.UpgradePreview_DefaultSchemaIsDBO;
          result = false;
        }
        else
        {
          // The name lookups only serve the warning text; when they fail, placeholder strings take
          // their place instead of stopping validation.
          string databaseName = ResolveCurrentDatabaseName(pDatabaseConnection);
          if (string.IsNullOrEmpty(databaseName))
          {
            databaseName = DBUtilityStrings.UpgradePreview_DatabaseNamePlaceholder;
          }
          string username = ResolveCurrentUsername(pDatabaseConnection);
          if (string.IsNullOrEmpty(username))
          {
            username = DBUtilityStrings.UpgradePreview_UsernamePlaceholder;
          }

          message = string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_DefaultSchemaIsNotDBO, resolveResult.Item1, databaseName, username);
          result = true;
        }
      }

      ScriptLog.Comment(message);

      return result;
    }

    /// <summary>
    /// Validate database user's account with regard to possibly unexpected privilege detected.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <returns>"true" whether possibly unexpected behavior is detected, "false" otherwise.</returns>
    private static bool ValidateUserPrivileges(DatabaseConnection pDatabaseConnection)
    {
      #region Validation

      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException("pDatabaseConnection");
      }

      #endregion

      bool result;
      string message;

      Tuple<bool?, string> isCurrentUserDbOwnerResult = ResolveIsCurrentUserDbOwner(pDatabaseConnection);
      // A null result means membership could not be determined, which is treated like not being an
      // owner and counts as possibly unexpected.
      if (isCurrentUserDbOwnerResult.Item1 == null)
      {
        message = isCurrentUserDbOwnerResult.Item2;
        result = true;
      }
      else
      {
        if (isCurrentUserDbOwnerResult.Item1 == true)
        {
          message = DBUtilityStrings.UpgradePreview_IsDBOwner;
          result = false;
        }
        else
        {
          string databaseName = ResolveCurrentDatabaseName(pDatabaseConnection);
          if (string.IsNullOrEmpty(databaseName))
          {
            databaseName = DBUtilityStrings.UpgradePreview_DatabaseNamePlaceholder;
          }
          string username = ResolveCurrentUsername(pDatabaseConnection);
          if (string.IsNullOrEmpty(username))
          {
            username = DBUtilityStrings.UpgradePreview_UsernamePlaceholder;
          }

          message = string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_IsNotDBOwner, databaseName, username);
          result = true;
        }
      }

      ScriptLog.Comment(message);

      return result;
    }

    /// <summary>
    /// Resolve the default schema for the current user.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <returns>If is not possible to resolve the schema information, the second tuple item stores the error string.</returns>
    private static Tuple<string, string> ResolveDefaultSchemaForUser(DatabaseConnection pDatabaseConnection)
    {
      #region Validation

      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException("pDatabaseConnection");
      }

      #endregion

      try
      {
        using (DbCommand cmd = pDatabaseConnection.CreateCommand())
        {
          cmd.Connection = pDatabaseConnection.Connection;
          // The principal is matched by name ignoring case on both sides, whatever the database
          // collation. If no principal matches, no row comes back and this is reported as no data.
          cmd.CommandText = "SELECT default_schema_name FROM sys.database_principals WHERE UPPER(name) = UPPER(USER_NAME())";
          cmd.CommandType = CommandType.Text;

          using (DbDataReader reader = cmd.ExecuteReader())
          {
            if (reader.Read())
            {
              // NOTE : Index 0 is the 'default_schema_name' string
              if (reader.IsDBNull(0))
              {
                return new Tuple<string, string>(null, DBUtilityStrings.UpgradePreview_DefaultSchemaNoData);
              }
              else
              {
                return new Tuple<string, string>((string)reader[0], null);
              }
            }
            else
            {
              return new Tuple<string, string>(null, DBUtilityStrings.UpgradePreview_DefaultSchemaNoData);
            }
          }
        }
      }
      catch (System.Exception e)
      {
        string errorMsg = DBUtilityStrings.UpgradePreview_DefaultSchemaUnexpectedError;
        Logger.Error(errorMsg, e);
        return new Tuple<string, string>(null, errorMsg);
      }
    }

    /// <summary>
    /// Resolve whether the current user is a member of the 'db_owner' role.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <returns>If is not possible to resolve the membership, the second tuple item stores the error string.</returns>
    private static Tuple<bool?, string> ResolveIsCurrentUserDbOwner(DatabaseConnection pDatabaseConnection)
    {
      #region Validation

      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException("pDatabaseConnection");
      }

      #endregion

      try
      {
        using (DbCommand cmd = pDatabaseConnection.CreateCommand())
        {
          cmd.Connection = pDatabaseConnection.Connection;
          // IS_MEMBER returns 1 for a member, 0 for a non-member and NULL when the role is not
          // valid; only 1 counts as owner here.
          cmd.CommandText = "SELECT IS_MEMBER ('db_owner')";

          using (DbDataReader reader = cmd.ExecuteReader())
          {
            if (reader.Read())
            {
              // NOTE : Index 0 is the resulting status
              if (reader.IsDBNull(0))
              {
                return new Tuple<bool?, string>(null, DBUtilityStrings.UpgradePreview_IsDBOwnerNoData);
              }
              else if ((int) reader[0] == 1)
              {
                return new Tuple<bool?, string>(true, null);
              }
              else
              {
                return new Tuple<bool?, string>(false, null);
              }
            }
            else
            {
              return new Tuple<bool?, string>(null, DBUtilityStrings.UpgradePreview_IsDBOwnerNoData);
            }
          }
        }
      }
      catch (System.Exception e)
      {
        string errorMsg = DBUtilityStrings.UpgradePreview_IsDBOwnerUnexpectedError;
        Logger.Error(errorMsg, e);
        return new Tuple<bool?, string>(null, errorMsg);
      }
    }

    /// <summary>
    /// Resolve the currently logged in username.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <returns>The username or "null" whether it is not possible.</returns>
    private static string ResolveCurrentUsername(DatabaseConnection pDatabaseConnection)
    {
      #region Validation

      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException("pDatabaseConnection");
      }

      #endregion

      try
      {
        using (DbCommand cmd = pDatabaseConnection.CreateCommand())
        {
          cmd.Connection = pDatabaseConnection.Connection;
          cmd.CommandText = "SELECT USER_NAME()";

          using (DbDataReader reader = cmd.ExecuteReader())
          {
            if (reader.Read())
            {
              // NOTE : Index 0 is the username string
              if (reader.IsDBNull(0))
              {
                Logger.Warn("SQLServerDatabaseHandler.ResolveCurrentUsername(): Received NULL result for query.");
                return null;
              }
              else
              {
                return (string)reader[0];
              }
            }
            else
            {
              Logger.Warn("SQLServerDatabaseHandler.ResolveCurrentUsername(): No read results for query.");
              return null;
            }
          }
        }
      }
      catch (System.Exception e)
      {
        Logger.Error("SQLServerDatabaseHandler.ResolveCurrentUsername(): Experienced exception while executing query.", e);
        return null;
      }
    }

    /// <summary>
    /// Resolve the currently logged in database name.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <returns>The database name or "null" whether it is not possible.</returns>
    private static string ResolveCurrentDatabaseName(DatabaseConnection pDatabaseConnection)
    {
      #region Validation

      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException("pDatabaseConnection");
      }

      #endregion

      try
      {
        using (DbCommand cmd = pDatabaseConnection.CreateCommand())
        {
          cmd.Connection = pDatabaseConnection.Connection;
          cmd.CommandText = "SELECT DB_NAME()";

          using (DbDataReader reader = cmd.ExecuteReader())
          {
            if (reader.Read())
            {
              // NOTE : Index 0 is the database name string
              if (reader.IsDBNull(0))
              {
                Logger.Warn("SQLServerDatabaseHandler.ResolveCurrentDatabaseName(): Received NULL result for query.");
                return null;
              }
              else
              {
                return (string)reader[0];
              }
            }
            else
            {
              Logger.Warn("SQLServerDatabaseHandler.ResolveCurrentDatabaseName(): No read results for query.");
              return null;
            }
          }
        }
      }
      catch (System.Exception e)
      {
        Logger.Error("SQLServerDatabaseHandler.ResolveCurrentDatabaseName(): Experienced exception while executing query.", e);
        return null;
      }
    }

    /// <summary>
    /// Handles cleaning the tables in the destination database
    /// </summary>
    /// <param name="pDatabaseConnection"></param>
    public override void CleanSchema(DatabaseConnection pDatabaseConnection)
    {
      // SQL Server has no schema cleaning step; calling this action for this database type always
      // throws.
      throw new NotSupportedException();
    }

    #endregion

    #region Local Constant Values 

    /// <summary>
    /// Subdirectory passed to the base constructor to locate the SQL Server scripts.
    /// </summary>
    private const string ScriptsDirectory = "SQL Server";
    private const string StatementDelimiter = "GO";
    private const string _versionTableName = "TBL_SCHEMA_VERSION";
    private const string _initializedTableName = "TBL_ACTIONS";

    #endregion

    #region Class Members

    private static readonly ILog Logger = LogManager.GetLogger(typeof(SQLServerDatabaseHandler));

    #endregion
  }

  /// <summary>
  /// Default database handler, where all the common activities needed for any database are collected.
  /// </summary>
  internal abstract class AbstractDatabaseHandler : IDatabaseHandler
  {
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pDatabaseType">DatabaseType value to use for the "this.DatabaseType" value.</param>
    /// <param name="pDatabaseProperties">Database properties.</param>
    /// <param name="pScriptsSubdirectory">Subdirectory containing scripts of the database.</param>
    protected AbstractDatabaseHandler(DatabaseType pDatabaseType, IDatabaseProperties pDatabaseProperties, string pScriptsSubdirectory)
    {
      this.DatabaseType = pDatabaseType;
      this.DatabaseProperties = pDatabaseProperties;

      this.ScriptsSubdirectory = pScriptsSubdirectory;
    }

    #endregion

    #region Public Members

    /// <summary>
    /// Database type information
    /// </summary>
    public DatabaseType DatabaseType { get; private set; }

    /// <summary>
    /// Database properties information
    /// </summary>
    public IDatabaseProperties DatabaseProperties { get; private set; }

    /// <summary>
    /// Subdirectory containing scripts of the database.
    /// </summary>
    public string ScriptsSubdirectory { get; protected set; }

    /// <summary>
    /// This property stores the table name where the version of the database is kept.
    /// </summary>
    public virtual string VersionTableName
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// This property stores the table name where the version of the database has been initialized.
    /// </summary>
    public virtual string InitializedTableName
    {
      get { return string.Empty; }
    }
    
    /// <summary>
    /// Initialize the database properties
    /// </summary>
    /// <param name="pOptions">DBUtility options.</param>
    /// <param name="pDatabaseType">Type of the database that is running this utility.</param>
    public void InitializeProperties(DBUtilityOptions pOptions, DatabaseType pDatabaseType)
    {
      Logger.Debug("DefaultDatabaseHandler.InitializedProperties(): BEGIN.");

      this.DatabaseProperties.InitializeProperties(pOptions, pDatabaseType);
    }

    /// <summary>
    /// This method obtains the resource text for the given command.
    /// </summary>
    /// <param name="pCommand">Command identifier.</param>
    public string GetTypedResource(SqlCommand pCommand)
    {
      return this.GetTypedResource(pCommand.ToString());
    }

    /// <summary>
    /// This method obtains the resource text for the given name.
    /// </summary>
    /// <param name="pId">Resource identifier.</param>
    public string GetTypedResource(string pId)
    {
      // First looks up a key prefixed with the database type, for example "SQLServer_TableExists",
      // and falls back to the unprefixed key when no typed entry exists. The result can still be
      // null if neither key exists.
      string id = this.DatabaseType.ToString() + '_' + pId;
      string result = ResourceManager.GetString(id);
      if (result == null)
      {
        id = pId;
        result = ResourceManager.GetString(id);
      }

      // Both the resolved key and the text are logged at debug level on every lookup.
      Logger.Debug("DefaultDatabaseHandler.GetTypedResource(): " + id + "=" + result);
      
      return result;
    }

    /// <summary>
    /// Format a database statement for database execution.
    /// </summary>
    /// <param name="pStatement">Valid SQL statement including configuration values whether are required.</param>
    /// <returns>"null" whether statement cannot be resolved properly. Database statement otherwise.</returns>
    public virtual string FormatStatementForScript(string pStatement)
    {
      if (string.IsNullOrEmpty(pStatement))
      {
        return pStatement;
      }

      pStatement = this.ResolveStatementVariables(pStatement);

      return pStatement;
    }

    /// <summary>
    /// Format a database statement for database execution.
    /// </summary>
    /// <param name="pStatement">Valid SQL statement including configuration values whether are required.</param>
    /// <returns>"null" whether statement cannot be resolved properly. Database statement otherwise.</returns>
    public virtual string FormatStatementForDatabase(string pStatement)
    {
      if (string.IsNullOrEmpty(pStatement))
      {
        return pStatement;
      }

      pStatement = this.ResolveStatementVariables(pStatement);

      return pStatement;
    }

    /// <summary>
    /// Resolve the datetime for oldest transaction.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <returns>If is not possible to resolve the datetime, the second tuple item stores the error string.</returns>
    public Tuple<DateTime?, string> ResolveOldestTransaction(DatabaseConnection pDatabaseConnection)
    {
      #region Validation

      if (pDatabaseConnection == null)
      {
        throw new ArgumentNullException(nameof(pDatabaseConnection));
      }

      // The table is checked for existence before querying it, so a missing table gives a message
      // instead of a query error.
      if (!pDatabaseConnection.TableExists(OldestTransactionTableName))
      {
        return new Tuple<DateTime?, string>(
          null,
          string.Format(
            CultureInfo.CurrentCulture,
            DBUtilityStrings.OldestTransactionTableDoesNotExist,
            OldestTransactionTableName));
      }

      #endregion

      try
      {
        using (DbCommand cmd = pDatabaseConnection.CreateCommand())
        {
          cmd.Connection = pDatabaseConnection.Connection;
          // The table name is written out in this query and must be kept in step with
          // OldestTransactionTableName.
          cmd.CommandText = "SELECT MIN(Time_stamp) FROM tbl_SocketConnections";

          using (DbDataReader reader = cmd.ExecuteReader())
          {
            if (reader.Read())
            {
              // MIN over an empty table returns one row with NULL, so this is the usual no-data
              // case; the no-row branch below covers the same case.
              if (reader.IsDBNull(0))
              {
                return new Tuple<DateTime?, string>(
                  null,
                  string.Format(
                    CultureInfo.CurrentCulture,
                    DBUtilityStrings.OldestTransactionNoData,
                    OldestTransactionTableName));
              }
              else
              {
                return new Tuple<DateTime?, string>(reader.GetDateTime(0), null);
              }
            }
            else
            {
              return new Tuple<DateTime?, string>(
                null,
                string.Format(
                  CultureInfo.CurrentCulture,
                  DBUtilityStrings.OldestTransactionNoData,
                  OldestTransactionTableName));
            }
          }
        }
      }
      catch (System.Exception e)
      {
        string errorMsg = string.Format(
          CultureInfo.CurrentCulture,
          DBUtilityStrings.OldestTransactionUnexpectedError,
          OldestTransactionTableName);

        Logger.Error(errorMsg, e);
        return new Tuple<DateTime?, string>(null, errorMsg);
      }
    }
    
    /// <summary>
    /// Returns a database SIZE
    /// </summary>
    /// <param name="pDatabaseConnection"></param>
    /// <returns></returns>
    public abstract Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection);

    /// <summary>
    /// Validate database user's account with regard to the settings in the database.
    /// </summary>
    /// <param name="pDatabaseConnection">Open connection to the database.</param>
    /// <param name="pCurrentVersion">Current database version.</param>
    /// <returns>"true" whether possibly unexpected behavior is detected, "false" otherwise.</returns>
    public abstract bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion);

    /// <summary>
    /// Database specific schema cleaning.
    /// The main usage is to delete Temporary Data
    /// </summary>
    /// <param name="pDatabaseConnection"></param>
    public abstract void CleanSchema(DatabaseConnection pDatabaseConnection);

    #endregion

    #region Protected Members

    /// <summary>
    /// Resolve the variables present in the statement.
    /// </summary>
    /// <param name="pStatement">Valid SQL statement including configuration values whether are required.</param>
    /// <returns>"null" whether statement cannot be resolved properly. Database statement otherwise.</returns>
    protected string ResolveStatementVariables(string pStatement)
    {
      if (string.IsNullOrEmpty(pStatement))
      {
        return pStatement;
      }

      // Each "&SchemaName" token is replaced with the configured user name, so the schema name in
      // scripts is the same as the login user name.
      pStatement = pStatement.Replace(@"&SchemaName", this.DatabaseProperties.UserName);

      return pStatement;
    }

    #endregion

    #region Local Constant Values

    /// <summary>
    /// The table queried for the oldest transaction time stamp.
    /// </summary>
    private const string OldestTransactionTableName = "tbl_SocketConnections";
    
    #endregion

    #region Class Members

    private static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractDatabaseHandler));
    private static readonly ResourceManager ResourceManager = new ResourceManager("DBUtility.Resources.DBUtilityStrings", Assembly.GetExecutingAssembly());

    #endregion
  }
}
