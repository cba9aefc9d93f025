/*
 * Read-only connection details: host, port, authentication type, username and password.
 */
using OutlookAddIn.Settings;


namespace OutlookAddIn.Service
{
    public interface IConnectionParams
    {
        string Host { get; }

        int Port { get; }

        AUTH_TYPE AuthType { get; }

        string Username { get; }

        string Password { get; }
    }
}
