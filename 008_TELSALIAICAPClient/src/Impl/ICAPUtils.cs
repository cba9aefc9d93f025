namespace TELSALIA.ICAP.Client.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    using log4net;

    /**
     * Helper methods to work with ICAP protocol
     */
    internal static class ICAPUtils
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ICAPUtils));

        internal static readonly byte[] crlf = Encoding.ASCII.GetBytes("\r\n"); // 0x0d 0x0a
        internal static readonly byte[] zeroChunk = Encoding.ASCII.GetBytes("0\r\n\r\n"); // 0x30 0x0d 0x0a 0x0d 0x0a
        internal static readonly byte[] zeroIeofChunk = Encoding.ASCII.GetBytes("0; ieof\r\n\r\n");

        /**
         * Reads first line of ICAP response from the beginning of the stream
         */
        internal static string ReadICAPResponseLine(ReadStream stream)
        {
            return stream.ReadLine();
        }

        /**
         * Gets ICAP response code of the 'resp-line', e.g. 200 in the response line 'ICAP/1.0 200 OK'
         */
        internal static string ParseICAPResponseCode(string responseLine)
        {
            Logger.DebugFormat("Invoking ParseICAPResponseCode('{0}')", responseLine);

            // Splitting into at most three parts keeps a reason phrase with spaces whole, e.g.
            // "ICAP/1.0 200 OK" gives ["ICAP/1.0", "200", "OK"]. A line with no reason phrase
            // yields fewer parts and is rejected.
            string[] splitted = responseLine.Split(new char[] { ' ' }, 3);

            if (splitted.Length != 3)
            {
                throw new InvalidOperationException("Unexpected response line: " + responseLine);
            }

            return splitted[1];
        }

        /**
        * Gets HTTP response code of the HTTP 'resp-line', e.g. 200 in the response line 'HTTP/1.0 200 OK'
        */
        internal static string ParseHTTPResponseCode(string responseLine)
        {
            string[] splitted = responseLine.Split(new char[] { ' ' });

            return splitted[1];
        }

        /**
         * Gets headers section of ICAP response (from current position to empty line - end or headers section)
         */
        internal static string ReadRawICAPResponseHeaders(ReadStream stream)
        {
            Logger.Debug("Invoking ReadRawICAPResponseHeaders()");
            StringBuilder sb = new StringBuilder();

            string localLine;
            // Stops at the blank line that ends the header block, or when ReadLine returns null.
            // Each kept line gets its CRLF back so ParseICAPResponseHeaders can split on it again.
            while (!String.IsNullOrEmpty(localLine = stream.ReadLine()))
            {
                sb.Append(localLine).Append(Constants.CRLF);
            }

            string result = sb.ToString();
            Logger.DebugFormat("Original ICAP response Headers:\n{0}", result);
            return result;
        }

        /**
         * X-Violations-Found header processing
         */
        private static string parseXViolationsFoundValue(ref int line, string[] arrHeaders, int countViolations)
        {
            int i;
            string result = string.Format("Count={0}:", countViolations);
            for (i = 0; i < countViolations; i++)
            {
                result += string.Format(" {0}=(Filename={1}; ThreadDescription={2}; Problem={3}; Resolution={4})", 
                    i + 1, arrHeaders[++line], arrHeaders[++line], arrHeaders[++line], arrHeaders[++line]);
            }
            return result;
        }

        /**
         * Splits headers section of ICAP response (splits each physical line by ':' only for first occurrence)
         */
        internal static IDictionary<string, string> ParseICAPResponseHeaders(string headers)
        {
            Logger.DebugFormat("Invoking ParseICAPResponseHeaders('{0}')", headers);

            var dict = new Dictionary<string, string>();

            var splitted = headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < splitted.Length; i++)
            {
                // The split is at the first colon only, so values that contain colons stay whole.
                var parts = splitted[i].Split(new char[] { ':' }, 2);
                var headerName = parts[0];
                var headerValue = parts[1].Trim();

                if (headerName.Equals("X-Violations-Found"))
                {
                    // A non-numeric or out-of-range count makes Convert.ToInt16 throw.
                    var countViolations = Convert.ToInt16(headerValue);
                    headerValue = ICAPUtils.parseXViolationsFoundValue(ref i, splitted, countViolations);
                }

                // A repeated header name keeps only its last value.
                dict[headerName] = headerValue;

                Logger.DebugFormat("{0}:{1}", headerName, headerValue);
            }

            return dict;
        }

        /**
         * Parses special ICAP 'Encapsulated' header, which is used to tell which headers/bodies are presented within ICAP message
         */
        internal static IDictionary<string, int> ParseEncapsulatedHeader(IDictionary<string, string> icapRespHeaders)
        {
            Logger.DebugFormat("Invoking ParseEncapsulatedHeader('{0}')", icapRespHeaders);

            string headerValue;
            if (!icapRespHeaders.TryGetValue("Encapsulated", out headerValue))
            {
                Logger.Debug("Unexpected absence of Encapsulated header");
                throw new InvalidOperationException("Could not find Encapsulated header in ICAP response");
            }

            var result = new Dictionary<string, int>();

            // For example, "req-hdr=0, res-hdr=137, null-body=300" gives {req-hdr:0, res-hdr:137,
            // null-body:300}. Both spaces and commas act as separators, and empty pieces are
            // dropped.
            var encapsulatedParts = headerValue.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var p in encapsulatedParts)
            {
                var parts = p.Split(new char[] { '=' }, 2);

                int offset;
                if (!Int32.TryParse(parts[1], out offset))
                {
                    throw new InvalidOperationException("Couldn't parse offset of Encapsulated entry: " + p);
                }

                result[parts[0]] = offset;

                Logger.DebugFormat("{0}:{1}", parts[0], result[parts[0]]);
            }

            return result;
        }

        /**
         * Sends a file in chunks to the ICAP server, stopping early if the server has already responded
         */
        internal static void SendStreamChunked(Stream fileStream, IStreamPair stream, int maxChunkSize)
        {
            // An empty stream sends no data chunks, only the zero chunk.
            while (fileStream.Position < fileStream.Length)
            {
                SendStreamPortionInChunk(fileStream, stream.WriteStream, maxChunkSize);
                // This is checked after every chunk. On an early reply the method returns without
                // the terminating zero chunk.
                if (stream.ReadStream.DataAvailable)
                {
                    Logger.Debug("Got early response from ICAP Server. No more chunks will be sent");
                    return;
                }
            }

            SendZeroChunk(stream.WriteStream);
        }

        /**
         * Reads a portion of data in memory from disk and sends it in chunked encoding
         */
        internal static int SendStreamPortionInChunk(Stream fileStream, WriteStream socketConnection, int maxChunkSize)
        {
            if (maxChunkSize <= 0)
            {
                throw new ArgumentException("maxChunkSize should be positive");
            }

            // A new buffer is allocated on every call, so its size is bounded by maxChunkSize.
            var buffer = new Byte[maxChunkSize];
            int num = fileStream.Read(buffer, 0, buffer.Length);

            Logger.DebugFormat("Sending chunk of {0} bytes.", num);

            // The chunk size is written as lowercase hex with no padding, e.g. 4096 bytes gives
            // "1000\r\n".
            byte[] sizeBytes = Encoding.ASCII.GetBytes(num.ToString("x") + "\r\n");
            socketConnection.Write(sizeBytes, 0, sizeBytes.Length);
            socketConnection.Write(buffer, 0, num);
            socketConnection.Write(crlf, 0, crlf.Length);

            return num;
        }

        /// <summary>
        /// Sends the ICAP 'zero chunk'
        /// </summary>
        /// <param name="socketConnection">
        /// The stream to write in.
        /// </param>
        internal static void SendZeroChunk(Stream socketConnection)
        {
            Logger.Debug("Invoking SendZeroChunk()");
            socketConnection.Write(zeroChunk, 0, zeroChunk.Length);
        }

        /// <summary>
        /// Sends the ICAP feedback "zero ieof"
        /// </summary>
        /// <param name="socketConnection">
        /// The stream to write in.
        /// </param>
        internal static void SendZeroIeofChunk(Stream socketConnection)
        {
            Logger.Debug("Sending zero ieof chunk");
            socketConnection.Write(zeroIeofChunk, 0, zeroIeofChunk.Length);
        }

        /// <summary>
        /// Sends preview chunk
        /// </summary>
        /// <param name="fileStream"> File to preview. </param>
        /// <param name="socketConnection"> Socket to send file. </param>
        /// <param name="maxPreviewSize"> Максимальный размер превью. </param>
        /// <param name="maxChunkSize"> Максимальный размер куска. </param>
        internal static void SendPreviewChunk(Stream fileStream, WriteStream socketConnection, int maxPreviewSize, 
            int maxChunkSize)
        {
            if (maxPreviewSize < 0)
            {
                throw new ArgumentException("maxPreviewSize should not be negative");
            }
            if (maxChunkSize <= 0)
            {
                throw new ArgumentException("maxChunkSize should be positive");
            }

            // The cast to int limits this to streams whose Length fits in an int. With
            // maxPreviewSize 0 no data chunk is sent, only the terminator.
            int toTransfer = Math.Min((int)fileStream.Length, maxPreviewSize);

            Logger.DebugFormat("Preview size: {0}", toTransfer);

            while (toTransfer > 0)
            {
                toTransfer -= ICAPUtils.SendStreamPortionInChunk(fileStream, socketConnection, 
                    Math.Min(maxChunkSize, toTransfer));
            }

            // If data is left after the preview, a plain zero chunk is sent. If the whole stream
            // fit in the preview, "0; ieof" is sent instead.
            if (fileStream.Position < fileStream.Length)
            {
                SendZeroChunk(socketConnection);
            }
            else
            {
                SendZeroIeofChunk(socketConnection);
            }
        }

        /**
         * Reads ICAP response line as CRLF ('\r\n')
         */
        internal static bool ReadCRLF(ReadStream stream)
        {
            var line = stream.ReadLine();

            // Returns true only for an empty line.
            return line.Length == 0;
        }

        /// <summary>
        ///     Gets bytes from input stream and writes them to output stream.
        /// </summary>
        /// <param name="stream"> The input stream to get bytes from. </param>
        /// <param name="streamDest"> The output stream to write bytes in. </param>
        /// <param name="limitDest"> Если не null, задает максимальное число байт, записываемых в <paramref name="streamDest"/>. </param>
        internal static void ReadChunkedBody(ReadStream stream, WriteStream streamDest, long? limitDest)
        {
            bool ieof;
            ICAPUtils.ReadChunkedBodyExpectIeof(stream, streamDest, limitDest, out ieof);

            // This variant does not accept an ieof terminator and treats it as an error.
            if (ieof)
            {
                throw new InvalidOperationException("Unexpected ieof chunk");
            }
        }

        /// <summary>
        ///     Gets bytes from input stream and writes them to output stream.
        /// </summary>
        /// <param name="stream"> The input stream to get bytes from. </param>
        /// <param name="streamDest"> The output stream to write bytes in. </param>
        /// <param name="limitDest"> Если не null, задает максимальное число байт, записываемых в <paramref name="streamDest"/>. </param>
        internal static void ReadChunkedBodyExpectIeof(ReadStream stream, WriteStream streamDest, long? limitDest, out bool ieof)
        {
            ieof = false;
            long? globalLimit = limitDest;
            do {
                var chunkSizeLine = stream.ReadLine();

                // Up to three stray empty lines are skipped before the chunk-size line is
                // required.
                for (int retries = 3; chunkSizeLine.Length == 0 && retries > 0; chunkSizeLine = stream.ReadLine(), retries--)
                {
                    Logger.Debug(
                            "Bad offset recovery: just read an empty line " +
                            "where I expected a chunk delimiter. Read the spec, ICAP implementor!");
                }

                int bytesInChunk;
                // The size is parsed as bare hex, so a chunk extension fails to parse. The only
                // exception is the exact text "0; ieof".
                if (!Int32.TryParse(chunkSizeLine, NumberStyles.HexNumber, null, out bytesInChunk))
                {
                    if (chunkSizeLine == "0; ieof")
                    {
                        bytesInChunk = 0;
                        ieof = true;
                    }
                    else
                    {
                        throw new InvalidOperationException("Can't parse chunk size: " + chunkSizeLine);
                    }
                }

                // A hex parse into int accepts two's complement, e.g. "ffffffff" parses as -1, so
                // negative values are rejected here.
                if (bytesInChunk < 0)
                {
                    throw new InvalidOperationException("Can't parse chunk size: " + chunkSizeLine);
                }

                // The terminating chunk is followed by one empty line, which is consumed before
                // returning.
                if (bytesInChunk == 0)
                {
                    if (!ReadCRLF(stream))
                    {
                        throw new InvalidOperationException("Expected CRLF at the chunk ending");
                    }
                    return;
                }

                // The chunk is cut to the remaining limit. Only the cut part is read from the
                // stream, and the limit then drops to zero, so the method returns with the rest of
                // the body unread.
                if (globalLimit != null && globalLimit.Value < bytesInChunk)
                {
                    bytesInChunk = (int)globalLimit;
                }
                // Large chunks are copied in pieces of at most 81920 bytes, e.g. a 0x30000
                // (196608) byte chunk takes 81920 + 81920 + 32768.
                var chunkData = new byte[Math.Min(bytesInChunk, 81920)];

                int dirtyBytes = 0;
                while (dirtyBytes != bytesInChunk)
                {
                    int localBytes = stream.Read(chunkData, 0, Math.Min(chunkData.Length, bytesInChunk - dirtyBytes));
                    if (localBytes == 0)
                    {
                        break;
                    }
                    streamDest.Write(chunkData, 0, localBytes);
                    dirtyBytes += localBytes;
                }

                if (dirtyBytes != bytesInChunk)
                {
                    throw new InvalidOperationException("Unexpected end of stream");
                }

                if (globalLimit != null)
                {
                    globalLimit = globalLimit - bytesInChunk;
                    if (globalLimit == 0)
                    {
                        Logger.Debug("(we are not allowed to write anything more to destination stream, so simply exit)");
                        return;
                    }
                }
            } while (ReadCRLF(stream));

            throw new InvalidOperationException("Expected CRLF at the chunk ending");
        }

        /// <summary>
        /// Разбирает значение ID, соответствующее обработке в блоке ICAP заголовков.
        /// Ограничения на формат данных: "Resolution=0" ИЛИ "Resolution=011(iksadlskjlsdksjdlksjdlsalskd)"
        /// </summary>
        /// <param name="headerValue"></param>
        /// <returns>
        ///     Возвращает разобранное значение ID правила обработки в блоке ICAP заголовков.
        /// </returns>
        internal static int? ParseResolutionID(string headerValue)
        {
            // Only the single character after "Resolution=" is read, e.g. "Resolution=011(...)"
            // yields 0.
            var beginIndex = headerValue.IndexOf("Resolution=");
            var endIndex = headerValue.LastIndexOf("Resolution=");
            // This branch handles zero or one occurrence; when absent, both indices are -1.
            if (beginIndex == endIndex)
            {
                var resolutionValue = 0;
                if ((beginIndex > 0) && (Int32.TryParse(headerValue.Substring(beginIndex + "Resolution=".Length, 1), out resolutionValue) == true))
                    return resolutionValue;
                return null;
            }
            // With several occurrences the largest single-digit value wins, e.g. "Resolution=2 ...
            // Resolution=0" gives 2. Non-digit values are skipped.
            var startSearchIndex = 0;
            var maxResolutionID = 0;
            do
            {
                var recognizedResolutionID = 0;
                if (Int32.TryParse(headerValue.Substring(beginIndex + "Resolution=".Length, 1), out recognizedResolutionID) == true)
                {
                    maxResolutionID = Math.Max(recognizedResolutionID, maxResolutionID);
                }
                beginIndex = headerValue.IndexOf("Resolution=", beginIndex + 1);
            }
            while (beginIndex > 0);

            return maxResolutionID;


        }
        /// <summary>
        /// Ищет идентификато обработки в блоке ICAP заголовков. Если значение не найдено по умолчанию возвращается 0.
        /// </summary>
        /// <param name="headers">Блок ICAP заголовков</param>
        internal static int FindResolutionIDInICAPHeaders(IDictionary<string, string> headers)
        {
            // X-Infection-Found takes precedence. X-Violations-Found is consulted only when the
            // first header is absent or yields no ID. Its value was rebuilt by
            // ParseICAPResponseHeaders with one "Resolution=" entry per violation.
            if (headers.ContainsKey("X-Infection-Found"))
            {
                var result = ParseResolutionID(headers["X-Infection-Found"]);
                if (result != null) return result.Value;
            }
            if (headers.ContainsKey("X-Violations-Found"))
            {
                var result = ParseResolutionID(headers["X-Violations-Found"]);
                if (result != null) return result.Value;
            }
            return 0;
        }
        
    }
}
