/*
 * Holds the outcome of one file check: the status line, the raw and parsed ICAP headers, the flags
 * set by the client, and in-memory streams for the encapsulated HTTP headers and body. Only 200
 * replies fill the streams; 204 and error replies leave them null.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace TELSALIA.ICAP.Client.Impl
{
    internal class ICAPResponse : IICAPResponse
    {
        public bool IsLegacyViolation { get; set; }

        public bool HasConnectivityError { get; set; }

        public bool HasHTTPError { get; set; }

        public int ResolutionID { get; set; }

        public string ICAPResponseLine { get; set; }

        public string ISTag
        {
            // The ISTag header is returned without its surrounding double quotes, so a quoted
            // value "x1" comes back as x1.
            get { return ((string)ICAPResponseHeaders["ISTag"]).Trim(new char[] { '"' }); }
        }

        public IResponseStream ResponseBodyStream { get; set; }

        public IDictionary ICAPResponseHeaders { get; set; }

        public string ICAPResponseHeadersRaw { get; set; }

        public IResponseStream ResponseHTTPHeadersStream { get; set; }

        public ICAPResponse()
        {
            this.IsLegacyViolation = false;
            this.HasConnectivityError = false;
            this.HasHTTPError = false;
            this.ResolutionID = 0;
            this.ICAPResponseLine = "";
            this.ResponseBodyStream = null;
            this.ICAPResponseHeaders = null;
            this.ICAPResponseHeadersRaw = "";
            this.ResponseHTTPHeadersStream = null;
        }

        /// <summary>
        /// Saves response body into a file by the specified path
        /// </summary>
        /// <param name="filePath">Path to file</param>
        [System.Security.SecurityCritical]
        public void SaveResponseBodyToFile(string filePath)
        {
            string fileName = System.IO.Path.GetFileName(filePath);
            
            // FileMode.Create replaces any existing file, and WriteTo copies the whole body buffer
            // whatever the stream's current position.
            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                ResponseBodyStream.GetStream().WriteTo(fileStream);
            }
        }
    }
}
