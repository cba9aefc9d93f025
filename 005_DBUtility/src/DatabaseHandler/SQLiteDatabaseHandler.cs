using log4net;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using DBUtility.Resources;
using DBUtility.Utilities;

namespace DBUtility.DatabaseHandler
{
    /// <summary>Handler for SQLite database provider.</summary>
    internal class SQLiteDatabaseHandler : AbstractDatabaseHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (SQLiteDatabaseHandler));

        private const string StatementDelimiter = ";";

        private const string _versionTableName   = "SchemaVersion";

        private const string _initializedTableName = "Site";

        private enum DBErrorTypes
        {
            NoRows,
            SQLFailed
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SQLiteDatabaseHandler()
            : base(DatabaseType.SQLite, new global::DBUtility.DatabaseProperties.SQLiteDatabaseProperties(), string.Empty)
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
        /// Prepares a statement string so that it's ready to be written into
        /// a file as a part of a query sequence.
        /// </summary>
        public override String FormatStatementForScript(String pStatement)
        {
            if (String.IsNullOrEmpty(pStatement))
            {
                return pStatement;
            }

            // Variables are resolved before the delimiter is added, so a substituted value never
            // ends up after the terminating semicolon.
            pStatement = ResolveStatementVariables(pStatement);
            StringBuilder formattedStatement = new StringBuilder();
            formattedStatement.Append(pStatement);
            formattedStatement.Append(StatementDelimiter);
            formattedStatement.Append(Environment.NewLine);

            return formattedStatement.ToString();
        }

        public override Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection)
        {
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            try
            {
                long pageSize = 1;
                long pageCount = 1;

                using (DbCommand pageSizeCommand = pDatabaseConnection.CreateCommand())
                { 

                    pageSizeCommand.Connection = pDatabaseConnection.Connection;
                    pageSizeCommand.CommandText = "pragma page_size";

                    using (DbDataReader reader = pageSizeCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                return
                                    new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLite);
                            }
                        
                            pageSize = (long)reader[0];
                        }
                        else
                        {
                            return new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLite);
                        }
                    }
                }

                using (DbCommand pageCountCommand = pDatabaseConnection.CreateCommand())
                {

                    pageCountCommand.Connection = pDatabaseConnection.Connection;
                    pageCountCommand.CommandText = "pragma page_count";

                    using (DbDataReader reader = pageCountCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                            {
                                return
                                    new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLite);
                            }

                            pageCount = (long)reader[0];

                            // Size is page_size times page_count, for example 4096 bytes times 250
                            // pages gives 1,024,000 bytes.
                            return new Tuple<DatabaseSize, string>(new DatabaseSize(pageSize * pageCount), null);
                        }
                        else
                        {
                            return new Tuple<DatabaseSize, string>(null, DBUtilityStrings.DatabaseSizeNoDataSQLite);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                String errorMessage = DBUtilityStrings.DatabaseSizeUnexpectedError;
                Logger.Error(errorMessage, e);
                return new Tuple<DatabaseSize, string>(null, errorMessage);
            }

            

        }

        public override bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
        {
            //There are no specific users in SQLite
            return true;
        }

        public override void CleanSchema(DatabaseConnection pDatabaseConnection)
        {
            // Only the Participation table is rebuilt; the result of the fix is not checked here,
            // and failures are reported only through the log.
            FixForeignKey(pDatabaseConnection, "Participation");
        }

        /// <summary>
        /// Attempts cascading delete fix to referential integrity constraints.
        /// </summary>
        private bool FixForeignKey(DatabaseConnection pDatabaseConnection, string tableName)
        {
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }
            if (!IsValidTableName(tableName))
            {
                throw new ArgumentException("table name is not valid");
            }

            try
            {
                // check that table exists
                if (!pDatabaseConnection.TableExists(tableName))
                {
                    Logger.Warn(string.Format("Table '{0}' not found", tableName));
                    return false;
                }

                // extract new table's create statement
                string createStatement = (string)GetDBValue(pDatabaseConnection,
                    string.Format("SELECT SQL FROM sqlite_master WHERE tbl_name = '{0}' AND type = 'table'", tableName));
                // check that table createStatement is found
                if (!FixCreateStatement(ref createStatement))
                {
                    Logger.Info(string.Format("Table '{0}': no foreign key to fix", tableName));
                    return false;
                }

                // backup database file (done before any changes to the database and after table's existence is proved)
                if (!BackupDatabaseFile())
                {
                    Logger.Error("Failed to backup SQLite database");
                    return false;
                }

                string tempTableName = tableName + "_temp";
                // check that temp table don't exist
                if (pDatabaseConnection.TableExists(tempTableName))
                {
                    Logger.Warn(string.Format("Temp table '{0}' already exists", tempTableName));
                    return false;
                }

                // The rewritten statement must create the temp table, otherwise the script would
                // try to create the original table again.
                if (!ReplaceCreateStatementTableName(ref createStatement, tableName, tempTableName))
                {
                    return false;
                }

                // extract create statements for current table's indexes
                List<string> indexses = GetDBStringList(pDatabaseConnection,
                    string.Format("SELECT SQL FROM sqlite_master WHERE tbl_name = '{0}' AND type = 'index' AND SQL NOT NULL", tableName));

                long foreignKeysPragma = (long)GetDBValue(pDatabaseConnection, "PRAGMA foreign_keys;");
                if (foreignKeysPragma != 0)
                    ExecuteDBTransaction(pDatabaseConnection, "PRAGMA foreign_keys = false;");

                // construct and execute script to change the table in a TRANSACTION. the script contains
                // the steps to: create new temp table, migrate data from old table, drop old table, 
                // rename temp to be current table, and update all indexes
                string script =
                    "Begin TRANSACTION;" + Environment.NewLine + Environment.NewLine +
                    createStatement + ";" + Environment.NewLine + Environment.NewLine +
                    string.Format("INSERT INTO {0} SELECT * FROM {1};", tempTableName, tableName) + Environment.NewLine + Environment.NewLine +
                    string.Format("DROP TABLE {0};", tableName) + Environment.NewLine + Environment.NewLine +
                    string.Format("ALTER TABLE {0} RENAME TO {1};", tempTableName, tableName) + Environment.NewLine + Environment.NewLine;

                foreach (string index in indexses)
                {
                    script += index + ";" + Environment.NewLine + Environment.NewLine;
                }

                script += "COMMIT TRANSACTION;" + Environment.NewLine;

                // A failed script is logged and rolled back, and the consistency check
                // below is what detects it.
                if (!ExecuteDBTransaction(pDatabaseConnection, script))
                    ExecuteDBTransaction(pDatabaseConnection, "ROLLBACK TRANSACTION;");

                if (foreignKeysPragma != 0)
                    ExecuteDBTransaction(pDatabaseConnection, "PRAGMA foreign_keys = true;");

                // consistency check: check that the updated table constructs right create statement 
                // (no FK to fix left in new table)
                createStatement = (string)GetDBValue(pDatabaseConnection,
                    string.Format("SELECT SQL FROM sqlite_master WHERE tbl_name = '{0}' AND type = 'table'", tableName));
                // check that table createStatement is found
                if (FixCreateStatement(ref createStatement))
                {
                    Logger.Warn(string.Format("Table '{0}': foreign key fix failed.", tableName));
                    return false;
                }
            }
            catch (System.Exception e)
            {
                // The logged message text is the database-size error string, although the failure
                // here comes from the foreign key fix.
                string errorMessage = DBUtilityStrings.DatabaseSizeUnexpectedError;
                Logger.Error(errorMessage, e);
                return false;
            }

            return true;
        }

        private bool IsValidTableName(string tableName)
        {
            // we control the table names we pass in and they will only have alpha-numeric and hyphen and underscore characters
            foreach (Char c in tableName)
            {
                if ((c < '0' || c > '9') && (c < 'A' || c > 'Z') && (c < 'a' || c > 'z') && c != '_' && c != '-')
                {
                    return false;
                }
            }
            return true;
        }

        private object GetDBValue(DatabaseConnection pDatabaseConnection, string commandText)
        {
            using (DbCommand command = pDatabaseConnection.CreateCommand())
            {
                command.Connection = pDatabaseConnection.Connection;
                command.CommandText = commandText;

                using (DbDataReader reader = command.ExecuteReader())
                {
                    // Returns an enum instead of a value when no row is read; callers that cast
                    // the result to string or long will then throw, and the surrounding catch
                    // turns that into false.
                    if (!reader.Read())
                        return DBErrorTypes.SQLFailed;

                    if (!reader.HasRows)
                        return DBErrorTypes.NoRows;

                    return reader[0];
                }
            }
        }

        private bool ExecuteDBTransaction(DatabaseConnection pDatabaseConnection, string commandText)
        {
            try
            {
                using (DbCommand command = pDatabaseConnection.CreateCommand())
                {
                    command.Connection = pDatabaseConnection.Connection;
                    command.CommandText = commandText;
                    command.ExecuteNonQuery();
                }
            }
            catch (System.Exception e) {
                Logger.Error(e);
                Logger.Info(commandText);
                return false;
            }

            return true;
        }

        private List<string> GetDBStringList(DatabaseConnection pDatabaseConnection, string commandText)
        {
            List<string> strings = new List<string>();
            DbCommand cmd = pDatabaseConnection.CreateCommand();
            cmd.Connection = pDatabaseConnection.Connection;
            cmd.CommandText = commandText;
            // The reader and command are not disposed here; they stay open until the garbage
            // collector finalizes them.
            DbDataReader reader = cmd.ExecuteReader();
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    strings.Add(reader.GetString(0));
                }
            }
            return strings;
        }

        private bool FixCreateStatement(ref string createStatement)
        {
            // where the create statement begins the columns
            int createPos = createStatement.IndexOf('(');
            if (createPos == -1)
            {
                return false;
            }

            // where the create statement ends with all the columns
            int lastPos = createStatement.LastIndexOf(')');
            if (lastPos < createPos)
            {
                return false;
            }

            List<string> newForeignKeyStatements = new List<string>();

            string fixed_text = createStatement.Substring(0, createPos + 1);
            // Splitting only on commas outside parentheses keeps multi-column definitions, such as
            // a foreign key over two columns, in one segment.
            string[] columnDefintions = SplitColumnDefinitions(createStatement.Substring(createPos + 1, lastPos - createPos - 1));

            // Matches an inline column constraint in uppercase text, for example "ID" INTEGER NOT
            // NULL CONSTRAINT "FK_X" REFERENCES "USER" ("ID"). The name character class leaves out
            // the digit 0.
            System.Text.RegularExpressions.Regex constraintRegex = new System.Text.RegularExpressions.Regex("(\"[A-Z1-9_\\-]+\") [A-Z ]+ CONSTRAINT (\"[A-Z1-9_\\-]+\") REFERENCES (\"[A-Z1-9_\\-]+\" \\(\"[A-Z0-9_\\-]+\"\\))");

            bool foundAnyFK = false;
            foreach (string segment in columnDefintions)
            {
                string text = segment.ToUpper();
                // Whitespace is collapsed only for matching; the output is still built from the
                // original segment.
                string collapsedText = RemoveSpecialCharacters(text);

                int fki = collapsedText.IndexOf("FOREIGN KEY");
                if (fki > -1)
                {
                    fixed_text += segment;

                    if (collapsedText.IndexOf("ON DELETE CASCADE") == -1)
                    {
                        // Trailing whitespace from the segment is put back after the new clause,
                        // so the original layout is kept.
                        fixed_text = fixed_text.TrimEnd() + " ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED";
                        int end_segment_length = text.Length;
                        int end_trim_length = text.TrimEnd().Length;
                        if (end_segment_length > end_trim_length)
                        {
                            fixed_text += text.Substring(end_trim_length, end_segment_length - end_trim_length);
                        }

                        foundAnyFK = true;
                    }
                }
                else if (constraintRegex.IsMatch(collapsedText))
                {
                    // replace anywhere constraint column definition: "id" INTEGER NOT NULL CONSTRAINT "FK_PART_USER_ID" REFERENCES "user" ("id")

                    // find the dquote surrounding the column name - make sure the text matches character to make sure anyone doesn't break this code in the future
                    int columnNameStart = text.IndexOf('"');
                    int columnNameEnd = text.IndexOf('"', columnNameStart + 1);
                    int columnDefintionEnd = text.IndexOf("CONSTRAINT", columnNameEnd + 1);
                    // copy the column definition into the output
                    fixed_text += segment.Substring(0, columnDefintionEnd).TrimEnd();
                    // prepare the constraint as a new alter table statement to add it at the end
                    string constraintStatement = segment.Substring(columnDefintionEnd);
                    columnNameStart = constraintStatement.IndexOf('"');
                    columnNameEnd = constraintStatement.IndexOf('"', columnNameStart + 1);
                    int referencesStart = constraintStatement.ToUpper().IndexOf("REFERENCES", columnNameEnd + 1);
                    // This takes the first quoted name in the segment, which is the local column,
                    // and uses it as the column inside FOREIGN KEY (...).
                    int localColumnNameStart = text.IndexOf('"');
                    int localColumnNameLength = text.IndexOf('"', localColumnNameStart + 1) - localColumnNameStart + 1;
                    string columnName = segment.Substring(localColumnNameStart, localColumnNameLength);
                    newForeignKeyStatements.Add(constraintStatement.Substring(0, referencesStart) +
                        " FOREIGN KEY (" + columnName + ") " +
                        constraintStatement.Substring(referencesStart) + " ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED");

                    foundAnyFK = true;
                }
                else
                {
                    fixed_text += segment;
                }

                fixed_text += ",";
            }

            if (!foundAnyFK)
            {
                return false;
            }

            // add alter statements
            foreach (string newForeignKeyStatement in newForeignKeyStatements)
            {
                fixed_text += "\n" + newForeignKeyStatement + ",";
            }

            // Drops the trailing comma, then appends the text from the last ')' onward.
            fixed_text = fixed_text.Substring(0, fixed_text.Length - 1) + createStatement.Substring(lastPos, createStatement.Length - lastPos);

            createStatement = fixed_text;

            return true;
        }

        private static string[] SplitColumnDefinitions(string text)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '(')
                    depth++;
                else if (text[i] == ')')
                    depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts.ToArray();
        }

        private string RemoveSpecialCharacters(string text)
        {
            text = text.Replace('\r', ' ');
            text = text.Replace('\n', ' ');
            text = text.Replace('\t', ' ');

            // Replaces double spaces until the length stops changing, so any run of spaces becomes
            // one.
            for (int length = 0; (length != text.Length); length = text.Length, text = text.Replace("  ", " "))
            {
            }

            text = text.Trim();

            return text;
        }

        private bool ReplaceCreateStatementTableName(ref string createStatement, string oldTableName, string newTableName)
        {
            int columnsPosition = createStatement.IndexOf('(');
            if (columnsPosition < 1)
            {
                return false;
            }

            // Matching ignores case and only looks before the first '(', so a table name that also
            // appears earlier as part of another word would be replaced at the wrong place.
            int tableNamePosition = createStatement.Substring(0, columnsPosition).ToUpper().IndexOf(oldTableName.ToUpper());
            if (tableNamePosition == -1)
            {
                return false;
            }

            createStatement = createStatement.Substring(0, tableNamePosition) + newTableName + createStatement.Substring(tableNamePosition + oldTableName.Length);
            return true;
        }

        private bool BackupDatabaseFile()
        {
            // backup the database file
            string file = ((DatabaseProperties.SQLiteDatabaseProperties)this.DatabaseProperties).SQLiteFilePath;
            // The backup name carries the current time, for example app.db.20240101_120000.bak,
            // with _1 through _101 added when that name already exists.
            string backupFile = file + "." + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string backupFileWithExt = backupFile + ".bak";
            if (File.Exists(backupFileWithExt))
            {
                //backup file was already created, add backup file number
                int backupFileNumber = 1;
                backupFileWithExt = backupFile + "_" + backupFileNumber.ToString() + ".bak";
                while (File.Exists(backupFileWithExt))
                {
                    // Gives up once more than 100 numbered backups exist for the same second.
                    if (backupFileNumber > 100)
                    {
                        // many backups for this file already
                        return false;
                    }
                    backupFileNumber++;
                    backupFileWithExt = backupFile + "_" + backupFileNumber.ToString() + ".bak";
                }
            }
            // Copies the file while the connection is open, before any change is made.
            File.Copy(file, backupFileWithExt);

            return true;
        }
    }
}
