/*
 * Mutable container of every value the client reads for one exchange: server address, ICAP method
 * and URI parts, preview and 204 options, X- header values, synthetic HTTP request details and
 * size limits. The numeric setters throw ArgumentOutOfRangeException on negative values, and Port
 * also throws above 65535. The constructor assigns every property through its setter, so no string
 * starts out null.
 */
using System;

namespace TELSALIA.ICAP.Client.Impl
{
    internal class ICAPSettings : IICAPSettings
    {
        public string Server { get; set; }

        private int port;
        public int Port 
        {
            get
            {
                return port;
            }
            set
            {
                // Accepts 0 through 65535 inclusive; 70000, for example, throws and leaves the
                // stored port unchanged.
                if (value < 0 || value > 65535)
                {
                    throw new ArgumentOutOfRangeException();
                }
                port = value;
            }
        }

        public string Method { get; set; }

        public string Path { get; set; }

        public string Query { get; set; }

        private long maximumScanSizeInBytes;
        /// <summary>
        /// 0 means no cap, because ICAPMethodImpl wraps the file in a length limit only for
        /// positive values.
        /// </summary>
        public long MaximumScanSizeInBytes
        {
            get
            {
                return maximumScanSizeInBytes;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                maximumScanSizeInBytes = value;
            }
        }

        /// <summary>
        /// Adds the Allow: 204 header and lets the client accept a 204 reply.
        /// </summary>
        public bool Allow204 { get; set; }

        public bool Preview { get; set; }

        private int previewSizeInBytes;
        /// <summary>
        /// Announced in the Preview header and used as the preview chunk size; it is only read when
        /// Preview is true.
        /// </summary>
        public int PreviewSizeInBytes 
        {
            get
            {
                return previewSizeInBytes;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                previewSizeInBytes = value;
            }
        }

        public bool UsePost { get; set; }

        /// <summary>
        /// Switches the OPTIONS Methods check from exact equality to substring containment.
        /// </summary>
        public bool AllowMultipleMethodsForOneURI { get; set; }

        /// <summary>
        /// Semicolon-separated texts; any one found, ignoring case, marks a legacy violation.
        /// </summary>
        public string ICAPResponseHeadersViolations { get; set; }

        public string ICAPResponseBodyViolations { get; set; }

        public string AuthenticationUsername
        {
            get;
            set;
        }

        public string AuthenticationGroups
        {
            get;
            set;
        }

        private int connectionTimeoutInMs;
        public int ConnectionTimeoutInMs
        {
            get { return connectionTimeoutInMs; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                connectionTimeoutInMs = value;
            }
        }

        public string HTTPServer { get; set; }

        /// <summary>
        /// Must not be null, because the request builder reads its Length; a non-empty value adds a
        /// Basic Authorization header.
        /// </summary>
        public string HTTPUser { get; set; }

        public string HTTPPassword { get; set; }

        public string FileName { get; set; }

        public bool UseResponseBodySizeLimit { get; set; }
        
        private long responseBodySizeLimit;
        /// <summary>
        /// Applied to the response body only when UseResponseBodySizeLimit is true.
        /// </summary>
        public long ResponseBodySizeLimit
        {
            get { return responseBodySizeLimit; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                responseBodySizeLimit = value;
            }
        }
        
        public string ClientIP
        {
            get;
            set;
        }

        public string ServerIP
        {
            get;
            set;
        }

        public string SubscriberID
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults: preview and 204 are on with a preview size of 0, there is no scan cap and no
        /// body limit, and requests use REQMOD on port 1344 with a 5000 ms socket timeout.
        /// </summary>
        public ICAPSettings()
        {
            Server = "icap.example.com";
            Port = 1344;
            Method = "REQMOD";
            Path = "/";
            Query = "";
            MaximumScanSizeInBytes = 0;
            Allow204 = true;
            Preview = true;
            PreviewSizeInBytes = 0;
            UsePost = false;
            AllowMultipleMethodsForOneURI = false;
            ICAPResponseHeadersViolations = "";
            ICAPResponseBodyViolations = "";
            AuthenticationUsername = "Local://user.name";
            AuthenticationGroups = "";
            ConnectionTimeoutInMs = 5000;
            HTTPServer = "www.origin-server.com";
            HTTPUser = "user";
            HTTPPassword = "password";
            FileName = "file.txt";
            ClientIP = "";
            ServerIP = "";
            SubscriberID = "";
            UseResponseBodySizeLimit = false;
            ResponseBodySizeLimit = 65536;
        }
    }
}
