/*
 * Generic envelope that pairs a server payload of type T with the server's ErrorInfo, mapped to
 * the JSON keys "ErrorInfo" and "Response".
 */
using Newtonsoft.Json;

namespace OutlookAddIn.Service.DTO.Common
{
    public class EftApiResult<T>
    {
        #region Properties

        [JsonProperty("ErrorInfo")]
        public ErrorInfo ErrorInfo { get; set; }

        [JsonProperty("Response")]
        public T Response { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Both constructors leave ErrorInfo null, so null means no error block was supplied.
        /// </summary>
        public EftApiResult()
        {
            ErrorInfo = null;
            Response = default(T);
        }

        public EftApiResult(T response)
        {
            ErrorInfo = null;
            Response = response;
        }

        #endregion
    }
}
