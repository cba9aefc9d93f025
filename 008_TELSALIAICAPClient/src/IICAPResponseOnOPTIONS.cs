using System.Runtime.InteropServices;

namespace TELSALIA.ICAP.Client {
  /// <summary>
  /// Response object for the special OPTIONS operation
  /// </summary>
  [ComVisible(true)]
  public interface IICAPResponseOnOPTIONS {
    /// <summary>
    /// Indicates whether the ICAP Server can respond on a preview, ISTag is filled
    /// </summary>
    bool PreviewEnabled { get; }

    /// <summary>
    /// The size of the preview that can be used before ICAP Server can respond, valid when
    /// PreviewEnabled == true
    /// </summary>
    int PreviewSizeInBytes { get; }

    /// <summary>
    /// Time that response from ICAP Server is valid, ISTag cannot change unless &lt; TimeToLive
    /// </summary>
    int TimeToLive { get; }

    /// <summary>
    /// ICAP-specific
    /// </summary>
    string XIncludeHeaders { get; }
  }
}
