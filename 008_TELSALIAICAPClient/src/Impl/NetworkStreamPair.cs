/*
 * Wraps one NetworkStream in a reading wrapper and a writing wrapper that share it, and exposes
 * both as a single disposable pair.
 */
namespace TELSALIA.ICAP.Client.Impl
{
    using System.Net.Sockets;

    internal sealed class NetworkStreamPair : IStreamPair
    {
        public NetworkStreamPair(NetworkStream networkStream)
        {
            this.ReadStream = new ReadStreamNetwork(networkStream);
            this.WriteStream = new WriteStreamNetwork(networkStream);
        }

        #region Properties

        public ReadStream ReadStream { get; private set; }

        public WriteStream WriteStream { get; private set; }

        #endregion

        /// <summary>
        /// Disposes the read wrapper first and the write wrapper second.
        /// </summary>
        public void Dispose()
        {
            this.ReadStream.Dispose();
            this.WriteStream.Dispose();
        }
    }
}
