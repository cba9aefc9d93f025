using System;

namespace TELSALIA.ICAP.Client.Impl {
  /// <summary>Stream the ICAP response is read from, by lines or by bytes</summary>
  internal abstract class ReadStream : StreamDecorator {
    /// <summary>True while a read would return data without waiting</summary>
    public abstract bool DataAvailable { get; }

    /// <summary>Reads up to the next CRLF and returns the line without it</summary>
    public abstract string ReadLine();

    /// <summary>Reads exactly count bytes; Read may return fewer, so this loops</summary>
    public byte[] ReadBytes(int count) {
      var result = new byte[count];
      int done = 0;
      while (done < count) {
        int read = Read(result, done, count - done);
        if (read == 0) {
          throw new InvalidOperationException("Unexpected end of stream");
        }
        done += read;
      }
      return result;
    }
  }
}
