using System;
using System.IO;
using System.Net;
using System.Threading;

namespace OutlookAddIn.Extensions
{
    /// <summary>
    /// Synchronous web calls whose timeout also covers the asynchronous Begin/End path.
    /// WebRequest.Timeout has no effect on that path.
    /// </summary>
    public static class WebRequestExtensions
    {
        /// <summary>
        /// Returns a request stream to write the request data.
        /// </summary>
        /// <param name="request">The request being extended.</param>
        /// <param name="millisecondsTimeout">_Optional_. The value to use as the request timeout. The default is the WebRequest.Timeout.</param>
        /// <returns>The request stream used to write outbound data.</returns>
        public static Stream GetRequestStreamWithTimeout(this WebRequest request, int? millisecondsTimeout = null)
        {
            return AsyncToSyncWithTimeout(request, request.BeginGetRequestStream, request.EndGetRequestStream, millisecondsTimeout ?? request.Timeout);
        }

        public static WebResponse GetResponseWithTimeout(this HttpWebRequest request, int? millisecondsTimeout = null)
        {
            return AsyncToSyncWithTimeout(request, request.BeginGetResponse, request.EndGetResponse, millisecondsTimeout ?? request.Timeout);
        }

        private static T AsyncToSyncWithTimeout<T>(WebRequest request, Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end, int millisecondsTimeout)
        {
            // Just wait on handle, not the blocking operation; abort the request on timeout
            IAsyncResult asyncResult = begin(null, null);
            // Waits on the handle rather than on a blocking call. Timeout.Infinite (-1) waits
            // forever.
            if (!asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout))
            {
                // Aborting ends the pending operation. The timeout is raised as a WebException
                // with status Timeout, so callers can handle it like other web errors.
                request.Abort();
                var timeout = new TimeoutException();
                throw new WebException(timeout.Message, timeout, WebExceptionStatus.Timeout, null);
            }

            // Rethrows any error from the operation itself. It is reached only when the wait
            // finished in time.
            return end(asyncResult);
        }
    }
}
