using System.Runtime.InteropServices;

namespace TELSALIA.ICAP.Client {
  /// <summary>
  /// Factory interface for creating ICAP-related objects
  /// </summary>
  [ComVisible(true)]
  public interface IFactory {
    /// <summary>Creates a new ICAP Client instance</summary>
    /// <returns>A new ICAP Client</returns>
    IICAPClient CreateClient();

    /// <summary>Creates a new ICAP Settings instance</summary>
    /// <returns>A new ICAP Settings instance</returns>
    IICAPSettings CreateSettings();
  }
}
