using System.IO;
using System.Runtime.InteropServices;

namespace TELSALIA.ICAP.Client {
  /// <summary>
  /// Interface for objects which act as an ICAP Client
  /// </summary>
  [ComVisible(true)]
  public interface IICAPClient {
    /// <summary>
    /// Check a file using the ICAP protocol.
    /// </summary>
    IICAPResponse CheckFile(string filePath, IICAPSettings settings);

    /// <summary>
    /// Check a file using the ICAP protocol.
    /// </summary>
    IICAPResponse CheckFile(Stream fileStream, IICAPSettings settings);

    /// <summary>
    /// Check a file using the ICAP protocol.
    /// </summary>
    IICAPResponse CheckFile(byte[] fileContents, IICAPSettings settings);

    /// <summary>
    /// Do a GetOPTIONS call
    /// </summary>
    IICAPResponseOnOPTIONS GetOPTIONS(IICAPSettings settings);

    /// <summary>
    /// Filters the settings object X-Include values
    /// by the X-Include values returned from a prior OPTIONS call
    /// </summary>
    void FilterSettingsByXInclude(IICAPSettings settings, string xInclude);
  }
}
