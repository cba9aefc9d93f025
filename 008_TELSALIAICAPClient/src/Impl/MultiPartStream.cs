/*
 * Presents a content stream as one multipart/form-data file part: an ASCII header carrying the
 * boundary, the URL-encoded file name and a MIME type looked up from that name, then the wrapped
 * stream's bytes, then a CRLF and the closing boundary. Read chooses the segment from the Position
 * it keeps itself, not from the inner streams' positions.
 */
namespace TELSALIA.ICAP.Client.Impl
{
    #region Using

    using System.IO;
    using System.Text;
    using System.Web;

    #endregion

    internal class MultiPartStream : StreamDecorator
    {
        #region Fields

        private readonly Stream stream;
        private readonly Stream prefixStream;
        private readonly Stream suffixStream;

        #endregion

        #region Constructors

        public MultiPartStream(Stream stream, string boundary, string fileName)
        {
            this.stream = stream;

            string fileMimeType = MimeType.GetMimeType(fileName);

            string fileTemplate = "--{0}\r\n"
                                  + "Content-Disposition: form-data; name=\"file1\"; filename=\"{1}\"\r\n"
                                  + "Content-Transfer-Encoding: binary\r\n"
                                  + "Content-Type: {2}\r\n"
                                  + "\r\n";

            // The header is encoded once here and served from memory, so its byte count is fixed
            // before any read.
            this.prefixStream = new MemoryStream(
                Encoding.ASCII.GetBytes(
                    string.Format(fileTemplate, boundary, HttpUtility.UrlEncode(fileName), fileMimeType)));

            // The leading CRLF ends the file content before the closing boundary.
            string postTemplate = "\r\n"
                                  + "--" + boundary + "--";

            this.suffixStream = new MemoryStream(Encoding.ASCII.GetBytes(postTemplate));
        }

        #endregion

        #region Properties

        public override long Length
        {
            get
            {
                // Adds the wrapped stream's Length, so that stream has to report one.
                return this.prefixStream.Length + this.stream.Length + this.suffixStream.Length;
            }
        }

        #endregion

        #region Public methods

        public override int Read(byte[] buffer, int offset, int count)
        {
            int result;

            // Each call reads from one segment only, so a read that crosses a boundary returns
            // fewer bytes than asked. For example, with a 100-byte header and a 50-byte body,
            // positions 0–99 read the header, 100–149 the body and 150 onward the suffix.
            if (this.Position < this.prefixStream.Length)
            {
                result = this.prefixStream.Read(buffer, offset, count);
                this.Position += result;

                return result;
            }

            if (this.Position < this.prefixStream.Length + this.stream.Length)
            {
                result = this.stream.Read(buffer, offset, count);
                this.Position += result;

                return result;
            }

            result = this.suffixStream.Read(buffer, offset, count);
            this.Position += result;

            return result;
        }

        #endregion

        #region Overridden methods

        protected override Stream BaseStream
        {
            get
            {
                return this.stream;
            }
        }

        /// <summary>
        /// Counts only bytes returned by Read, and the dispatch above depends on this count.
        /// </summary>
        public override long Position { get; set; }

        #endregion
    }
}
