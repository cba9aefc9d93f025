/*
 * Holds the host, port, authentication type and credentials that a REST client connects with.
 * Values are set once in the constructor and are read-only afterwards; RestService builds a fresh
 * instance from the add-in settings for each request.
 */
using OutlookAddIn.Settings;

namespace OutlookAddIn.Service
{
    public class ConnectionParams : IConnectionParams
    {
        public string Host                  { get; private set; }
        public int Port                     { get; private set; }
        public AUTH_TYPE AuthType           { get; private set; }
        public string Username              { get; private set; }
        public string Password              { get; private set; }

        public ConnectionParams(string pHost, int pPort, AUTH_TYPE pAuthType, string pUsername, string pPassword)
        {
            Host             = pHost;
            Port             = pPort;
            AuthType         = pAuthType;
            Username         = pUsername;
            Password         = pPassword;
        }
    }
}
