/*
 * Sends a file to an ICAP server for adaptation and turns the server's reply into a response
 * object; it can also query the server's OPTIONS capabilities. A check wraps the input stream
 * (first a size cap, then an optional multipart form) and builds a synthetic HTTP request or
 * response header for it. It then writes the ICAP header, the HTTP headers and the chunked body
 * over one connection, and dispatches on the ICAP status code to the 204, 200 or error handler.
 * Each call opens its own connection through getSocketStreamPair and disposes it once the reply
 * has been read. The offsets written in the Encapsulated header must match the byte lengths of the
 * HTTP headers sent next, so makeICAPHeader and buildHTTPHeaders work from the same
 * EncapsulatedEntity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Collections;
using System.Web;
using TELSALIA.ICAP.Client.Impl;
using log4net;

namespace TELSALIA.ICAP.Client.Impl
{
    /// <summary>
    /// Carries the synthetic HTTP headers for one request. Every array starts empty rather than
    /// null, so Length reads as 0 for any part the current method does not use.
    /// </summary>
    internal class EncapsulatedEntity
    {
        public byte[] reqHeader { get; set; }
        public byte[] reqBody { get; set; }
        public byte[] resHeader { get; set; }
        public byte[] resBody { get; set; }
        public EncapsulatedEntity()
        {
            reqHeader = new byte[0];
            reqBody = new byte[0];
            resHeader = new byte[0];
            resBody = new byte[0];
        }
    }

    internal class ICAPClient : IICAPClient
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ICAPClient));

        /// <summary>
        /// When set, this pair is used instead of opening a TCP connection. It is returned on every
        /// call and disposed by the using block after each check or OPTIONS call.
        /// </summary>
        private readonly IStreamPair socketStreamPairOverride;

        /// <summary>
        /// Upper bound in bytes handed to the chunked senders for each chunk written to the server.
        /// </summary>
        private const int maxChunkSize = 8192;

        /// <summary>
        /// Multipart boundary shared by the Content-Type header and the MultiPartStream wrapper, so
        /// the announced boundary and the body framing agree.
        /// </summary>
        private static readonly string boundary = "wbIHcpITQYbmNC6w0rVyzEfWeDk35yiGFwxf0VfC";

        /// <summary>
        /// Compared against settings.Method by ordinal string equality; any other method value
        /// makes header building throw before anything is sent.
        /// </summary>
        internal const string REQMOD = "REQMOD";
        internal const string RESPMOD = "RESPMOD";

        #region public interface
        /// <summary>
        /// Check file. Please refer to IICAPClient.CheckFile documentation for details.
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="settings">ICAP server settings</param>
        [System.Security.SecurityCritical]
        public IICAPResponse CheckFile(string filePath, IICAPSettings settings)
        {
            // Extracting a filename from whole filePath and placing it into settings.FileName
            string fileName = System.IO.Path.GetFileName(filePath);
            // Overwrites FileName on the caller's settings object, so settings reused for another
            // call keep this name until changed. The name feeds the request path, the MIME type
            // lookup and the multipart wrapper.
            settings.FileName = fileName;
            
            // The file stays open, shared for reading only, until the whole exchange has finished,
            // because the body is streamed from it while sending.
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Logger.Debug("Using file: " + filePath);
                return checkFileImpl(fileStream, settings);
            }
        }

        /// <summary>
        /// Check file. Please refer to IICAPClient.CheckFile documentation for details.
        /// </summary>
        /// <param name="fileStream">file stream</param>
        /// <param name="settings">ICAP server settings</param>
        public IICAPResponse CheckFile(Stream fileStream, IICAPSettings settings)
        {
            // The caller keeps ownership of this stream, and it must be positioned at 0 or
            // ICAPMethodImpl throws.
            return checkFileImpl(fileStream, settings);
        }

        /// <summary>
        /// Check file. Please refer to IICAPClient.CheckFile documentation for details.
        /// </summary>
        /// <param name="fileContents">file content</param>
        /// <param name="settings">ICAP server settings</param>
        public IICAPResponse CheckFile(byte[] fileContents, IICAPSettings settings)
        {
            // The MemoryStream starts at position 0, which satisfies the position check in
            // ICAPMethodImpl; a null array makes its constructor throw ArgumentNullException.
            using (MemoryStream ms = new MemoryStream(fileContents))
            {
                return checkFileImpl(ms, settings);
            }
        }
        #endregion

        #region implementation
        /// <summary>
        /// Shared tail of every CheckFile overload: it opens the connection, runs the exchange and
        /// logs the outcome flags. The full reply, including any chunked body, is read into the
        /// result before the using block disposes the connection.
        /// </summary>
        private IICAPResponse checkFileImpl(Stream fileStream, IICAPSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings should not be null");
            }
            using (IStreamPair socket = getSocketStreamPair(settings))
            {
                IICAPResponse result = ICAPMethodImpl(fileStream, settings, socket);
                Logger.Debug("HasConnectivityError: " + result.HasConnectivityError);
                Logger.Debug("HasHTTPError: " + result.HasHTTPError);
                Logger.Debug("ResolutionID: " + result.ResolutionID);
                return result;
            }
        }

        /// <summary>
        /// Sends an OPTIONS request on a fresh connection and parses the capabilities. It throws
        /// when the server answers anything but 200 or lists a method that does not match
        /// settings.Method.
        /// </summary>
        public IICAPResponseOnOPTIONS GetOPTIONS(IICAPSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings should not be null");
            }
            using (IStreamPair socket = getSocketStreamPair(settings))
            {
                sendOPTIONS(socket.WriteStream, settings);
                return handleOPTIONS(socket.ReadStream, settings);
            }
        }

        private void sendOPTIONS(WriteStream writeStream, IICAPSettings settings)
        {
            Logger.Debug("Sending ICAP OPTIONS");

            // The OPTIONS URI is built from Server, Port and Path only; Query is not appended
            // here, unlike in makeICAPHeader.
            string methodHeaders =
                "OPTIONS" +
                " icap://" + settings.Server + ":" + settings.Port + settings.Path + " ICAP/1.0" + Constants.CRLF +
                "Host: " + settings.Server + Constants.CRLF;

            // The empty line ends the header block; OPTIONS carries no Encapsulated header and no
            // body.
            methodHeaders += Constants.CRLF; // EOF

            byte[] headers = ASCIIEncoding.ASCII.GetBytes(methodHeaders);

            // Actually sending headers
            sendICAPHeaders(writeStream, headers);
        }

        /// <summary>
        /// Reads the status line, the headers and the optional options body from the stream in that
        /// order, failing fast on a non-200 status.
        /// </summary>
        private IICAPResponseOnOPTIONS handleOPTIONS(ReadStream readStream, IICAPSettings settings)
        {
            ICAPResponseOnOPTIONS result = new ICAPResponseOnOPTIONS();

            string responseLine = ICAPUtils.ReadICAPResponseLine(readStream);
            Logger.Debug("ICAP OPTIONS Response line: " + responseLine);

            if (ICAPUtils.ParseICAPResponseCode(responseLine) != Constants.RESCODE_200)
            {
                throw new InvalidOperationException("OPTIONS request failed");
            }

            string icapRawHeaders = ICAPUtils.ReadRawICAPResponseHeaders(readStream);
            IDictionary icapHeaders = ICAPUtils.ParseICAPResponseHeaders(icapRawHeaders) as IDictionary;

            // With AllowMultipleMethodsForOneURI set, the Methods value only has to contain the
            // configured method as a substring; for example, "REQMOD, RESPMOD" accepts REQMOD.
            // Otherwise the header value must equal the method exactly.
            bool isMethodVerifyed = settings.AllowMultipleMethodsForOneURI ? 
                icapHeaders["Methods"].ToString().Contains(settings.Method) : 
                object.Equals(settings.Method, icapHeaders["Methods"]);

            if (!isMethodVerifyed)
            {
                throw new ArgumentException("Invalid method. Requested: \"" + settings.Method + "\" but actual: \"" + icapHeaders["Methods"] + "\".");
            }

            // A Preview value of 0 leaves preview disabled. A value above 32767 makes
            // Convert.ToInt16 throw OverflowException.
            if (icapHeaders.Contains("Preview"))
            {
                result.PreviewSizeInBytes = Convert.ToInt16(icapHeaders["Preview"]);
                result.PreviewEnabled = (result.PreviewSizeInBytes != 0);
            }
            else
            {
                result.PreviewEnabled = false;
            }

            if (icapHeaders.Contains("Options-TTL"))
            {
                // The TTL is clamped to short.MaxValue, so 100000 becomes 32767. Without the
                // header the TTL is -1, which sets it apart from the constructor's 0.
                result.TimeToLive = (short)Math.Min(Convert.ToInt32(icapHeaders["Options-TTL"]), short.MaxValue);
            }
            else
            {
                result.TimeToLive = -1;
            }

            if (icapHeaders.Contains("X-Include"))
            {
                result.XIncludeHeaders = Convert.ToString(icapHeaders["X-Include"]);
            }

            // An announced opt-body is consumed as a chunked body, so the stream is read to the
            // end of the reply.
            if (icapHeaders.Contains("Encapsulated") && Convert.ToString(icapHeaders["Encapsulated"]).Contains("opt-body"))
            {
                MemoryStream optionsStream = new MemoryStream();

                ICAPUtils.ReadChunkedBody(readStream, new WriteStreamDefault(optionsStream), null);
            }

            return result;
        }

        /// <summary>
        /// Clears each optional X- header value from settings unless the server's X-Include list
        /// names it, using case-sensitive substring search. makeICAPHeader skips empty values, so
        /// cleared fields are not sent.
        /// </summary>
        public void FilterSettingsByXInclude(IICAPSettings settings, string xInclude)
        {
            if (!xInclude.Contains(Constants.X_HEADER_AUTHENTICATED_USER))
            {
                settings.AuthenticationUsername = "";
            }
            if (!xInclude.Contains(Constants.X_HEADER_AUTHENTICATED_GROUPS))
            {
                settings.AuthenticationGroups = "";
            }
            if (!xInclude.Contains(Constants.X_HEADER_CLIENT_IP))
            {
                settings.ClientIP = "";
            }
            if (!xInclude.Contains(Constants.X_HEADER_SERVER_IP))
            {
                settings.ServerIP = "";
            }
            if (!xInclude.Contains(Constants.X_HEADER_SUBSCRIBER_ID))
            {
                settings.SubscriberID = "";
            }
        }
        #endregion

        public ICAPClient() { }
        
        /// <summary>
        /// Test constructor: every check and OPTIONS call then uses the given pair instead of a TCP
        /// connection.
        /// </summary>
        public ICAPClient(IStreamPair socketStreamPair)
        {
            this.socketStreamPairOverride = socketStreamPair;
        }

        #region utils
        /// <summary>
        /// REQMOD puts a PUT or POST request header in reqHeader, while RESPMOD fills both a GET
        /// request header and a 200 response header. Any other method throws before anything is
        /// sent.
        /// </summary>
        private static EncapsulatedEntity makeFakeHTTPHeader(IICAPSettings settings, long fileSize)
        {
            EncapsulatedEntity ent = new EncapsulatedEntity();
            if (settings.Method == REQMOD)
            {
                ent.reqHeader = makeFakeHTTPRequestHeader(settings, fileSize);
                return ent;
            }
            else if (settings.Method == RESPMOD)
            {
                ent = makeFakeHTTPResponseHeader(settings.FileName, settings.HTTPServer, fileSize);
                return ent;
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }

        /// <summary>
        /// Builds the request line and headers that present the file as an upload to HTTPServer.
        /// Content-Length comes from the already wrapped stream, so for POST it also counts the
        /// multipart framing.
        /// </summary>
        private static byte[] makeFakeHTTPRequestHeader(IICAPSettings settings, long fileSize)
        {
            string method, contentType;
            // POST announces multipart/form-data with the shared boundary, while PUT uses a MIME
            // type looked up from the file name.
            if (settings.UsePost)
            {
                method = "POST";
                contentType = "multipart/form-data; boundary=" + boundary;
            }
            else
            {
                method = "PUT";
                contentType = MimeType.GetMimeType(settings.FileName);
            }

            // Authorization is emitted only when HTTPUser is non-empty, as Basic with the base64
            // of the UTF-8 text user:password. An empty user leaves format slot {5} blank.
            string authHeader = settings.HTTPUser.Length == 0 ? "" : "Authorization: Basic " +
                Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.HTTPUser + ":" + settings.HTTPPassword)) + Constants.CRLF;

            // Format slots: {0} host, {1} URL-encoded file name, {2} length, {3} content type, {4}
            // method, {5} optional auth line. For a PUT of "my file.txt" with 120 bytes, the first
            // line is "PUT /my+file.txt HTTP/1.1" and Content-Length is 120. The header block ends
            // with an empty line.
            string httpReqStr = String.Format("{4} /{1} HTTP/1.1" + Constants.CRLF +
                                    "Host: {0}" + Constants.CRLF +
                                    "Content-Length: {2}" + Constants.CRLF +
                                    "{5}" +
                                    "Accept: text/plain" + Constants.CRLF +
                                    "Accept-Encoding: gzip, deflate" + Constants.CRLF +
                                    "Pragma: no-cache" + Constants.CRLF +
                                    "User-Agent: Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)" + Constants.CRLF +
                                    "Content-Type: {3}" + Constants.CRLF + Constants.CRLF,
                                settings.HTTPServer,
                                HttpUtility.UrlEncode(settings.FileName),
                                fileSize,
                                contentType,
                                method,
                                authHeader);

            // ASCII encoding turns any non-ASCII character in the host or the content type into
            // '?'; the file name is already URL-encoded.
            return ASCIIEncoding.ASCII.GetBytes(httpReqStr);
        }

        /// <summary>
        /// Auxiliary function to make fake HTTP Response header
        /// </summary>
        /// <param name="fileSize">file size</param>
        /// <returns>http response header</returns>
        private static EncapsulatedEntity makeFakeHTTPResponseHeader(long fileSize)
        {
            EncapsulatedEntity ent = new EncapsulatedEntity();

            // Only resHeader is filled here; the three-argument overload copies it into its own
            // entity.
            string httpRespStr = String.Format(
                                "HTTP/1.1 200 OK" + Constants.CRLF +
                                "Content-Type: application/octet-stream" + Constants.CRLF + 
                                "Content-Length: {0}" + Constants.CRLF +
                                "Cache-Control: no-cache" + Constants.CRLF + Constants.CRLF,
                                fileSize);

            ent.resHeader = ASCIIEncoding.ASCII.GetBytes(httpRespStr);

            return ent;
        }
    
        /// <summary>
        /// Auxiliary function to make fake HTTP Response header
        /// </summary>
        /// <param name="fileName">original file name</param>
        /// <param name="originHost">value to be inserted into Host HTTP header</param>
        /// <param name="fileSize">file size</param>
        /// <returns>http response header</returns>
        private static EncapsulatedEntity makeFakeHTTPResponseHeader(string fileName, string originHost, long fileSize)
        {
            EncapsulatedEntity ent = new EncapsulatedEntity();

            // The request header is placed before the response header, so its byte length becomes
            // the res-hdr offset in the Encapsulated header.
            string reqHttpHeader = "GET /{0} HTTP/1.1" + Constants.CRLF + "Host: {1}" + Constants.CRLF + Constants.CRLF;

            ent.reqHeader = ASCIIEncoding.ASCII.GetBytes(String.Format(reqHttpHeader, fileName, originHost));
            ent.resHeader = makeFakeHTTPResponseHeader(fileSize).resHeader;

            return ent;
        }

        private static string makeEncapsulatedHeader(IICAPSettings settings, int hdrlength)
        {
            if (settings.Method == REQMOD)
            {
                return "Encapsulated: req-hdr=0, req-body=" + hdrlength;
            }
            else if (settings.Method == RESPMOD)
            {
                return "Encapsulated: res-hdr=0, res-body=" + hdrlength;
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }

        /// <summary>
        /// Offsets count bytes from the start of the encapsulated HTTP section and must match the
        /// order in which buildHTTPHeaders writes. In REQMOD, a 300-byte request header gives
        /// "req-hdr=0, req-body=300". In RESPMOD, a 40-byte GET header and a 100-byte response
        /// header give "req-hdr=0, res-hdr=40, res-body=140".
        /// </summary>
        private static string makeEncapsulatedHeader(IICAPSettings settings, EncapsulatedEntity ent)
        {
            if (settings.Method == REQMOD)
            {
                return "Encapsulated: req-hdr=0, req-body=" + ent.reqHeader.Length;
            }
            else if (settings.Method == RESPMOD)
            {
                if (ent.reqHeader != null)
                {
                    return String.Format("Encapsulated: req-hdr=0, res-hdr={0}, res-body={1}", ent.reqHeader.Length, ent.reqHeader.Length + ent.resHeader.Length);
                }
                else
                {
                    return String.Format("Encapsulated: res-hdr=0, res-body={0}", ent.resHeader.Length);
                }
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }

        /// <summary>
        /// Builds the ICAP request line and headers. Each optional header appears only when its
        /// setting is true or non-empty, and the Encapsulated header comes last, just before the
        /// empty line.
        /// </summary>
        private static byte[] makeICAPHeader(IICAPSettings settings, EncapsulatedEntity ent)
        {
            // Query is appended right after Path, so it must carry its own leading '?' if one is
            // wanted.
            string methodHeaders =
                settings.Method +
                " icap://" + settings.Server + ":" + settings.Port + settings.Path + settings.Query + " ICAP/1.0" + Constants.CRLF;

            string otherHeaders = "";

            otherHeaders += "Host: " + settings.Server + Constants.CRLF;
            if (settings.Allow204)
            {
                otherHeaders += "Allow: 204" + Constants.CRLF;
            }
            if (settings.Preview)
            {
                // The announced size is the same value that sendHTTPBody passes to the preview
                // sender.
                otherHeaders += "Preview: " + settings.PreviewSizeInBytes + Constants.CRLF;
            }
            // The user name and the groups are sent as base64 of their UTF-8 bytes. The IP and
            // subscriber values below are written raw, with no space after the colon.
            if (!string.IsNullOrEmpty(settings.AuthenticationUsername))
            {
                string encodedAuthenticationUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.AuthenticationUsername));
                otherHeaders += Constants.X_HEADER_AUTHENTICATED_USER + ": " + encodedAuthenticationUsername + Constants.CRLF;
            }
            if (!string.IsNullOrEmpty(settings.AuthenticationGroups))
            {
                string encodedAuthenticationGruops = Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.AuthenticationGroups));
                otherHeaders += Constants.X_HEADER_AUTHENTICATED_GROUPS + ": " + encodedAuthenticationGruops + Constants.CRLF;
            }
            if (!string.IsNullOrEmpty(settings.ClientIP))
            {
                otherHeaders += Constants.X_HEADER_CLIENT_IP + ":" + settings.ClientIP + Constants.CRLF;
            }
            if (!string.IsNullOrEmpty(settings.ServerIP))
            {
                otherHeaders += Constants.X_HEADER_SERVER_IP + ":" + settings.ServerIP + Constants.CRLF;
            }
            if (!string.IsNullOrEmpty(settings.SubscriberID))
            {
                otherHeaders += Constants.X_HEADER_SUBSCRIBER_ID + ":" + settings.SubscriberID + Constants.CRLF;
            }
            // Computed from the same entity that buildHTTPHeaders serialises, which keeps the
            // offsets and the bytes sent consistent.
            otherHeaders += makeEncapsulatedHeader(settings, ent) + Constants.CRLF;

            otherHeaders += Constants.CRLF; // EOF

            return ASCIIEncoding.ASCII.GetBytes(methodHeaders + otherHeaders);
        }

        /// <summary>
        /// Returns a resolution ID that overrides the one from the ICAP headers, or null to keep
        /// that one. In REQMOD, a res-body means the server answered with an HTTP response instead
        /// of an adapted request, which is reported as 2. A missing expected body section throws.
        /// </summary>
        private static int? getResolutionIDFromEncapsulatedHeaders(IICAPSettings settings, IDictionary<string, int> encDict)
        {
            if (settings.Method == REQMOD)
            {
                if (encDict.ContainsKey("req-body"))
                {
                    return null;
                }
                else if (encDict.ContainsKey("res-body"))
                {
                    Logger.Info("Got HTTP response for REQMOD method, marking as Violation");
                    return 2; // violation found
                }
                else
                {
                    throw new InvalidOperationException("Expected either req-body or res-body in Encapsulated header");
                }
            }
            else if (settings.Method == RESPMOD)
            {
                if (encDict.ContainsKey("res-body"))
                {
                    return null;
                }
                else
                {
                    throw new InvalidOperationException("Expected res-body in Encapsulated header");
                }
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }

        /// <summary>
        /// Gives the byte offset of the body section, which equals the total length of the
        /// encapsulated HTTP headers before it; for example, "res-hdr=0, res-body=137" yields 137.
        /// In REQMOD, req-body is preferred over res-body.
        /// </summary>
        private static int getAdaptedBodyOffsetFromEncapsulatedHeader(IICAPSettings settings, IDictionary<string, int> encDict)
        {
            int result;
            if (settings.Method == REQMOD)
            {
                if (encDict.TryGetValue("req-body", out result))
                {
                    return result;
                }
                else if (encDict.TryGetValue("res-body", out result))
                {
                    return result;
                }
                else
                {
                    throw new InvalidOperationException("Expected either req-body or res-body in Encapsulated header");
                }
            }
            else if (settings.Method == RESPMOD)
            {
                if (encDict.TryGetValue("res-body", out result))
                {
                    return result;
                }
                else
                {
                    throw new InvalidOperationException("Expected res-body in Encapsulated header");
                }
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }

        /// <summary>
        /// Opens a new TCP connection for each call unless a stream pair was injected.
        /// </summary>
        private IStreamPair getSocketStreamPair(IICAPSettings settings)
        {
            if (socketStreamPairOverride != null)
            {
                return socketStreamPairOverride;
            }
            else
            {
                TcpClient tcpClient = new TcpClient();

                tcpClient.Connect(settings.Server, settings.Port);
                var networkStream = tcpClient.GetStream();

                // The timeouts bound reads and writes only; the Connect call above is not limited
                // by ConnectionTimeoutInMs.
                networkStream.ReadTimeout = settings.ConnectionTimeoutInMs;
                networkStream.WriteTimeout = settings.ConnectionTimeoutInMs;

                return new NetworkStreamPair(networkStream);
            }
        }

        /// <summary>
        /// A 204 has no encapsulated body, so only the ICAP headers are read. Both HTTP streams
        /// stay null and ResolutionID keeps its constructor value of 0.
        /// </summary>
        private static IICAPResponse handleICAP204(string responseLine, ReadStream stream)
        {
            Logger.Debug("Handling ICAP 204 Response");

            ICAPResponse result = new ICAPResponse();

            /* Reading ICAP Response Headers */
            string icapRawHeaders = ICAPUtils.ReadRawICAPResponseHeaders(stream);
            IDictionary<string, string> icapHeaders = ICAPUtils.ParseICAPResponseHeaders(icapRawHeaders);

            /* Saving to results */
            result.ICAPResponseHeadersRaw = icapRawHeaders;
            result.ICAPResponseHeaders = icapHeaders as IDictionary;
            result.ICAPResponseLine = responseLine;
            result.ResponseHTTPHeadersStream = null;
            result.ResponseBodyStream = null;

            return result;
        }

        /// <summary>
        /// Splits the violations setting on ';', dropping empty items, and returns true at the
        /// first item found anywhere in the text, ignoring case. For example, "virus;;Blocked"
        /// checks "virus" and then "Blocked", and matches text containing "BLOCKED". A null or
        /// empty setting means no violation.
        /// </summary>
        private static bool findViolationsInText(string violations, string text, string area)
        {
            if (string.IsNullOrEmpty(violations))
            {
                return false;
            }
            string[] violationsList = violations.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in violationsList)
            {
                Logger.Debug("Checking " + area + " for blocking text: " + s);
                bool condition = (-1 != text.IndexOf(s, StringComparison.OrdinalIgnoreCase));
                if (condition)
                {
                    Logger.Info("Found blocking text in " + area + ":" + s);
                    return true;
                }
            }
            return false;
        }

        private static bool findViolationInICAPHeaders(IICAPSettings settings, string headers)
        {
            return findViolationsInText(settings.ICAPResponseHeadersViolations, headers, "ICAP response headers");
        }

        /// <summary>
        /// The body violation list is applied to both the headers and the body of the encapsulated
        /// HTTP message.
        /// </summary>
        private static bool findViolationInHTTPHeaders(IICAPSettings settings, string headers)
        {
            return findViolationsInText(settings.ICAPResponseBodyViolations, headers, "HTTP headers");
        }
        
        private static bool findViolationInHTTPBody(IICAPSettings settings, string headers)
        {
            return findViolationsInText(settings.ICAPResponseBodyViolations, headers, "HTTP body");
        }

        /// <summary>
        /// Runs only when the reply carries encapsulated HTTP headers: it reads them, rewinds the
        /// stream for later readers, and treats a status code starting with 4 or 5 as an HTTP
        /// error. For example, "403" counts as an error and "200" does not.
        /// </summary>
        private static bool isHTTPHasError(IDictionary<string, int> encapsutaledDict, IResponseStream respHTTPHeadersStream)
        {
            if (encapsutaledDict.ContainsKey("res-hdr") ||
                encapsutaledDict.ContainsKey("req-hdr")) // if 'use origial request modification' is disabled
            {
                string httpHeaders = respHTTPHeadersStream.ReadAsText();
                respHTTPHeadersStream.Seek(0, SeekOrigin.Begin);
                string responseCode = ICAPUtils.ParseHTTPResponseCode(httpHeaders);
                return responseCode[0] == '4' || responseCode[0] == '5';
            }
            return false;
        }

        /// <summary>
        /// Reads as many bytes as the body offset, which covers all the encapsulated HTTP headers.
        /// An offset of 0 means there are no headers and yields null.
        /// </summary>
        private static IResponseStream readEncapsulatedHTTPHeaders(ReadStream stream, IICAPSettings settings, IDictionary<string, int> encapsutaledDict)
        {
            int resHdrOffset = getAdaptedBodyOffsetFromEncapsulatedHeader(settings, encapsutaledDict);
            if (resHdrOffset > 0)
            {
                return new ResponseStream(stream.ReadBytes(resHdrOffset));
            }

            return null;
        }

        /// <summary>
        /// Reads the chunked body into memory, passing ResponseBodySizeLimit as the limit only when
        /// UseResponseBodySizeLimit is set. It then rewinds to the start for the caller.
        /// </summary>
        private static IResponseStream readEncapsulatedHTTPBody(ReadStream stream, IICAPSettings settings)
        {
            var httpBodyStream = new ResponseStream();

            long? payloadSizeLimit = null;
            if (settings.UseResponseBodySizeLimit)
            {
                payloadSizeLimit = settings.ResponseBodySizeLimit;
            }
            ICAPUtils.ReadChunkedBody(stream, new WriteStreamDefault(httpBodyStream.GetStream()), payloadSizeLimit);
            
            httpBodyStream.Seek(0, SeekOrigin.Begin);

            return httpBodyStream;
        }

        /// <summary>
        /// Function for processing server response, if it's 200 OK.
        /// </summary>
        /// <param name="responseLine">ICAP response line</param>
        /// <param name="stream">Server response stream</param>
        /// <param name="settings">ICAP settings object</param>
        private static IICAPResponse handleICAP200(string responseLine, ReadStream stream, IICAPSettings settings)
        {
            Logger.Debug("Handling ICAP 200 Response");

            ICAPResponse result = new ICAPResponse();

            /* Reading ICAP Response Headers */
            result.ICAPResponseLine = responseLine;
            result.ICAPResponseHeadersRaw = ICAPUtils.ReadRawICAPResponseHeaders(stream);
            IDictionary<string, string> icapHeaders = ICAPUtils.ParseICAPResponseHeaders(result.ICAPResponseHeadersRaw);
            result.ICAPResponseHeaders = icapHeaders as IDictionary;

            /* Checking for errors and finding offsets of body parts */
            result.ResolutionID = ICAPUtils.FindResolutionIDInICAPHeaders(icapHeaders);

            // The Encapsulated offsets decide both the resolution override and how many header
            // bytes are read next.
            IDictionary<string, int> encapsutaledDict = ICAPUtils.ParseEncapsulatedHeader(icapHeaders);
            // overriding resolution ID only if found violation on adapted content
            int? resIdOverride = getResolutionIDFromEncapsulatedHeaders(settings, encapsutaledDict);
            if (resIdOverride.HasValue)
            {
                result.ResolutionID = resIdOverride.Value;
            }

            // The reads must go in this order, ICAP headers, then the HTTP headers by offset, then
            // the chunked body, because all three arrive one after another on the same stream.
            result.ResponseHTTPHeadersStream = readEncapsulatedHTTPHeaders(stream, settings, encapsutaledDict);
            result.HasHTTPError = isHTTPHasError(encapsutaledDict, result.ResponseHTTPHeadersStream);

            result.ResponseBodyStream = readEncapsulatedHTTPBody(stream, settings);

            /* Checking the result sizes, violation conditions, etc */
            result.IsLegacyViolation = false;
            // The legacy violation flag is an OR over substring checks: the header list is matched
            // against the raw ICAP headers, and the body list against the HTTP header and body
            // text.
            if (!string.IsNullOrEmpty(settings.ICAPResponseHeadersViolations))
            {
                result.IsLegacyViolation |= findViolationInICAPHeaders(settings, result.ICAPResponseHeadersRaw);
            }
            if (!string.IsNullOrEmpty(settings.ICAPResponseBodyViolations))
            {
                string httpHeaders = result.ResponseHTTPHeadersStream.ReadAsText();
                string httpBody = result.ResponseBodyStream.ReadAsText();
                result.IsLegacyViolation |= findViolationInHTTPHeaders(settings, httpHeaders);
                result.IsLegacyViolation |= findViolationInHTTPBody(settings, httpBody);

                // Reading the text advanced both streams, so they are rewound to give the caller
                // the full content.
                result.ResponseHTTPHeadersStream.Seek(0, SeekOrigin.Begin);
                result.ResponseBodyStream.Seek(0, SeekOrigin.Begin);
            }

            return result;
        }

        /// <summary>
        /// Every status other than 200 or an accepted 204 lands here. The headers are read but no
        /// body, and HasConnectivityError is set.
        /// </summary>
        private static IICAPResponse handleICAPError(string responseLine, ReadStream stream)
        {
            Logger.Debug("Handling ICAP Error Response");

            ICAPResponse result = new ICAPResponse();

            /* Reading ICAP Response Headers */
            string icapRawHeaders = ICAPUtils.ReadRawICAPResponseHeaders(stream);
            IDictionary<string, string> icapHeaders = ICAPUtils.ParseICAPResponseHeaders(icapRawHeaders);

            /* Saving to results */
            result.ICAPResponseHeadersRaw = icapRawHeaders;
            result.ICAPResponseHeaders = icapHeaders as IDictionary;
            result.ICAPResponseLine = responseLine;
            result.HasConnectivityError = true;
            result.ResponseHTTPHeadersStream = null;
            result.ResponseBodyStream = null;

            return result;
        }

        private static void sendICAPHeaders(WriteStream writeStream, byte[] headers)
        {
            Logger.Debug("Sending ICAP headers");
            writeStream.Write(headers, 0, headers.Length);
            Logger.DebugFormat("Sent {0} bytes", headers.Length);
        }

        /// <summary>
        /// Sends HTTP Request Headers
        /// </summary>
        /// <param name="writeStream">socket write stream</param>
        /// <param name="headers">headers will be sent</param>
        private static void sendHTTPHeaders(WriteStream writeStream, byte[] headers)
        {
            Logger.Debug("Sending HTTP headers");
            writeStream.Write(headers, 0, headers.Length);
            Logger.DebugFormat("Sent {0} bytes", headers.Length);
        }

        /// <summary>
        /// Builds HTTP headers from HTTP Request and Response headers
        /// </summary>
        /// <param name="entity">encapsulated entity</param>
        /// <returns>HTTP headers bytes</returns>
        private byte[] buildHTTPHeaders(EncapsulatedEntity entity)
        {
            // The request header comes first and the response header second, which is the order
            // the Encapsulated offsets assume; empty arrays add nothing.
            var encapsulatedHeaders = string.Empty;
            
            if (entity.reqHeader != null)
            {
                encapsulatedHeaders += ASCIIEncoding.ASCII.GetString(entity.reqHeader);
            }

            if (entity.resHeader != null)
            {
                encapsulatedHeaders += ASCIIEncoding.ASCII.GetString(entity.resHeader);
            }

            return ASCIIEncoding.ASCII.GetBytes(encapsulatedHeaders);
        }

        /// <summary>
        /// Sends the body and returns the ICAP status line that answers it. With preview, the
        /// preview chunk goes out first and the server's line decides the next step. A 100 Continue
        /// leads to sending the rest chunked and reading the final status line, while any other
        /// code, such as 204, is returned at once without sending more.
        /// </summary>
        private string sendHTTPBody(Stream fileStream, IICAPSettings settings, IStreamPair socket)
        {
            Logger.Debug("Sending HTTP body");

            var actualResponseLine = String.Empty;

            if (settings.Preview)
            {
                Logger.Debug("Using Preview, waiting for '100 continue'...");
                ICAPUtils.SendPreviewChunk(fileStream, socket.WriteStream, settings.PreviewSizeInBytes, maxChunkSize);

                actualResponseLine = ICAPUtils.ReadICAPResponseLine(socket.ReadStream);
                Logger.Debug("ICAP Response line: " + actualResponseLine);

                string resCode = ICAPUtils.ParseICAPResponseCode(actualResponseLine);

                if (resCode == "100")
                {
                    // A 100 Continue after the preview requires unsent data left in the stream; if
                    // the preview already covered the whole file, this throws.
                    if (fileStream.Length == fileStream.Position)
                    {
                        throw new InvalidOperationException("Unexpected empty payload for remainder chunk");
                    }

                    // Consumes the header block after the 100 line, up to its empty line, so the
                    // next read starts at the final status line.
                    ICAPUtils.ReadRawICAPResponseHeaders(socket.ReadStream); // This is to read empty line.
                    Logger.Debug("Got [100 Continue], sending remaining data");
                    ICAPUtils.SendStreamChunked(fileStream, socket, maxChunkSize);

                    actualResponseLine = ICAPUtils.ReadICAPResponseLine(socket.ReadStream);
                    Logger.Debug("ICAP Response line: " + actualResponseLine);
                }
            }
            else // Not using Preview, sending all data by chunks
            {
                ICAPUtils.SendStreamChunked(fileStream, socket, maxChunkSize);
                
                // Response headers
                actualResponseLine = ICAPUtils.ReadICAPResponseLine(socket.ReadStream);
                Logger.Debug("ICAP Response line: " + actualResponseLine);
            }

            return actualResponseLine;
        }
        #endregion

        /// <summary>
        /// Validates the inputs, wraps the stream, sends the ICAP header, the HTTP headers and the
        /// body in that order, and then dispatches on the status code.
        /// </summary>
        private IICAPResponse ICAPMethodImpl(Stream fileStream, IICAPSettings settings, IStreamPair socket)
        {
            if (fileStream == null)
            {
                throw new ArgumentNullException("fileStream should not be null");
            }
            // Lengths and Content-Length assume the stream starts at 0, so a partly read stream is
            // rejected rather than sent as a partial file.
            if (fileStream.Position != 0)
            {
                throw new InvalidOperationException("Unexpected stream position, expected: 0, observed: " + fileStream.Position);
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings should not be null");
            }
            Logger.Debug("ICAP Method: " + settings.Method);

            // The size cap wraps the raw file before any multipart framing, so the limit counts
            // file bytes only; 0 means no cap.
            if (settings.MaximumScanSizeInBytes > 0)
            {
                fileStream = new LimitedLengthStream(fileStream, settings.MaximumScanSizeInBytes);
            }

            if (settings.UsePost)
            {
                Logger.Debug("Using HTTP POST");
                fileStream = new MultiPartStream(fileStream, boundary, settings.FileName);
            }

            // The length is taken after wrapping, so Content-Length reflects both the cap and any
            // multipart framing.
            EncapsulatedEntity ent = makeFakeHTTPHeader(settings, fileStream.Length);

            byte[] headers = makeICAPHeader(settings, ent);
            // Sending ICAP Headers
            sendICAPHeaders(socket.WriteStream, headers);

            // Sending HTTP Headers
            sendHTTPHeaders(socket.WriteStream, buildHTTPHeaders(ent));

            // Sending HTTP Body, getting ICAP response code in return
            var responseLine = sendHTTPBody(fileStream, settings, socket);
            var resCodeStr = ICAPUtils.ParseICAPResponseCode(responseLine);

            // A 204 is accepted when the request allowed it with Allow204 or sent a preview.
            // Otherwise the 204 falls through to the throw below.
            if (settings.Allow204 || settings.Preview)
            {
                // If we receive 204, there's no modifications
                if (resCodeStr == Constants.RESCODE_204)
                {
                    return handleICAP204(responseLine, socket.ReadStream);
                }
            }

            if (resCodeStr == Constants.RESCODE_204)
            {
                Logger.Debug("Unexpected 204 code");
                throw new InvalidOperationException("Unexpected 204 response from server");
            }
            else if (resCodeStr == Constants.RESCODE_200)
            {
                return handleICAP200(responseLine, socket.ReadStream, settings);
            }
            else
            {
                // Every code other than 200 and 204 goes to the error handler.
                return handleICAPError(responseLine, socket.ReadStream);
            }
        }
    }
} // namespace TELSALIA.ICAP.Client.Impl
