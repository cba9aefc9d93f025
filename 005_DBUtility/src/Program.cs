using System.Data.Common;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;

namespace DBUtility {
    /// <summary>
    /// Main DBUtility for EFT database operations</summary>
    class Program {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Entry point for the program when running as a console application.
        /// </summary>
        /// <param name="pArgs">Command-line arguments.</param>
        static int Main(string[] pArgs) {
            // .NET keeps no machine-wide provider list, so the providers are registered under the
            // invariant names that the database properties ask for.
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", System.Data.SqlClient.SqlClientFactory.Instance);
            DbProviderFactories.RegisterFactory("Oracle.DataAccess.Client", Oracle.ManagedDataAccess.Client.OracleClientFactory.Instance);
            DBUtility dbUtility = new DBUtility();
            // Process reports failures as an error type rather than by throwing, so the numeric
            // value of that enum becomes the process exit code.
            DBUtilityErrorType eftErrorType = dbUtility.Process(pArgs);

            Logger.DebugFormat(DBUtilityStrings.ProgramExitMessage, eftErrorType, (int) eftErrorType);
            // Callers such as installers read this code, so the DBUtilityErrorType values must
            // stay stable.
            return (int) eftErrorType;
        }
    }
}
