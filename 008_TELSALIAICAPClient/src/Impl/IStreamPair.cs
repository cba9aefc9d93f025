using System;

namespace TELSALIA.ICAP.Client.Impl {
  /// <summary>Provides a simple Stream pair</summary>
  internal interface IStreamPair : IDisposable {
    // The stream we read from
    ReadStream ReadStream { get; }
    // The stream we write to
    WriteStream WriteStream { get; }
  }
}
