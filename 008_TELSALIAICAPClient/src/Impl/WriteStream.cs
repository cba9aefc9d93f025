namespace TELSALIA.ICAP.Client.Impl {
  /// <summary>Stream the ICAP request is written to; writes go to BaseStream</summary>
  internal abstract class WriteStream : StreamDecorator {
  }
}
