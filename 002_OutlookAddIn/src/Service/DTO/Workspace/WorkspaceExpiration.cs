/*
 * Expresses a workspace lifetime as a count plus a unit, converting between the add-in's
 * EXPIRATION_UNIT enum and the lowercase unit strings sent as "timeUnit".
 */
using Newtonsoft.Json;
using OutlookAddIn.Settings;

namespace OutlookAddIn.Service.DTO.Workspace
{
    public class WorkspaceExpiration
    {
        private const string TIME_UNIT_DAY = "day";
        private const string TIME_UNIT_WEEK = "week";
        private const string TIME_UNIT_MONTH = "month";
        private const string TIME_UNIT_YEAR = "year";

        [JsonProperty("timeUnit")]
        public string TimeUnit { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }

        public WorkspaceExpiration()
        {
            TimeUnit = string.Empty;
            Value = 0;
        }

        /// <summary>
        /// Example: (MONTH, 3) yields TimeUnit "month" and Value 3.
        /// </summary>
        public WorkspaceExpiration(EXPIRATION_UNIT pExpirationUnit, int pValue)
        {
            TimeUnit = GetTimeUnit(pExpirationUnit);
            Value = pValue;
        }

        /// <summary>
        /// Any enum value outside the four listed cases falls back to "day".
        /// </summary>
        private string GetTimeUnit(EXPIRATION_UNIT pExpirationUnit)
        {
            switch (pExpirationUnit)
            {
                case EXPIRATION_UNIT.DAY:
                    return TIME_UNIT_DAY;
                case EXPIRATION_UNIT.WEEK:
                    return TIME_UNIT_WEEK;
                case EXPIRATION_UNIT.MONTH:
                    return TIME_UNIT_MONTH;
                case EXPIRATION_UNIT.YEAR:
                    return TIME_UNIT_YEAR;
            }

            return TIME_UNIT_DAY;
        }

        /// <summary>
        /// Matches on the lowercased TimeUnit, so "Week" maps to WEEK. An empty or unknown unit, as
        /// left by the default constructor, maps to DAY, and the four listed units round-trip
        /// through both conversions unchanged.
        /// </summary>
        public EXPIRATION_UNIT GetExpirationUnit()
        {
            switch (TimeUnit.ToLower())
            {
                case TIME_UNIT_DAY:
                    return EXPIRATION_UNIT.DAY;
                case TIME_UNIT_WEEK:
                    return EXPIRATION_UNIT.WEEK;
                case TIME_UNIT_MONTH:
                    return EXPIRATION_UNIT.MONTH;
                case TIME_UNIT_YEAR:
                    return EXPIRATION_UNIT.YEAR;
            }

            return EXPIRATION_UNIT.DAY;
        }
    }
}
