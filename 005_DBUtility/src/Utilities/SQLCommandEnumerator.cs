using System;
using System.Collections;
using System.IO;

namespace DBUtility.Utilities {
    /// <summary>
    /// Enumerates SQL statements in a SQL script file</summary>
    class SQLCommandEnumerator : IEnumerator {
        private readonly StreamReader _sqlFile;
        private readonly bool _stripComments;

        /// <summary>
        /// Constructs an enumerator for SQL commands in a file</summary>
        /// <param name="pSqlFile">SQL script file</param>
        /// <param name="pStripComments">whether to strip comments in the emitted SQL</param>
        public SQLCommandEnumerator(StreamReader pSqlFile, bool pStripComments) {
            _stripComments = pStripComments;
            _sqlFile = pSqlFile;
        }

        object IEnumerator.Current {
            get {
                return Current;
            }
        }

        #region Properties

        public string Current {
            get;
            private set;
        }

        #endregion Properties

        #region Public Methods

        public bool MoveNext() {
            // Reset to empty so the end-of-file result depends only on lines read in this call.
            Current = String.Empty;
            string line;
            while ((line = _sqlFile.ReadLine()) != null) {
                if (_stripComments) {
                    line = RemoveComment(line);
                }

                string trimmedLine = line.Trim();

                if (String.IsNullOrEmpty(trimmedLine)) {
                    continue;     // skip empty lines
                }

                // The separator must be alone on its line and GO is matched case-sensitively, so
                // "go" or "GO;" stay part of the statement.
                if ((trimmedLine == "/") || (trimmedLine == "GO")) {
                    if (String.IsNullOrEmpty(Current)) {
                        continue;     // skip a separator with no statement before it
                    }
                    break;    // interpret lone slash or GO as end of command
                }

                if (!String.IsNullOrEmpty(Current)) {
                    Current += Environment.NewLine;
                }

                Current += line.TrimEnd();
            }

            // A trailing separator followed only by blank lines ends enumeration, since an empty
            // statement counts as end.
            return (!String.IsNullOrEmpty(Current));
        }

        public void Reset() {
            Current = null;
            // Rewinds the shared stream and clears the reader's buffer, which would otherwise
            // still return already-read text.
            _sqlFile.BaseStream.Position = 0;
            _sqlFile.DiscardBufferedData();
        }

        #endregion Public Methods

        #region Private Methods

        private static string RemoveComment(string pLine) {
            // Any "--" counts, including one inside a string literal, which cuts the line short.
            int commentStart = pLine.IndexOf("--", StringComparison.OrdinalIgnoreCase);
            if (commentStart == 0) {
                return string.Empty;
            }

            if (commentStart != -1) {
                pLine = pLine.Substring(0, commentStart);
            }

            return pLine;
        }

        #endregion Private Methods
    }
}
