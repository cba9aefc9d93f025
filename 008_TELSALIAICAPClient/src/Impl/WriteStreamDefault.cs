/*
 * Adapts any Stream to the WriteStream base by returning the stream it was given as BaseStream.
 */
using System.IO;

namespace TELSALIA.ICAP.Client.Impl {
  /// <summary>Implementation of IWriteStream for standard streams</summary>
  internal class WriteStreamDefault : WriteStream {
    private readonly Stream stream;

    public WriteStreamDefault(Stream stream) {
      this.stream = stream;
    }

    protected override Stream BaseStream {
      get { return stream; }
    }
  }
}
