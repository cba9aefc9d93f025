/*
 * These tests run DBUtility.dll as a child `dotnet` process, as its command line would, against
 * SQLite files they create in a temporary folder. After each run they check the exit code, the
 * combined console output, the result and script files written, and the database contents. The
 * expected exit codes are 0 for success, 1 when CreateScript is asked for SQLite, 2 for a refused
 * upgrade, 3 for a command-line or options error, and 4 for a failed connection. Each test
 * instance gets its own folder, which Dispose deletes. The last test calls UpgradeProcessor
 * directly, in process, over a chain of generated upgrade files.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DBUtility.DatabaseHandler;
using DBUtility.Exception;
using DBUtility.Upgrade;
using Xunit;

namespace DBUtility.Tests
{
    /// <summary>
    /// Runs DBUtility as its command line does, one process a run, on SQLite files made here.
    /// </summary>
    public class DBUtilityTests : IDisposable
    {
        /// <summary>
        /// This runs once per test class and walks up from the build output to find the
        /// repository's scripts.
        /// </summary>
        private static readonly string ScriptsDir = FindScriptsDir();
        /// <summary>
        /// A GUID in the folder name keeps tests that run in parallel from sharing files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dbutility-" + Guid.NewGuid().ToString("N"));

        public DBUtilityTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Clearing the SQLite connection pools lets pooled connections release the database
            // files before the folder is deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void CheckVersion_RecordsOlderStateInResultFile()
        {
            // A database with a Site table but no SchemaVersion table is reported as older; the
            // preview test shows it read as version 0.0.0.0.
            string db = MakeDatabase("CREATE TABLE Site (ID INTEGER PRIMARY KEY)");

            var run = Run("-action=CheckVersion", "-databasetype=SQLite", "-sqlitefilepath=" + db, "-resultfile=" + P("result.txt"));

            Assert.Equal(0, run.Code);
            Assert.Contains("older than the required version 1.0.0.0", run.Output);
            // The result file holds key=value lines. Sorting them makes the check ignore the order
            // they were written in.
            Assert.Equal(new[] { "DatabaseState=2", "HasPrerequisitesFailure=False" }, File.ReadAllLines(P("result.txt")).OrderBy(l => l));
        }

        [Fact]
        public void UpgradeSchema_BringsOlderDatabaseToCurrentVersion()
        {
            string db = MakeDatabase("CREATE TABLE Site (ID INTEGER PRIMARY KEY)");

            var run = Run("-action=UpgradeSchema", "-databasetype=SQLite", "-sqlitefilepath=" + db, "-scriptdir=" + ScriptsDir, "-resultfile=" + P("result.txt"));

            Assert.Equal(0, run.Code);
            Assert.Equal("1.0.0.0", Query(db, "SELECT group_concat(Version) FROM SchemaVersion"));
            Assert.Contains("DatabaseState=3", File.ReadAllLines(P("result.txt")));
            // A second process checks the same file and must now report it as current.
            Assert.Contains("the current version", Run("-action=CheckVersion", "-databasetype=SQLite", "-sqlitefilepath=" + db).Output);
        }

        [Fact]
        public void UpgradeScript_WritesUpgradeSqlAndLeavesDatabaseUnchanged()
        {
            string db = MakeDatabase("CREATE TABLE Site (ID INTEGER PRIMARY KEY)");

            var run = Run("-action=UpgradeScript", "-databasetype=SQLite", "-sqlitefilepath=" + db, "-scriptdir=" + ScriptsDir, "-scriptfile=" + P("upgrade.sql"));

            Assert.Equal(0, run.Code);
            string script = File.ReadAllText(P("upgrade.sql"));
            Assert.Contains("CREATE TABLE SchemaVersion (Version TEXT NOT NULL);", script);
            Assert.Contains("VALUES ('1.0.0.0');", script);
            // No SchemaVersion table in sqlite_master shows that the script was written but not
            // applied.
            Assert.Equal(0L, Query(db, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'SchemaVersion'"));
        }

        [Fact]
        public void UpgradePreview_WritesStateSizeAndUpgradeSql()
        {
            string db = MakeDatabase("CREATE TABLE Site (ID INTEGER PRIMARY KEY)");

            var run = Run("-action=UpgradePreview", "-databasetype=SQLite", "-sqlitefilepath=" + db, "-scriptdir=" + ScriptsDir, "-scriptfile=" + P("preview.sql"), "-resultfile=" + P("result.txt"));

            Assert.Equal(0, run.Code);
            string preview = File.ReadAllText(P("preview.sql"));
            Assert.Contains("-- Current database version: 0.0.0.0", preview);
            Assert.Contains("-- Size of the database file: ", preview);
            Assert.Contains("CREATE TABLE SchemaVersion", preview);
            // For the same kind of database that CheckVersion reports with
            // HasPrerequisitesFailure=False, the preview reports True.
            Assert.Equal(new[] { "DatabaseState=2", "HasPrerequisitesFailure=True" }, File.ReadAllLines(P("result.txt")).OrderBy(l => l));
            Assert.Equal(0L, Query(db, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'SchemaVersion'"));
        }

        /// <summary>A table-level foreign key, one inline in its column, and one over two columns.</summary>
        [Theory]
        [InlineData("\"UserID\" INTEGER, FOREIGN KEY(\"UserID\") REFERENCES \"User\"(\"ID\")", "5, 1")]
        [InlineData("\"UserID\" INTEGER NOT NULL CONSTRAINT \"FK_PART_USER_ID\" REFERENCES \"User\" (\"ID\")", "5, 1")]
        [InlineData("\"UserID\" INTEGER, \"SiteID\" INTEGER, FOREIGN KEY(\"UserID\", \"SiteID\") REFERENCES \"Member\"(\"UserID\", \"SiteID\")", "5, 1, 1")]
        public void CleanSchema_RebuildsParticipationWithCascadingForeignKeyAfterBackup(string pColumns, string pRow)
        {
            // pColumns puts a foreign key in one of three forms, and pRow fills ID 5 with key
            // values of 1, which match the User and Member rows. The index is there to check that
            // it survives the rebuild of the table.
            string db = MakeDatabase("CREATE TABLE Site (ID INTEGER PRIMARY KEY); CREATE TABLE \"User\" (\"ID\" INTEGER PRIMARY KEY);" +
                "CREATE TABLE Member (UserID INTEGER, SiteID INTEGER, PRIMARY KEY (UserID, SiteID)); INSERT INTO Member VALUES (1, 1);" +
                "CREATE TABLE \"Participation\" (\"ID\" INTEGER PRIMARY KEY, " + pColumns + ");" +
                "CREATE INDEX IX_Participation_User ON Participation (UserID); INSERT INTO User VALUES (1); INSERT INTO Participation VALUES (" + pRow + ");");

            var run = Run("-action=CleanSchema", "-databasetype=SQLite", "-sqlitefilepath=" + db);

            Assert.Equal(0, run.Code);
            // The rebuilt table's stored definition must carry the cascading, deferred foreign
            // key.
            Assert.Contains("ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED", (string)Query(db, "SELECT sql FROM sqlite_master WHERE name = 'Participation'"));
            Assert.Equal(1L, Query(db, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'IX_Participation_User'"));
            Assert.Equal(5L, Query(db, "SELECT ID FROM Participation WHERE UserID = 1"));
            // The backup sits next to the database as test.db.*.bak, and exactly one is expected.
            // Its definition still lacks CASCADE.
            string backup = Assert.Single(Directory.GetFiles(_dir, "test.db.*.bak"));
            Assert.DoesNotContain("CASCADE", (string)Query(backup, "SELECT sql FROM sqlite_master WHERE name = 'Participation'"));
        }

        [Theory]
        [InlineData("SQLServer", "GO")]
        [InlineData("Oracle", "/")]
        public void CreateScript_JoinsTheSixCreateFilesWithTheDelimiterOfTheType(string pType, string pDelimiter)
        {
            // No database options are given, because CreateScript only joins script files from the
            // script folder.
            var run = Run("-action=CreateScript", "-databasetype=" + pType, "-scriptdir=" + ScriptsDir, "-scriptfile=" + P("create.sql"));

            Assert.Equal(0, run.Code);
            string[] lines = File.ReadAllLines(P("create.sql"));
            // Twelve lines made up of only the delimiter are expected, along with a table, a
            // procedure and a view from the joined files.
            Assert.Equal(12, lines.Count(l => l == pDelimiter));
            Assert.Contains(lines, l => l.StartsWith("CREATE TABLE TBL_ACTIONS"));
            Assert.Contains(lines, l => l.Contains("PROCEDURE sp_fact_update"));
            Assert.Contains(lines, l => l.StartsWith("CREATE VIEW"));
        }

        [Fact]
        public void CreateScript_RefusesSQLite()
        {
            var run = Run("-action=CreateScript", "-databasetype=SQLite", "-scriptdir=" + ScriptsDir, "-scriptfile=" + P("create.sql"));

            // Exit code 1, and no script file is left behind.
            Assert.Equal(1, run.Code);
            Assert.False(File.Exists(P("create.sql")));
        }

        [Theory]
        [InlineData("RefreshFactTables", "SQLite")]
        [InlineData("CleanSchema", "SQLServer")]
        public void ActionOnATypeItDoesNotServe_EndsWithoutResult(string pAction, string pType)
        {
            // An action that does not fit the database type still exits with 0, but it writes only
            // a notice and no result file.
            var run = Run("-action=" + pAction, "-databasetype=" + pType, "-resultfile=" + P("result.txt"));

            Assert.Equal(0, run.Code);
            Assert.Contains("only available for", run.Output);
            Assert.False(File.Exists(P("result.txt")));
        }

        [Theory]
        [InlineData("Only one action may be given.", "-action=CheckVersion", "-action=UpgradeSchema")]
        [InlineData("The option -action is required.", "-databasetype=SQLite")]
        [InlineData("\"Bogus\" is not a valid value for -action.", "-action=Bogus")]
        [InlineData("The command line could not be read", "-databasetype=SQLite", "-action")]
        public void CommandLineError_ExitsWithUsage(string pMessage, params string[] pArgs)
        {
            // Every one of these command-line errors exits with 3 and prints the usage text along
            // with the message.
            var run = Run(pArgs);

            Assert.Equal(3, run.Code);
            Assert.Contains(pMessage, run.Output);
            Assert.Contains("Usage: DBUtility.dll -action=<action>", run.Output);
        }

        [Fact]
        public void OptionsFile_SuppliesOptions()
        {
            string db = MakeDatabase("CREATE TABLE Site (ID INTEGER PRIMARY KEY)");
            // The options file mixes a "#" comment, spaces around "=", and ":" as a separator, and
            // all three forms must be read.
            File.WriteAllText(P("options.properties"), "# DBUtility options\ndatabasetype = SQLite\nsqlitefilepath=" + db + "\nresultfile:" + P("result.txt") + "\n");

            var run = Run("-action=CheckVersion", "-optionsfile=" + P("options.properties"));

            Assert.Equal(0, run.Code);
            Assert.Contains("DatabaseState=2", File.ReadAllLines(P("result.txt")));
        }

        [Fact]
        public void OptionsFile_ThatCannotBeParsed_IsACommandLineError()
        {
            File.WriteAllText(P("options.properties"), "databasetype=\\u00G1\n");

            var run = Run("-action=CheckVersion", "-optionsfile=" + P("options.properties"));

            Assert.Equal(3, run.Code);
            Assert.Contains("Failed to load the options file", run.Output);
        }

        [Fact]
        public void UpgradeSchema_RefusesEmptyDatabase()
        {
            string db = P("test.db");
            // A zero-byte file is refused with exit code 2, and no SchemaVersion table is created
            // in it.
            File.WriteAllBytes(db, new byte[0]);

            var run = Run("-action=UpgradeSchema", "-databasetype=SQLite", "-sqlitefilepath=" + db, "-scriptdir=" + ScriptsDir);

            Assert.Equal(2, run.Code);
            Assert.Equal(0L, Query(db, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'SchemaVersion'"));
        }

        [Fact]
        public void NewerDatabase_IsReportedAndNotUpgraded()
        {
            string db = MakeDatabase("CREATE TABLE SchemaVersion (Version TEXT NOT NULL); INSERT INTO SchemaVersion VALUES ('2.0.0.0')");

            var check = Run("-action=CheckVersion", "-databasetype=SQLite", "-sqlitefilepath=" + db, "-resultfile=" + P("result.txt"));
            var upgrade = Run("-action=UpgradeSchema", "-databasetype=SQLite", "-sqlitefilepath=" + db, "-scriptdir=" + ScriptsDir);

            Assert.Equal(0, check.Code);
            Assert.Contains("DatabaseState=4", File.ReadAllLines(P("result.txt")));
            Assert.Equal(2, upgrade.Code);
            Assert.Equal("2.0.0.0", Query(db, "SELECT group_concat(Version) FROM SchemaVersion"));
        }

        [Theory]
        [InlineData("\"70000\" is not a valid value for -port", "-port=70000", "-username=sa")]
        [InlineData("\"4000\" is not a valid value for -connectiontimeout", "-connectiontimeout=4000", "-username=sa")]
        [InlineData("The option -username is required.")]
        public void SQLServerOptionError_ExitsBeforeConnecting(string pMessage, params string[] pArgs)
        {
            // The fixed options come first and the extra arguments after them. The last case adds
            // nothing, so -username is missing. Each case must fail before any connection is
            // tried.
            var run = Run(new[] { "-action=CheckVersion", "-databasetype=SQLServer", "-servername=127.0.0.1", "-authenticationtype=SQLServer", "-errorfile=" + P("error.txt") }.Concat(pArgs).ToArray());

            Assert.Equal(3, run.Code);
            Assert.StartsWith(pMessage, File.ReadAllText(P("error.txt")));
            Assert.DoesNotContain("Connecting to database", run.Output);
        }

        [Fact]
        public void SQLServerOnClosedPort_FailsToConnect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Binding to port 0 and then stopping gives a port that is free, so nothing is
            // expected to answer the connection on it.
            listener.Stop();

            var run = Run("-action=CheckVersion", "-databasetype=SQLServer", "-servername=127.0.0.1", "-port=" + port,
                "-authenticationtype=SQLServer", "-username=sa", "-password=secret", "-connectiontimeout=2");

            Assert.Equal(4, run.Code);
            // The connection details in the output show the password masked.
            Assert.Contains("Password=********", run.Output);
        }

        [Fact]
        public void UpgradeProcessor_WalksTheChainToTheRequiredVersionAndRefusesAVersionWithoutPath()
        {
            var processor = new UpgradeProcessor();
            var steps = new[] { "0.0.0.0", "1.0.0.0", "2.0.0.0", "3.0.0.0", "4.0.0.0", "5.0.0.0", "6.0.0.0", "7.0.0.0", "7.1.0.0", "8.0.0.0", "9.0.0.0",
                "9.1.0.0", "9.2.0.0", "10.0.0.0", "11.0.0.0", "11.1.0.0", "12.0.0.0", "12.1.0.0" }
                .Concat(Enumerable.Range(13, 10).Select(v => v + ".0.0.0")).ToArray();
            for (int i = 0; i + 1 < steps.Length; i++)
            {
                // Each generated file ends with a GO line after its statement.
                File.WriteAllText(P("upgrade_" + steps[i] + "-" + steps[i + 1] + ".sql"), "INSERT INTO Steps VALUES ('" + steps[i + 1] + "') -- step\nGO\n");
            }
            string db = MakeDatabase("CREATE TABLE Steps (Version TEXT)");
            var connection = new SQLiteConnection("Data Source=" + db);
            connection.Open();
            var handler = new SQLiteDatabaseHandler();
            // This is an in-process connection to the same file, so the processor runs without the
            // command line.
            var databaseConnection = new DatabaseConnection(handler, SQLiteFactory.Instance, connection);

            // All the script folders point at _dir, where the chain of generated files lies.
            processor.Upgrade(new DefaultUpgradeEnvironment(databaseConnection, handler, DatabaseVersion.InitialVersion, processor.RequiredVersion, _dir, _dir, _dir, _dir, _dir));
            // Starting from version "1.0", the processor is expected to find no path to the
            // required version and to throw DatabaseUpgradeFailed.
            var noPath = Assert.Throws<DBUtilityException>(() => processor.Upgrade(new DefaultUpgradeEnvironment(databaseConnection, handler,
                new DatabaseVersion("1.0"), processor.RequiredVersion, _dir, _dir, _dir, _dir, _dir)));
            databaseConnection.Close();

            Assert.Equal("22.0.0.0", processor.RequiredVersion.ToString());
            Assert.Equal(27, steps.Length - 1);
            // Steps must hold every target version in chain order, which proves each file ran
            // exactly once and in sequence.
            Assert.Equal(string.Join(",", steps.Skip(1)), Query(db, "SELECT group_concat(Version) FROM Steps"));
            // The processor also records the version it reached in SchemaVersion.
            Assert.Equal("22.0.0.0", Query(db, "SELECT group_concat(Version) FROM SchemaVersion"));
            Assert.Equal(DBUtilityErrorType.DatabaseUpgradeFailed, noPath.ErrorType);
        }

        private string P(string pName)
        {
            return Path.Combine(_dir, pName);
        }

        /// <summary>
        /// The file is always test.db, and opening a connection creates it. pSql may hold several
        /// statements.
        /// </summary>
        private string MakeDatabase(string pSql)
        {
            string db = P("test.db");
            Query(db, pSql);
            return db;
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row. SQLite integers come back as
        /// long, which is why the tests compare with 0L, 1L and 5L.
        /// </summary>
        private static object Query(string pDatabase, string pSql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + pDatabase))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = pSql;
                    return command.ExecuteScalar();
                }
            }
        }

        private (int Code, string Output) Run(params string[] pArgs)
        {
            // Both standard output and standard error are redirected, so the returned output holds
            // both streams.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DBUtility.dll"));
            foreach (string arg in pArgs)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither pipe can fill up and stall the child process.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The output is standard output followed by standard error.
                return (process.ExitCode, output + error.Result);
            }
        }

        private static string FindScriptsDir()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // The loop climbs parent folders until it finds one that contains
            // 005_DBUtility/scripts.
            while (!Directory.Exists(Path.Combine(dir.FullName, "005_DBUtility", "scripts")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "005_DBUtility", "scripts");
        }
    }
}
