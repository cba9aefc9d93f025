/*
 * Holds the server address, port and admin credentials used for remote administration, and opens
 * or hands back a pooled ConnectionManager connection with them. While useConfigurationFile is
 * true, each property getter reloads its value from the EFTServerRemoteAdministration
 * configuration and overwrites the stored field, so values set through the setters only survive
 * when that flag is false. Derived classes call one of the Connect overloads, work through
 * Connection, then call Close in a finally block so the connection returns to the pool.
 */
using gs = CaldaVel;
using gfs = CaldaVel.EFTServices;
using gfa = CaldaVel.EFTAdhoc.Common;

namespace CaldaVel.EFTServices
{
    public abstract class Base
    {
        #region vars
        /// <summary>
        /// Defaults to true, so every getter below reads the configuration unless a caller turns
        /// this off first.
        /// </summary>
        private bool _useConfigurationFile = true;
        public bool useConfigurationFile
        {
            get
            {
                return _useConfigurationFile;
            }
            set
            {
                _useConfigurationFile = value;
            }
        }

        private string _Host;
        public string Host
        {
            get
            {
                // A configured null becomes an empty string, and the field is rewritten on every
                // read, which discards any value set earlier.
                if (useConfigurationFile)
                {
                    if (gfa.Configuration.EFTServerRemoteAdministration.Server != null)
                    {
                        _Host = gfa.Configuration.EFTServerRemoteAdministration.Server;
                    }
                    else
                    {
                        _Host = "";
                    }
                }
                return _Host;
            }
            set
            {
                _Host = value;
            }
        }
        private int _Port;
        public int Port
        {
            get
            {
                if (useConfigurationFile)
                {
                    // A configured port of 0 leaves the stored field as it is, so a port set
                    // earlier, or the default 0, is returned.
                    if (gfa.Configuration.EFTServerRemoteAdministration.Port != 0)
                    {
                        _Port = gfa.Configuration.EFTServerRemoteAdministration.Port;
                    }
                }
                return _Port;
            }
            set
            {
                _Port = value;
            }
        }

        private bool _AdminImpersonate;
        public bool AdminImpersonate
        {
            get
            {
                if (useConfigurationFile)
                {
                    _AdminImpersonate = gfa.Configuration.EFTServerRemoteAdministration.UseImpersonation;
                }
                return _AdminImpersonate;
            }
            set
            {
                _AdminImpersonate = value;
            }
        }

        private string _AdminUsername;
        public string AdminUsername
        {
            get
            {
                // Credentials come from configuration only when it also enables impersonation;
                // otherwise the last value set is returned. For example, with UseImpersonation
                // false the user name passed to Connect(username, password) is the one used.
                if (useConfigurationFile && AdminImpersonate)
                {
                    if (gfa.Configuration.EFTServerRemoteAdministration.AdminUsername != null)
                    {
                        _AdminUsername = gfa.Configuration.EFTServerRemoteAdministration.AdminUsername;
                    }
                    else
                    {
                        _AdminUsername = "";
                    }
                }
                return _AdminUsername;
            }
            set
            {
                _AdminUsername = value;
            }
        }

        private string _AdminPassword;
        public string AdminPassword
        {
            get
            {
                if (useConfigurationFile && AdminImpersonate)
                {
                    if (gfa.Configuration.EFTServerRemoteAdministration.AdminPassword != null)
                    {
                        // The configured value goes through GlobalFunction.Decode64 before use,
                        // while a value assigned through the setter is returned as is.
                        _AdminPassword = gfa.GlobalFunction.Decode64(gfa.Configuration.EFTServerRemoteAdministration.AdminPassword);
                    }
                    else
                    {
                        _AdminPassword = "";
                    }
                }
                return _AdminPassword;
            }
            set
            {
                _AdminPassword = value;
            }
        }

        /// <summary>
        /// Assigned by each Connect call and null before the first one, so Close without a prior
        /// Connect throws NullReferenceException.
        /// </summary>
        protected Connection Connection;
        #endregion

        #region Functions
        protected void Connect()
        {
            Connection = ConnectionManager.getConnection(Host, Port, AdminUsername, AdminPassword);
        }

        protected void Connect(string username, string password)
        {
            // The getters read back on the next line still apply configuration when
            // useConfigurationFile is true, so these arguments may be replaced by configured
            // values.
            AdminImpersonate = true;
            AdminUsername = username;
            AdminPassword = password;
            Connection = ConnectionManager.getConnection(Host, Port, AdminUsername, AdminPassword);
        }

        protected void Connect(string host, int port, string username, string password)
        {
            AdminImpersonate = true;
            Host = host;
            Port = port;
            AdminUsername = username;
            AdminPassword = password;
            Connection = ConnectionManager.getConnection(Host, Port, AdminUsername, AdminPassword);
        }

        /// <summary>
        /// Only returns the connection to the pool; the server session stays open until the health
        /// pass closes it.
        /// </summary>
        protected void Close()
        {
            Connection.Close();
        }
        #endregion
    }
}
