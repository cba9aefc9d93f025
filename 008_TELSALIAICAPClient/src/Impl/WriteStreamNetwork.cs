/*
 * Adapts a NetworkStream to the WriteStream base by returning it as BaseStream; it is the
 * write-side counterpart of ReadStreamNetwork.
 */
using System.IO;
using System.Net.Sockets;

namespace TELSALIA.ICAP.Client.Impl {
  /// <summary>Implementation of IWriteStream for NetworkStreams</summary>
  internal class WriteStreamNetwork : WriteStream {
    private readonly NetworkStream networkStream;

    public WriteStreamNetwork(NetworkStream networkStream) {
      this.networkStream = networkStream;
    }

    protected override Stream BaseStream {
      get { return networkStream; }
    }
  }
}
