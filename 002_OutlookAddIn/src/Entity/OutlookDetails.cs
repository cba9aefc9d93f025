/*
 * Converts an application version string into its major number or a release display name.
 */
namespace OutlookAddIn.Entity
{
    public static class OutlookDetails
    {
        private const string PRODUCT_NAME = "Outlook";

        /// <summary>
        /// Reads the text before the first dot: "16.0.1" gives 16, while "" or "abc.1" gives -1; a
        /// null argument throws.
        /// </summary>
        public static int GetMajorVersion(string pVersion)
        {
            int numericVersion = 0;
            string[] tokens = pVersion.Split('.');
            if ((tokens.Length > 0) && (int.TryParse(tokens[0], out numericVersion)))
            {
                return numericVersion;
            }

            return -1;
        }

        public static string GetDisplayVersion(string pVersion)
        {
            // Prefixes include the dot, so "160.0" matches none of them; "13." is not listed and
            // also returns "unknown".
            if (pVersion.StartsWith("16."))
            {
                return $"{PRODUCT_NAME} 2016";
            }
            if (pVersion.StartsWith("15."))
            {
                return $"{PRODUCT_NAME} 2013";
            }
            if (pVersion.StartsWith("14."))
            {
                return $"{PRODUCT_NAME} 2010";
            }
            if (pVersion.StartsWith("12."))
            {
                return $"{PRODUCT_NAME} 2007";
            }
            if (pVersion.StartsWith("11."))
            {
                return $"{PRODUCT_NAME} 2003";
            }

            return "unknown";
        }
    }
}
