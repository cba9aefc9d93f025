/*
 * MemoryStream that serves as its own IResponseStream, returning itself from GetStream and
 * decoding its bytes as UTF-8.
 */
using System.IO;
using System.Text;

namespace TELSALIA.ICAP.Client.Impl {
  internal class ResponseStream : MemoryStream, IResponseStream {
    public ResponseStream() {}
    public ResponseStream(byte[] buffer) : base(buffer) {}
    
    public MemoryStream GetStream() {
      return this;
    }

    /// <summary>
    /// Reads from the current Position, so a stream whose Position sits at Length returns an empty
    /// string.
    /// </summary>
    public string ReadAsText() {
      var buffer = new byte[Length + 1];
      var read = Read(buffer, 0, buffer.Length);
      return Encoding.UTF8.GetString(buffer, 0, read);
    }
  }
}
