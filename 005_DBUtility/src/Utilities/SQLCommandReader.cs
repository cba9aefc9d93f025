/*
 * Opens a SQL script as text and hands out SQLCommandEnumerator instances that split it into
 * statements. Every enumerator shares the single StreamReader, so a second enumeration continues
 * from where the previous one stopped unless Reset rewinds it.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using DBUtility.Resources;

namespace DBUtility.Utilities {
    /// <summary>
    /// Reads commands from a SQL file, including commands split across multiple lines
    /// </summary>
    class SQLCommandReader : IDisposable, IEnumerable {
        private readonly StreamReader _sqlFile;
        private readonly bool _stripComments;

        public SQLCommandReader(string pFilename, bool pStripComments) {
            _stripComments = pStripComments;
            if (File.Exists(pFilename)) {
                _sqlFile = File.OpenText(pFilename);
            }
            else {
                // The check happens before opening, so a missing file fails in the constructor
                // rather than on first read.
                throw new FileNotFoundException(String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.FileNotFoundErrorMessage, pFilename));
            }
        }

        public void Dispose() {
            _sqlFile.Dispose();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        /// <summary>
        /// A new enumerator is returned each call, but it reads from this reader's position.
        /// </summary>
        public SQLCommandEnumerator GetEnumerator() {
            return new SQLCommandEnumerator(_sqlFile, _stripComments);
        }
    }
}
