/*
 * Wraps another stream and forwards each property and method to it unchanged, so that a subclass
 * overrides only what it adds or alters. ReadStream, for example, builds line and exact-length
 * reads on top of this.
 */
using System.IO;

namespace TELSALIA.ICAP.Client.Impl
{
    /// <summary>
    /// Stream that hands every call on to the stream returned by BaseStream; subclasses override
    /// only the members they change. Disposing it disposes the wrapped stream.
    /// </summary>
    internal abstract class StreamDecorator : Stream
    {
        /// <summary>
        /// Every member reads this property again on each call, so each call goes to whatever
        /// stream it returns at that moment.
        /// </summary>
        protected abstract Stream BaseStream { get; }

        public override bool CanRead
        {
            get { return BaseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return BaseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return BaseStream.CanWrite; }
        }

        public override long Length
        {
            get { return BaseStream.Length; }
        }

        public override long Position
        {
            get { return BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public override void Flush()
        {
            BaseStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // May return fewer bytes than count, and 0 at end of stream, exactly as the wrapped
            // stream does. This is why ReadStream.ReadBytes loops.
            return BaseStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return BaseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            BaseStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            BaseStream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only on an explicit Dispose or Close, never from a finalizer, where the wrapped
                // stream may already be gone.
                BaseStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
