/*
 * Exposes at most the first limit bytes of the wrapped stream: Length reports the smaller of the
 * decorator's base length and the limit, and Read shortens each request so reading stops there.
 */
using System;
using System.IO;

namespace TELSALIA.ICAP.Client.Impl
{
    internal class LimitedLengthStream : StreamDecorator
    {
        private readonly Stream stream;

        private readonly long limit;

        public LimitedLengthStream(Stream stream, long limit)
        {
            // Position must start at 0 because Read compares the wrapped stream's absolute
            // position against Length.
            if (stream.Position != 0L)
            {
                throw new InvalidOperationException("Unexpected stream position, expected 0, observed: " + stream.Position);
            }

            this.stream = stream;
            this.limit = limit;
        }

        public override long Length
        {
            get
            {
                return Math.Min(base.Length, limit);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (stream.Position >= Length)
            {
                return 0;
            }

            var localRemain = Length - stream.Position;
            if (localRemain < 0)
            {
                throw new InvalidOperationException("Unexpected stream state: Length < Position");
            }

            // Example: limit 100, position 90, count 50 gives localRemain 10, so only 10 bytes are
            // requested.
            if (count > localRemain)
            {
                count = (int)localRemain;
            }

            return base.Read(buffer, offset, count);
        }

        protected override Stream BaseStream
        {
            get
            {
                return stream;
            }
        }
    }
}
