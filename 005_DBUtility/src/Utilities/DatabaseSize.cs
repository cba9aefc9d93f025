using System;
using System.Globalization;
using log4net;

namespace DBUtility.Utilities {
    /// <summary>
    /// Holds basic database size information -- size and unit</summary>
    public class DatabaseSize {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseSize));

        /// <summary>
        /// Constructs an empty DatabaseSize object.</summary>
        public DatabaseSize() {
            this.SizeInBytes = Decimal.Zero;
        }

        /// <summary>
        /// Constructs a DatabaseSize object.</summary>
        /// <param name="pSizeInBytes">Size in bytes.</param>
        public DatabaseSize(decimal pSizeInBytes) {
            this.SizeInBytes = pSizeInBytes;
        }

        /// <summary>
        /// Gets size in bytes, i.e.: ex: 1078927 bytes, 1.08 MB</summary>
        public decimal SizeInBytes {
            get;
            private set;
        }

        /// <summary>
        /// Parses database size</summary>
        /// <param name="pSize">string with database size</param>
        /// <returns>most likely database size based on string</returns>
        public static DatabaseSize ParseDatabaseSize(string pSize) {
            Logger.Debug("AbstractDatabaseHandler.ParseDatabaseSize(): pSize: " + pSize);
            if (String.IsNullOrEmpty(pSize)) {
                Logger.Warn("Unable to parse database size because the provided string is empty.");
                return null;
            }

            string trimmedSize = pSize.Trim();

            // The text after the last space is taken as the unit, e.g. "1.5 MB" gives amount "1.5"
            // and unit "MB"; with no space the whole string is the amount and the unit defaults to
            // bytes.
            int unitBegin = trimmedSize.LastIndexOf(" ", StringComparison.OrdinalIgnoreCase);
            Logger.Debug("AbstractDatabaseHandler.ParseDatabaseSize(): Last index of space: " + unitBegin);
            unitBegin = (unitBegin < 0 ? trimmedSize.Length : unitBegin);
            Logger.Debug("AbstractDatabaseHandler.ParseDatabaseSize(): Resolved index: " + unitBegin);

            string numericalSizeAsString = trimmedSize.Substring(0, unitBegin).Trim();
            Logger.Debug("AbstractDatabaseHandler.ParseDatabaseSize(): Amount: " + numericalSizeAsString);

            string unit = trimmedSize.Substring(unitBegin, trimmedSize.Length - unitBegin).Trim().ToUpper(CultureInfo.InvariantCulture);
            Logger.Debug("AbstractDatabaseHandler.ParseDatabaseSize(): Unit: " + unit);

            decimal numericalSize;
            // Parses with the current culture, so a decimal comma or point is read according to
            // the machine's settings.
            if (!decimal.TryParse(numericalSizeAsString, out numericalSize)) {
                Logger.WarnFormat("Failed to convert value \"{0}\" to a number.", numericalSizeAsString);
                return null;
            }

            if (numericalSize < 0) {
                Logger.WarnFormat("Encountered a negative size \"{0}\".", numericalSizeAsString);
                return null;
            }

            // Only the first letter of the unit counts, so "MB", "MiB" and "M" all mean 2^20.
            char prefix = (unit.Length >= 1 ? unit.ToCharArray()[0] : 'B');
            const string PREFIX_UNITS = "BKMGTPEZY";	// can't imagine support for YB yet, but to encounter one would be cool

            // we're not expecting a database to function with anything bigger than 1024 YB
            unitBegin = PREFIX_UNITS.IndexOf(prefix);
            if (unitBegin < 0) {
                Logger.WarnFormat("Encountered unrecognized prefix \"{0}\" while processing database size \"{1}\"", prefix, pSize);
                return null;
            }

            // Binary multiples: index 2 for M gives 2^20, so "1.5 MB" becomes 1572864 bytes.
            decimal multiplier = Pow(2, unitBegin * 10);
            return new DatabaseSize(numericalSize * multiplier);
        }

        /// <summary>
        /// Converts size to keep it under 1024 but preserving scale, i.e.: 1024 bytes -> 1 KB</summary>
        /// <returns>converted size and unit string</returns>
        public override string ToString() {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            decimal size = this.SizeInBytes;
            int i = 0;
            // Stops at the last unit, so sizes beyond 1024 YB are shown as a large YB figure
            // instead of running past the array.
            for (; i < units.Length - 1; i++) {
                // Example: 1078927 bytes divides once to about 1053.6 and again to 1.03, shown as
                // "1.03 MB".
                if (size < 1024) {
                    break;
                }

                size /= 1024;
            }

            return String.Format(CultureInfo.CurrentCulture, @"{0:0.00} {1}", size, units[i]);
        }

        /// <summary>
        /// Integer exponents only; a non-zero exponent below one still returns the base.
        /// </summary>
        private static decimal Pow(decimal pBase, decimal pExponent) {
            if (pExponent == Decimal.Zero) {
                return Decimal.One;
            }

            decimal result = pBase;
            decimal counter = Decimal.One;
            while (counter < pExponent) {
                result *= pBase;
                counter += Decimal.One;
            }

            return result;
        }
    }
}
