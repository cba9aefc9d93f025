namespace OutlookAddIn.Settings
{
    /// <summary>
    /// Paired with an integer Expiration; IMMEDIATELY is 0.
    /// </summary>
    public enum EXPIRATION_UNIT
    {
        IMMEDIATELY = 0,
        DAY,
        WEEK,
        MONTH,
        YEAR,
        MAX_ALLOWED,
        /// <summary>
        /// Links that never expire.
        /// </summary>
        FOREVER
    }
}
