/*
 * Carries the outcome of an HTTP call: either a typed response or a list of failure texts,
 * together with the status code and an optional exception or server error info. Success depends
 * only on whether a failure detail was added. Constructors that add a detail mark the result as
 * failed, while the default and response constructors mark it as successful.
 */
using OutlookAddIn.Service.DTO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace OutlookAddIn.Service
{
    public class HttpServiceResult<T>
    {
        public T Response { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public Exception ErrorException { get; set; }
        public List<string> FailureDetails { get; set; }
        public ErrorInfo EftErrorInfo { get; set; }
        /// <summary>
        /// True exactly when FailureDetails is empty; a non-2xx status code on its own does not
        /// make this false.
        /// </summary>
        public bool Success => FailureDetails.Any() == false;
        public string AllFailureDetails => ConcatenateDetails(FailureDetails);

        public HttpServiceResult()
        {
            Response = default(T);
            StatusCode = default(HttpStatusCode);
            ErrorException = null;
            EftErrorInfo = null;
            FailureDetails = new List<string>();
        }

        public HttpServiceResult(string pFailureDetail, HttpStatusCode pStatusCode) : this()
        {
            FailureDetails.Add(pFailureDetail);
            StatusCode = pStatusCode;
        }

        /// <summary>
        /// Keeps the server's error info and also adds its ToString text as a failure detail, which
        /// makes Success false.
        /// </summary>
        public HttpServiceResult(ErrorInfo pErrorInfo, HttpStatusCode pStatusCode) : this()
        {
            EftErrorInfo = pErrorInfo;
            FailureDetails.Add(pErrorInfo.ToString());
            StatusCode = pStatusCode;
        }

        public HttpServiceResult(T pResponse, HttpStatusCode pStatusCode) : this()
        {
            Response = pResponse;
            StatusCode = pStatusCode;
        }

        public HttpServiceResult(string pFailureDetail, HttpStatusCode pStatusCode, Exception pErrorException) : this()
        {
            FailureDetails.Add(pFailureDetail);
            StatusCode = pStatusCode;
            ErrorException = pErrorException;
        }

        /// <summary>
        /// Only connect failures, closed connections and timeouts count as worth retrying; any
        /// other exception, or no exception at all, gives false.
        /// </summary>
        public bool IsRecoverable()
        {
            if (ErrorException is WebException)
            {
                var webEx = ErrorException as WebException;
                return webEx.Status == WebExceptionStatus.ConnectFailure || webEx.Status == WebExceptionStatus.ConnectionClosed || webEx.Status == WebExceptionStatus.Timeout;
            }

            return false;
        }

        /// <summary>
        /// Joins the details with single spaces, so ["a", "b"] gives "a b".
        /// </summary>
        private string ConcatenateDetails(List<string> pList)
        {
            if (!pList.Any())
            {
                return string.Empty;
            }

            return string.Join(" ", pList);
        }
    }
}
