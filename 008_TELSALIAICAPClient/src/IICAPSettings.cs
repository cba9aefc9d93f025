using System.Runtime.InteropServices;

namespace TELSALIA.ICAP.Client {
  /// <summary>
  /// Settings used to tune the way the Client communicates with the ICAP Server
  /// </summary>
  [ComVisible(true)]
  public interface IICAPSettings {
    /// <summary>
    /// The ICAP Server.
    /// </summary>
    string Server { get; set; }

    /// <summary>
    /// The port the ICAP Server is listening on
    /// </summary>
    int Port { get; set; }

    /// <summary>
    /// The ICAP operation
    /// </summary>
    string Method { get; set; }

    /// <summary>
    /// URI Path. Can be null.
    /// </summary>
    string Path { get; set; }

    /// <summary>
    /// URI Query. Can be null.
    /// </summary>
    string Query { get; set; }

    /// <summary>
    /// Max scan size. Value is sent to ICAP Server to tell it up to how many
    /// bytes of the file it should scan. Use 0 for unlimited.
    /// </summary>
    long MaximumScanSizeInBytes { get; set; }

    /// <summary>
    /// Whether to allow 204 if no modification is performed on a file
    /// </summary>
    bool Allow204 { get; set; }

    /// <summary>
    /// Whether to enable preview. Make the ICAP Server respond with very short answer
    /// about whether or not the file contains a virus.
    /// </summary>
    bool Preview { get; set; }

    /// <summary>
    /// Size of preview in bytes. Value is negotiated with ICAP Server and may be lowered,
    /// so don't be sure of the value returned for IICAPResponseOnOPTIONS.PreviewSizeInBytes
    /// </summary>
    int PreviewSizeInBytes { get; set; }

    /// <summary>
    /// Whether to use POST instead of GET when using a RESPMOD method. Note that
    /// POST is set automatically in case operation is REQMOD.
    /// </summary>
    bool UsePost { get; set; }

    /// <summary>
    /// Some ICAP Servers respond on OPTIONS with a list of methods with a single URI. This option
    /// allows you to work around this limitation without configuring more than 1 configuration
    /// within the ICAP Server
    /// </summary>
    bool AllowMultipleMethodsForOneURI { get; set; }

    /// <summary>
    /// This header may be set by ICAP Server in case it knows that file scanned should
    /// result in a legacy violation that has to be reported to the user. You should provide the
    /// header name and, if the producer allows, the name of the header you want to bind the
    /// end user to
    /// </summary>
    string ICAPResponseHeadersViolations { get; set; }
    
    /// <summary>
    /// This header may be set by ICAP Server in case it knows that file scanned should
    /// result in a legacy violation that has to be reported to the user. You should provide the
    /// header name (producer of the header has to be able to provide a unique header
    /// on a per request basis, this is a mandatory and this feature is a restriction of ICPUploadListener)
    /// and the format, using regex, of the legacy violation's unique id
    /// </summary>
    string ICAPResponseBodyViolations { get; set; }

    /// <summary>
    /// The name of the user in a domain (active directory))
    /// </summary>
    string AuthenticationUsername { get; set; }

    /// <summary>
    /// A list of windows groups this user is part of. Only set if the client wants to know the user is in select groups.
    /// </summary>
    string AuthenticationGroups { get; set; }

    /// <summary>
    /// The timeout of the connection in milliseconds
    /// </summary>
    int ConnectionTimeoutInMs { get; set; }

    /// <summary>
    /// The HTTP Server this is being used and the response relates to
    /// </summary>
    string HTTPServer { get; set; }

    /// <summary>
    /// HTTP user accessing the HTTP Server
    /// </summary>
    string HTTPUser { get; set; }

    /// <summary>
    /// Password used to access the HTTP Server. WARNING! Although not visible while running, this password is stored in plaintext in memory
    /// </summary>
    string HTTPPassword { get; set; }

    /// <summary>
    /// Holds the name of the file that is being uploaded, if it contains the client will replace the original
    /// filename with this new filename while performing a REQMOD operation
    /// </summary>
    string FileName { get; set; }

    /// <summary>
    /// If set to true ICAP Client will interrupt the response body on receiving
    /// any part of the body from the ICAP Server that exceeds the ResponseBodySizeLimit property
    /// </summary>
    bool UseResponseBodySizeLimit { get; set; }

    /// <summary>
    /// Sets the limit as to how much the response of the body the calle is interested in accepting
    /// </summary>
    long ResponseBodySizeLimit { get; set; }

    /// <summary>
    /// Holds the IP address of the client
    /// </summary>
    string ClientIP { get; set; }

    /// <summary>
    /// Holds the IP address of the machine previously operated on, this should be filled from the HTTP or Application server machine
    /// </summary>
    string ServerIP { get; set; }

    /// <summary>
    /// Unique ID of the organisation making the ICAP Call
    /// </summary>
    string SubscriberID { get; set; }
  }
}
