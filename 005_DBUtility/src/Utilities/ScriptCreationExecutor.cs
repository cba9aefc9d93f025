using System;
using System.Globalization;
using System.IO;
using DBUtility.DatabaseHandler;
using DBUtility.Resources;
using log4net;

namespace DBUtility.Utilities {
    /// <summary>
    /// Executes a SQL file, writing all the conversions to an output file</summary>
    class ScriptCreationExecutor : IDisposable {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ScriptCreationExecutor));

        private readonly StreamWriter _outFileStream;
        private readonly IDatabaseHandler _databaseHandler;

        /// <summary>
        /// Creates the executor that writes the converted statements to pOutFileName</summary>
        /// <param name="pOutFileName"></param>
        /// <param name="pDatabaseHandler"></param>
        public ScriptCreationExecutor(string pOutFileName, IDatabaseHandler pDatabaseHandler) {
            // The writer overwrites any existing file and holds it open until Dispose, so the
            // executor must be disposed to flush output.
            _outFileStream = new StreamWriter(pOutFileName);
            _databaseHandler = pDatabaseHandler;
        }

        /// <summary>
        /// Executes a SQL file toward a database</summary>
        /// <param name="pFilename">SQL file to source into a database</param>
        public void ExecuteSqlFile(string pFilename) {
            Logger.Info(string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.ExecutingSQLFromFileMessage, pFilename));

            // Comments are kept so they reach the generated script unchanged.
            using (SQLCommandReader reader = new SQLCommandReader(pFilename, false)) {
                foreach (string statement in reader) {
                    Logger.Debug("ScriptCreationExecutor.ExecuteSQLFile(): Executing statement: " + Environment.NewLine + statement + ".");
                    // Each statement is rewritten by the database handler for the target database
                    // before writing; nothing is run against a database here.
                    _outFileStream.WriteLine(_databaseHandler.FormatStatementForScript(statement));
                }
            }
        }

        public void Dispose() {
            _outFileStream.Dispose();
        }
    }
}
