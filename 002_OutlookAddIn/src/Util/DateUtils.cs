using OutlookAddIn.Settings;
using System;

namespace OutlookAddIn.Util {
    /// <summary>
    /// Converts link expirations between units and seconds, and formats workspace expiry times. A
    /// month counts as 30 days and a year as 365 days.
    /// </summary>
    public static class DateUtils {
        private const long SECONDS_PER_DAY = 86400;
        private const long SECONDS_PER_WEEK = 7 * SECONDS_PER_DAY;
        private const long SECONDS_PER_MONTH = 30 * SECONDS_PER_DAY;
        private const long SECONDS_PER_YEAR = 365 * SECONDS_PER_DAY;

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Example: WEEK, 2 gives 1209600. Units without a fixed length (IMMEDIATELY, MAX_ALLOWED,
        /// FOREVER) give 0.
        /// </summary>
        public static long ConvertExpirationToSeconds(EXPIRATION_UNIT pUnit, int pValue) {
            switch (pUnit) {
                case EXPIRATION_UNIT.DAY:
                    return pValue * SECONDS_PER_DAY;
                case EXPIRATION_UNIT.WEEK:
                    return pValue * SECONDS_PER_WEEK;
                case EXPIRATION_UNIT.MONTH:
                    return pValue * SECONDS_PER_MONTH;
                case EXPIRATION_UNIT.YEAR:
                    return pValue * SECONDS_PER_YEAR;
            }

            return 0;
        }

        /// <summary>
        /// The largest unit of which at least one whole fits into the given seconds, e.g. 10 days
        /// give WEEK; less than a day gives IMMEDIATELY.
        /// </summary>
        public static EXPIRATION_UNIT GetMaxUnitFromSeconds(double pSeconds) {
            if (pSeconds >= SECONDS_PER_YEAR) {
                return EXPIRATION_UNIT.YEAR;
            }
            if (pSeconds >= SECONDS_PER_MONTH) {
                return EXPIRATION_UNIT.MONTH;
            }
            if (pSeconds >= SECONDS_PER_WEEK) {
                return EXPIRATION_UNIT.WEEK;
            }
            if (pSeconds >= SECONDS_PER_DAY) {
                return EXPIRATION_UNIT.DAY;
            }

            return EXPIRATION_UNIT.IMMEDIATELY;
        }

        /// <summary>
        /// The plural unit name shown beside a count, e.g. "Days"; units without a length give an
        /// empty string.
        /// </summary>
        public static string ConvertExpirationToReadable(EXPIRATION_UNIT pUnit) {
            switch (pUnit) {
                case EXPIRATION_UNIT.DAY:
                    return "Days";
                case EXPIRATION_UNIT.WEEK:
                    return "Weeks";
                case EXPIRATION_UNIT.MONTH:
                    return "Months";
                case EXPIRATION_UNIT.YEAR:
                    return "Years";
            }

            return string.Empty;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC, as the server sends them, to a UTC date and time.
        /// </summary>
        public static DateTime ConvertFromUnixTimestampToUtc(double pTimestamp) {
            return UnixEpoch.AddSeconds(pTimestamp);
        }

        /// <summary>
        /// Example: 2024-03-05 14:07 UTC.
        /// </summary>
        public static string FormatUtcDateTime(DateTime pUtcDateTime) {
            return string.Format("{0:yyyy-MM-dd HH:mm} UTC", pUtcDateTime);
        }
    }
}
