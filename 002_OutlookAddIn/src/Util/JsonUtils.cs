/*
 * Re-indents a JSON string with Json.NET for display; if parsing fails, it logs the error along
 * with the input and returns the input unchanged.
 */
using Newtonsoft.Json;
using OutlookAddIn.Log;
using System;
using System.IO;

namespace OutlookAddIn.Util {
    public static class JsonUtils {
        public static string GetFormattedJson(string pJson) {
            try {
                using (StringReader stringReader = new StringReader(pJson)) {
                    using (StringWriter stringWriter = new StringWriter()) {
                        JsonTextReader jsonTextReader = new JsonTextReader(stringReader);
                        JsonTextWriter jsonTextWriter = new JsonTextWriter(stringWriter) { Formatting = Newtonsoft.Json.Formatting.Indented };
                        // WriteToken copies the reader's first token together with all its
                        // children, so the output is that value laid out with indentation.
                        jsonTextWriter.WriteToken(jsonTextReader);

                        return stringWriter.ToString();
                    }
                }
            }
            catch (Exception e) {
                Logger.Log.Error(string.Format("Could not pretty print JSON: {0}", pJson), e);
            }

            return pJson;
        }
    }
}
