using System;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace DBUtility {
    /// <summary>
    /// The log to be used for SQL commands</summary>
    public static class ScriptLog {
        /// <summary>
        /// Uses the same name as ScriptLogName, so both refer to the one log4net logger.
        /// </summary>
        private static readonly ILog ScriptLogger = LogManager.GetLogger(ScriptLogName);
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ScriptLog));

        private const string ScriptLogName = "SCRIPT_LOG";
        private const string AppenderName = "dbutility-script-appender";
        private const string FileLayoutPattern = "%message%newline";
        private static bool _initialized;

        #region Properties

        /// <summary>
        /// The script to produce that can then be run even if the upgrader couldn't complete</summary>
        public static ILog Log {
            get {
                return ScriptLogger;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Resets log to new cleared file</summary>
        /// <param name="pFileName"></param>
        public static void Initialize(string pFileName) {
            if (pFileName == null) {
                Logger.Error("pFileName == null");
                return;
            }

            // Only the first call attaches an appender; later calls with a different file name are
            // ignored and the script keeps going to the first file.
            if (_initialized) {
                Logger.Debug("ScriptLog.Initialize(): Upgrade preview log has already been initialized...");
                return;
            }

            _initialized = true;

            Hierarchy hierarchy = (Hierarchy) LogManager.GetRepository();

            FileAppender appender = new FileAppender {
                Name = AppenderName,
                Layout = new PatternLayout(FileLayoutPattern),
                Threshold = hierarchy.LevelMap["ALL"],
                AppendToFile = false,
                File = pFileName
            };

            // log4net requires this after setting properties or the file is never opened.
            appender.ActivateOptions();

            // adding an appender directly to a logger in v1.2.9 does not damage log level
            // but does not participate in hierarchical appender updates
            ((Logger)ScriptLogger.Logger).AddAppender(appender);
        }

        public static void Comment(string pComment) {
            if (String.IsNullOrEmpty(pComment)) {
                ScriptLogger.Info("--");
                return;
            }

            // Splitting on CR and LF separately with empty entries removed drops blank lines, so
            // "a\r\n\r\nb" gives two comment lines.
            char[] newline = new char[] {(char) 13, (char) 10};
            string[] lines = pComment.Split(newline, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines) {
                ScriptLogger.Info("-- " + line);
            }
        }

        public static void Statement(string pStatement) {
            ScriptLogger.Info(pStatement);
        }

        #endregion Public Methods
    }
}
