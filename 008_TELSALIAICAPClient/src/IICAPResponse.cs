using System.Collections;
using System.Runtime.InteropServices;

namespace TELSALIA.ICAP.Client {
  /// <summary>
  /// Response object holding the result of scanning a file with the ICAP protocol
  /// </summary>
  [ComVisible(true)]
  public interface IICAPResponse {
    /// <summary>
    /// Whether the user of the ICAP submission has a legacy violation that should be reported for this file
    /// </summary>
    bool IsLegacyViolation { get; }
    
    /// <summary>
    /// Whether a connectivity error occurred
    /// </summary>
    bool HasConnectivityError { get; }

    /// <summary>
    /// Whether a HTTP error occurred (4xx/5xx range)
    /// </summary>
    bool HasHTTPError { get; }
    
    /// <summary>
    /// Returns the resolution ID
    /// </summary>
    int ResolutionID { get; }

    /// <summary>
    /// The ICAP Response line
    /// </summary>
    string ICAPResponseLine { get; }

    /// <summary>
    /// The ICAP Response headers
    /// </summary>
    IDictionary ICAPResponseHeaders { get; }

    /// <summary>
    /// The ICAP Response headers in raw format
    /// </summary>
    string ICAPResponseHeadersRaw { get; }

    /// <summary>
    /// The encapsulated HTTP headers from the ICAP response
    /// </summary>
    IResponseStream ResponseHTTPHeadersStream { get; }
    
    /// <summary>
    /// The encapsulated HTTP response body, potentially modified on exit.
    /// If the result was not modified the stream is empty
    /// </summary>
    IResponseStream ResponseBodyStream { get; }

    /// <summary>
    /// Writes the contents of the Response Body Stream to a file at the specified file path
    /// </summary>
    void SaveResponseBodyToFile(string filePath);
    
    /// <summary>
    /// Returns the ISTag from the ICAP Response Headers or null if the header is missing
    /// </summary>
    string ISTag { get; }
  }
}
