namespace TELSALIA.ICAP.Client.Impl
{
    #region Using

    using System;
    using System.IO;
    using System.Text;

    #endregion

    /// <summary>
    /// Provides access to a whole stream and a single line.
    /// </summary>
    internal class ReadStreamImpl
    {
        #region Fields

        private readonly byte[] readLineBuf;
        private int dataOffset;
        private int dataCount;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="ReadStreamImpl"/>.
        /// </summary>
        /// <param name="bufSize">Size of the internal buffer.</param>
        public ReadStreamImpl(int bufSize = 4096)
        {
            this.readLineBuf = new byte[bufSize];
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads a line from the specified stream.
        /// </summary>
        /// <returns>A string that represents the line.</returns>
        /// <exception cref="InvalidOperationException">The read operation failed.</exception>
        public string ReadLine(Stream stream)
        {
            // Unconsumed bytes left by the previous call are moved to the start of the buffer, so
            // each search and refill works on one contiguous block beginning at index 0.
            Array.Copy(this.readLineBuf, this.dataOffset, this.readLineBuf, 0, this.dataCount);
            this.dataOffset = 0;

            int readPos = 0;

            while (this.dataCount <= this.readLineBuf.Length)
            {
                // The loop stops one byte short because a match needs both the CR and the
                // following LF in the buffer.
                for (int i = readPos; i < this.dataCount - 1; i++)
                {
                    if (this.readLineBuf[i] == '\r' && this.readLineBuf[i + 1] == '\n')
                    {
                        // The returned line excludes the CRLF; any bytes after it stay buffered
                        // for the next ReadLine or Read call.
                        this.dataOffset = i + 2;
                        this.dataCount -= i + 2;
                        return Encoding.ASCII.GetString(this.readLineBuf, 0, i);
                    }
                }

                // Backing up one byte catches a CR that ended the previous chunk with its LF
                // arriving in the next read.
                readPos = this.dataCount > 0 ? this.dataCount - 1 : 0; // Re-check the last byte from the previous read operation.

                // Once the buffer is full, count is zero, Read returns 0 and the loop breaks, so a
                // line longer than the buffer ends in the "Could not find CRLF" exception.
                int read = stream.Read(this.readLineBuf, this.dataCount, this.readLineBuf.Length - this.dataCount);
                if (read == 0)
                {
                    break;
                }

                this.dataCount += read;
            }

            // An empty buffer at end of stream means no bytes arrived at all; leftover bytes
            // without a CRLF fall through to the second exception.
            if (this.dataCount == 0)
            {
                throw new InvalidOperationException("Unexpected end of stream");
            }

            throw new InvalidOperationException("Could not find CRLF in stream");
        }

        /// <summary>
        /// Reads a sequence of bytes from the current stream and advances the position within the stream by the 
        /// number of bytes read.
        /// </summary>
        /// <param name="stream">Underlying stream.</param>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
        /// <param name="count">A maximum number of bytes to be read from the current stream.</param>
        public int Read(Stream stream, byte[] buffer, int offset, int count)
        {
            // With nothing buffered, the read goes straight to the stream; otherwise only buffered
            // bytes are returned, even if fewer than count, so callers must loop.
            if (this.dataCount == 0)
            {
                return stream.Read(buffer, offset, count);
            }

            int bytesToCopy = Math.Min(count, this.dataCount);
            Array.Copy(this.readLineBuf, this.dataOffset, buffer, offset, bytesToCopy);

            this.dataOffset += bytesToCopy;
            this.dataCount -= bytesToCopy;

            return bytesToCopy;
        }

        public bool DataAvailable
        {
            get
            {
                return this.dataCount > 0;
            }
        }
        #endregion
    }
}
