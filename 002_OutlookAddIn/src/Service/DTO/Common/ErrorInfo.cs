/*
 * Describes a server-side error as a numeric result code, a message and the items the error
 * applies to, with helpers that test for an error and render it as one line for logs.
 */
using System.Linq;
using Newtonsoft.Json;

namespace OutlookAddIn.Service.DTO.Common
{
    public class ErrorInfo
    {
        #region Properties

        [JsonProperty("ResultCode")]
        public int ResultCode { get; set; }

        [JsonProperty("ResultMessage")]
        public string ResultMessage { get; set; }

        [JsonProperty("ErrorItems")]
        public string[] ErrorItems { get; set; }

        #endregion

        #region Constructors

        public ErrorInfo()
        {
            ResultCode   = 0;
            ResultMessage = string.Empty;
            ErrorItems   = new string[] {};
        }

        #endregion

        #region Methods

        /// <summary>
        /// Counts as an error when the code is nonzero or the message has visible text; code 0 with
        /// a message of "  " gives false.
        /// </summary>
        public bool ContainsError()
        {
            return ResultCode != 0 || !string.IsNullOrWhiteSpace(ResultMessage);
        }

        /// <summary>
        /// True only when every item contains '@'. A null or empty array gives false, and three
        /// items with one lacking '@' also give false.
        /// </summary>
        public bool ErrorItemsContainEmails()
        {
            if (ErrorItems == null || ErrorItems.Length == 0)
            {
                return false;
            }

            return ErrorItems.Where(e => e.Contains('@')).Count() == ErrorItems.Count();
        }
        #endregion

        /// <summary>
        /// Items are joined with ';', so {"a","b"} prints as "a;b"; a null or empty array prints as
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            string errorItemsString = string.Empty;

            if (ErrorItems != null && ErrorItems.Any())
            {
                errorItemsString = string.Join(";", ErrorItems);
            }

            return string.Format("Server result code: {0}, Server result message: {1}, Error Items: {2}", ResultCode, ResultMessage, errorItemsString);
        }

    }
}
