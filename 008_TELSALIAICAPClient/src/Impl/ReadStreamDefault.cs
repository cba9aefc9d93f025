/*
 * Reads lines and raw bytes from any stream through a ReadStreamImpl with a 4096-byte buffer.
 * ReadLine can buffer bytes past the end of a line, and Read hands those bytes out before it reads
 * the stream again, so mixed calls keep the byte order.
 */
namespace TELSALIA.ICAP.Client.Impl
{
    #region Using

    using System.IO;

    #endregion

    internal class ReadStreamDefault : ReadStream
    {
        #region Fields

        private Stream stream;
        private readonly ReadStreamImpl readStreamImpl;

        #endregion

        #region Constructors

        public ReadStreamDefault(Stream stream)
        {
            this.stream = stream;
            this.readStreamImpl = new ReadStreamImpl(4096);
        }

        #endregion

        #region Properties

        protected override Stream BaseStream
        {
            get
            {
                return this.stream;
            }
        }

        /// <summary>
        /// True when bytes remain buffered or the stream's position is below its length, which
        /// needs a stream that reports both.
        /// </summary>
        public override bool DataAvailable
        {
            get
            {
                return this.readStreamImpl.DataAvailable || this.stream.Position < this.stream.Length;
            }
        }
        #endregion

        #region Public methods

        public override string ReadLine()
        {
            return this.readStreamImpl.ReadLine(this.stream);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.readStreamImpl.Read(this.stream, buffer, offset, count);
        }
        #endregion
    }
}
