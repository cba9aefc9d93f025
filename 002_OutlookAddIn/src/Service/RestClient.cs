/*
 * Sends JSON requests and PUT file uploads over HttpWebRequest and wraps each outcome in an
 * HttpServiceResult. ExecuteRequest sets up the request with SetCommonRequestParams, writes the
 * serialized input, and reads the reply through ReadFromResponseStream. That method expects an
 * EftApiResult envelope and turns its error info or a missing body into a failed result.
 * UploadPackage walks the files not yet uploaded, streams each one with UploadFile, and marks and
 * serializes the package after each success, so a later call resumes with the remaining files.
 * Most exceptions are caught and returned as failed results that carry the exception.
 */
using Newtonsoft.Json;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using OutlookAddIn.Service.DTO.Common;
using OutlookAddIn.Util;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Encoding = System.Text.Encoding;

namespace OutlookAddIn.Service
{
    public class RestClient<TRequest, TResponse>
    {
        /// <summary>
        /// Each timeout is 60 seconds. The request timeout covers the request and its request
        /// stream, and the response timeout covers the wait for an upload's response.
        /// </summary>
        private const int RequestTimeoutInMilliseconds = 60000;
        private const int ResponseTimeoutInMilliseconds = 60000;
        /// <summary>
        /// Upload copy buffer of 1,048,576 bytes (1 MiB), so a 2.5 MiB file goes out in writes of
        /// 1, 1 and 0.5 MiB.
        /// </summary>
        private const int BUFFER_SIZE = 1048576;

        private readonly IConnectionParams _connectionParams;

        public RestClient(IConnectionParams pConnectionParams)
        {
            _connectionParams = pConnectionParams;
        }

        /// <summary>
        /// Accept asks for JSON because the reply is parsed as an EftApiResult envelope. The input
        /// is written inside the try, so serialization or stream errors also become failed results.
        /// </summary>
        public HttpServiceResult<TResponse> ExecuteRequest(Uri pUri, HttpMethod pMethod, TRequest pInput)
        {
            var httpRequest = (HttpWebRequest)WebRequest.Create(pUri);
            SetCommonRequestParams(httpRequest, pUri);
            httpRequest.Method = pMethod.ToString();
            httpRequest.Accept = "application/json";

            try
            {
                WriteObjectToRequestStream(httpRequest, pInput);
                using (var httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                    return ReadFromResponseStream(httpRequest, httpResponse);
            }
            catch (WebException webEx)
            {
                // An error status raises a WebException, but the server may still have sent a JSON
                // envelope. In that case it is parsed like a normal reply so that its error info
                // reaches the caller.
                using (var httpResponse = webEx.Response as HttpWebResponse)
                {
                if (httpResponse != null && httpResponse.ContentType.IsJsonBody())
                {
                    return ReadFromResponseStream(httpRequest, httpResponse);
                }

                // When there is no HTTP response, such as a refused connection, the status becomes
                // 0; callers can then check IsRecoverable on the result.
                var httpStatusCode =  (HttpStatusCode) (httpResponse != null ? (int) httpResponse.StatusCode : 0);

                httpResponse.LogResponse(string.Empty);
                HttpUtils.LogError(pUri, pMethod.ToString(), httpStatusCode, webEx.Message); 
                return new HttpServiceResult<TResponse>(webEx.Message, httpStatusCode, webEx);
                }
            }
            catch (Exception ex)
            {
                // Exceptions that are not WebExceptions are reported with status code 0 and kept
                // on the result.
                HttpUtils.LogError(pUri, pMethod.ToString(), (HttpStatusCode) 0, ex.Message);
                return new HttpServiceResult<TResponse>(ex.Message, (HttpStatusCode) 0, ex);
            }
        }

        /// <summary>
        /// Skips files already flagged Uploaded and saves the package after each file, so a retry
        /// sends only what is left. The first failing file stops the loop and its result is
        /// returned. An empty or fully uploaded package gives a successful, empty result.
        /// </summary>
        public HttpServiceResult<TResponse> UploadPackage(Uri pBaseUri, IPackage pPackage)
        {
            foreach (var file in pPackage.Files.Where(f => f.Uploaded == false))
            {
                var uri = UriUtils.Combine(pBaseUri, file.Name);

                try
                {
                    var httpResult = UploadFile(uri, pPackage, file);
                    if (httpResult.Success == false) return httpResult;
                    file.Uploaded = true;
                    pPackage.Serialize();
                }
                catch (Exception ex)
                {
                    // The status comes from the WebException's response when one exists; otherwise
                    // it is 0.
                    var httpResponse = (ex as WebException)?.Response as HttpWebResponse;
                    var httpStatusCode = (HttpStatusCode)(httpResponse != null ? (int) httpResponse.StatusCode : 0);
                    HttpUtils.LogError(uri, HttpMethod.Put.Method, httpStatusCode, ex.Message);
                    return new HttpServiceResult<TResponse>(ex.Message, httpStatusCode, ex);
                }
            }

            return new HttpServiceResult<TResponse>();
        }

        /// <summary>
        /// Accepts only 2xx: 200 and 299 pass, while 199 and 300 fail.
        /// </summary>
        public bool SuccessfulStatusCode(HttpStatusCode pStatusCode)
        {
            var statusCode = (int) pStatusCode;
            return statusCode >= 200 && statusCode < 300;
        }

        private void SetCommonRequestParams(HttpWebRequest pRequest, Uri pUri)
        {
            pRequest.Timeout = RequestTimeoutInMilliseconds;
            pRequest.UserAgent = "EFT-Outlook-Addin";

            // With IWA, the current Windows user's default credentials are offered for Negotiate
            // on this URI only. Otherwise a Basic Authorization header is added directly to the
            // request.
            if (_connectionParams.AuthType == Settings.AUTH_TYPE.IWA)
            {
                var credential = (NetworkCredential)CredentialCache.DefaultCredentials;
                var credentialsCache = new CredentialCache();
                credentialsCache.Add(pUri, "Negotiate", credential);
                pRequest.Credentials = credentialsCache;
            }
            else
            {
                var usernamePassword = $"{_connectionParams.Username}:{_connectionParams.Password}";
                // Joins username and password with a colon, takes the ISO-8859-1 bytes and
                // Base64-encodes them, so "user:pw" becomes "dXNlcjpwdw==".
                var authorization = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(usernamePassword));
                pRequest.Headers.Add("Authorization", $"{"Basic"} {authorization}");
            }
        }

        private HttpServiceResult<TResponse> UploadFile(Uri pUri, IPackage pPackage, IPackageFile pPackageFile)
        {
            var httpRequest = (HttpWebRequest)WebRequest.Create(pUri);
            SetCommonRequestParams(httpRequest, pUri);
            httpRequest.Method = HttpMethod.Put.Method;
            // With write buffering off, the file streams straight out instead of being held in
            // memory, which requires ContentLength to be set to the file size first.
            httpRequest.AllowWriteStreamBuffering = false;
            httpRequest.ContentType = "application/octet-stream";
            httpRequest.ContentLength = pPackageFile.Size;

            httpRequest.LogRequest(string.Empty);
            // The whole body is written before the response is requested; GetResponseWithTimeout
            // then waits up to 60 seconds.
            WriteFileDataToRequestStream(httpRequest, pPackage, pPackageFile.Path);

            using (var httpResponse = (HttpWebResponse) httpRequest.GetResponseWithTimeout(ResponseTimeoutInMilliseconds))
            {
            // The response body is read and logged whatever the status. A non-2xx status becomes a
            // failure that names the file path.
            var data = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
            httpResponse.LogResponse(data);

            if (SuccessfulStatusCode(httpResponse.StatusCode) == false)
            {
                var failureDetail = $"Error uploading file, path: {pPackageFile.Path}";
                HttpUtils.LogError(pUri, httpRequest.Method, httpResponse.StatusCode, failureDetail);
                return new HttpServiceResult<TResponse>(failureDetail, httpResponse.StatusCode);
            }

            return new HttpServiceResult<TResponse>();
            }
        }

        /// <summary>
        /// Copies the file in BUFFER_SIZE chunks and adds each chunk's byte count to the package's
        /// progress tally, so the meter moves forward chunk by chunk. FileShare.Read lets other
        /// readers open the file at the same time.
        /// </summary>
        private void WriteFileDataToRequestStream(HttpWebRequest pRequest, IPackage pPackage, string pFilePath)
        {
            using (var stream = pRequest.GetRequestStreamWithTimeout(RequestTimeoutInMilliseconds))
            {
                using (var fs = File.Open(pFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var bytes = new byte[BUFFER_SIZE];
                    int count;

                    // Read returns 0 only at end of file, and a short read writes just count
                    // bytes.
                    while ((count = fs.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        stream.Write(bytes, 0, count);
                        pPackage.View.ProgressMeter.BytesTally.BytesTransferred += count;
                    }
                }
            }
        }

        /// <summary>
        /// With null input, no body, content type or length is set, and only the request is logged.
        /// </summary>
        private void WriteObjectToRequestStream(HttpWebRequest pRequest, TRequest pInput)
        {
            if (pInput == null)
            {
                pRequest.LogRequest(string.Empty);
                return;
            }

            var inputAsJson = JsonConvert.SerializeObject(pInput);
            // ContentLength is the number of UTF-8 bytes, not characters; "é" counts as 2.
            var byteData = Encoding.UTF8.GetBytes(inputAsJson);
            pRequest.ContentType = "application/json";
            pRequest.ContentLength = byteData.Length;
            pRequest.LogRequest(inputAsJson);

            using (var stream = pRequest.GetRequestStream())
            {
                stream.Write(byteData, 0, byteData.Length);
            }
        }

        /// <summary>
        /// Checks in this order: no envelope (missing, non-JSON or unparsable), then server error
        /// info, then a missing Response. Only when all three pass is the typed response returned
        /// with its status code.
        /// </summary>
        private HttpServiceResult<TResponse> ReadFromResponseStream(HttpWebRequest pRequest, HttpWebResponse pResponse)
        {
            var result = GetApiResultFromJson(pResponse);

            if (result == null)
            {
                const string failureDetail = "Error deserializing top-level JSON response";
                HttpUtils.LogError(pRequest.RequestUri, pRequest.Method, pResponse.StatusCode, failureDetail);
                return new HttpServiceResult<TResponse>(failureDetail, pResponse.StatusCode);
            }

            if (result.ErrorInfo != null && result.ErrorInfo.ContainsError())
            {
                var failureDetail = result.ErrorInfo.ToString();
                HttpUtils.LogError(pRequest.RequestUri, pRequest.Method, pResponse.StatusCode, failureDetail);
                return new HttpServiceResult<TResponse>(result.ErrorInfo, pResponse.StatusCode);
            }

            if (result.Response == null)
            {
                const string failureDetail = "Error deserializing object";
                HttpUtils.LogError(pRequest.RequestUri, pRequest.Method, pResponse.StatusCode, failureDetail);
                return new HttpServiceResult<TResponse>(failureDetail, pResponse.StatusCode);
            }

            return new HttpServiceResult<TResponse>(result.Response, pResponse.StatusCode);
        }

        private EftApiResult<TResponse> GetApiResultFromJson(HttpWebResponse pResponse)
        {
            try
            {
                var data = new StreamReader(pResponse.GetResponseStream()).ReadToEnd();
                pResponse.LogResponse(data);
                // A non-JSON content type returns null without parsing, which the caller reports
                // as a top-level deserialization error. Read or parse exceptions are logged and
                // also return null.
                return pResponse.ContentType.IsJsonBody() ? JsonConvert.DeserializeObject<EftApiResult<TResponse>>(data) : null;

            }
            catch (Exception ex)
            {
                Logger.Log.Error("Exception getting API result from JSON response", ex);
                return null;
            }
        }
    }
}
