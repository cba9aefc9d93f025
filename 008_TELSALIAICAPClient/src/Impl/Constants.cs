namespace TELSALIA.ICAP.Client.Impl
{
    /// <summary>
    /// Line ending, X-header names and response codes of the ICAP protocol used by the client.
    /// </summary>
    internal static class Constants
    {
        internal const string CRLF = "\r\n";

        internal const string X_HEADER_AUTHENTICATED_USER = "X-Authenticated-User";
        internal const string X_HEADER_AUTHENTICATED_GROUPS = "X-Authenticated-Groups";
        internal const string X_HEADER_CLIENT_IP = "X-Client-IP";
        internal const string X_HEADER_SERVER_IP = "X-Server-IP";
        internal const string X_HEADER_SUBSCRIBER_ID = "X-Subscriber-ID";

        internal const string RESCODE_200 = "200";
        internal const string RESCODE_204 = "204";
    }
}
