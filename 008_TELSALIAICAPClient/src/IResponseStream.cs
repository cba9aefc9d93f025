using System.IO;

namespace TELSALIA.ICAP.Client {
  /// <summary>
  /// Contains an encapsulated HTTP header or body
  /// </summary>
  public interface IResponseStream {
    /// <summary>
    /// The size of this stream
    /// </summary>
    long Length { get; }
    
    /// <summary>
    /// Offers access to the raw stream to read the data
    /// </summary>
    int Read(byte[] buffer, int offset, int count);

    /// <summary>
    /// Seeks the offset in this stream up to count bytes as a start position
    /// </summary>
    long Seek(long offset, SeekOrigin loc);

    /// <summary>
    /// Returns the stream
    /// </summary>
    MemoryStream GetStream();

    /// <summary>
    /// Utility method for converting this stream to text
    /// </summary>
    /// <returns>The data contained in this stream as text</returns>
    string ReadAsText();
  }
}
