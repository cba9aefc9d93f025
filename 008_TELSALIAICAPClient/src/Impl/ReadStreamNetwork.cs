/*
 * Reads from a NetworkStream through a ReadStreamImpl helper created with 4096 as its argument;
 * ReadLine and Read both hand the socket stream to that helper, and BaseStream exposes the raw
 * stream.
 */
using System.IO;
using System.Net.Sockets;

namespace TELSALIA.ICAP.Client.Impl {
  /// <summary>Implementation of IReadStream for NetworkStreams</summary>
  internal class ReadStreamNetwork : ReadStream {
    private NetworkStream networkStream;
    private readonly ReadStreamImpl readStreamImpl;

    public ReadStreamNetwork(NetworkStream networkStream) {
      this.networkStream = networkStream;
      readStreamImpl = new ReadStreamImpl(4096);
    }

    protected override Stream BaseStream {
      get { return networkStream; }
    }

    /// <summary>
    /// True if either the helper or the socket reports pending data.
    /// </summary>
    public override bool DataAvailable {
      get { return readStreamImpl.DataAvailable || networkStream.DataAvailable; }
    }

    public override string ReadLine() {
      return readStreamImpl.ReadLine(networkStream);
    }

    public override int Read(byte[] buffer, int offset, int count) {
      return readStreamImpl.Read(networkStream, buffer, offset, count);
    }
  }
}
