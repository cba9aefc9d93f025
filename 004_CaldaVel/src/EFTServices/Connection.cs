/*
 * Pools administration connections to the server and wraps each one's COM session with lookups for
 * sites, user settings, templates and the auditor. getConnection, under a lock on the
 * ConnectionManager type, hands back an idle pooled connection with identical host, port and
 * credentials, or opens a new one. Its first call also resets four performance counters and starts
 * a background health thread. Close and Dispose only mark a connection unused and stamp its time,
 * and every HEALTH_INTERVAL seconds the health pass closes sessions idle longer than IDLE_TIMEOUT
 * and evicts disconnected entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using SFTPCOMINTERFACELib;
using gs = CaldaVel;
using gf = CaldaVel.EFTAdhoc.Common;

namespace CaldaVel.EFTServices
{
    /// <summary>
    /// Every read and write of ConnectionPool in getConnection and checkHealth happens inside lock
    /// (typeof(ConnectionManager)), so callers and the health thread never change the list at the
    /// same time.
    /// </summary>
    public static class ConnectionManager
    {
        // Handle One Thread for Connection Managment
        // This thread wil check in that collection the connections that have not been usedthe last 10 seconds, and close them!        

        internal static List<Connection> ConnectionPool = new List<Connection>();

        #region
        const int MAX_CONN_POOL = -1;   // unlimited now!
        /// <summary>
        /// Compared with a strict greater-than against fractional elapsed seconds, so a connection
        /// released 10.0 seconds ago is kept and one released 10.5 seconds ago is closed.
        /// </summary>
        const int IDLE_TIMEOUT = 10;   // seconds
        const int HEALTH_INTERVAL = 10;   // seconds

        /// <summary>
        /// Created with the type but started only once, by the first getConnection call, which uses
        /// its Unstarted state to detect that first call.
        /// </summary>
        static Thread HealthThread = new Thread(HealthWorking);
        static Process CurrentProcess = Process.GetCurrentProcess();

        /// <summary>
        /// Creates the counters' category where no installer has created it.
        /// </summary>
        static void CreateCounterCategory()
        {
            // Registers the four counters as 64-bit item counts in one multi-instance category;
            // getConnection calls this only if the category does not exist yet.
            CounterCreationDataCollection counters = new CounterCreationDataCollection();
            foreach (string name in new string[] { "NumberofPooledConnections", "NumberofActiveConnections", "NumberofInactiveConnections", "NumberofDeadConnections" })
            {
                counters.Add(new CounterCreationData(name, name, PerformanceCounterType.NumberOfItems64));
            }
            PerformanceCounterCategory.Create("EFT$SFTPCOMINTERFACE:Connections", "Pooled connections to the EFT Server", PerformanceCounterCategoryType.MultiInstance, counters);
        }

        static void StartHealthProcess()
        {
            HealthThread.Priority = ThreadPriority.AboveNormal;
            HealthThread.Name = "ConnectionManagerHealth";
            HealthThread.Start();
        }

        static void HealthWorking()
        {
            while (true)
            {
                // Masking out the Background flag lets a background thread, whose state is
                // Background | Running, compare equal to Running.
                if ((Thread.CurrentThread.ThreadState & ~System.Threading.ThreadState.Background) == System.Threading.ThreadState.Running)
                {
                    checkHealth();
                }
                Thread.Sleep(HEALTH_INTERVAL * 1000); // check every n seconds.
            }
        }

        /// <summary>
        /// Opens the four counters writable under this process's name as the instance, recomputes
        /// them, evicts dead connections, and closes the counter handles before returning.
        /// </summary>
        private static void checkHealth()
        {
            // inizialite counters
            PerformanceCounter NumberofPooledConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofPooledConnections", CurrentProcess.ProcessName, false);
            PerformanceCounter NumberofActiveConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofActiveConnections", CurrentProcess.ProcessName, false);
            PerformanceCounter NumberofInactiveConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofInactiveConnections", CurrentProcess.ProcessName, false);
            PerformanceCounter NumberofDeadConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofDeadConnections", CurrentProcess.ProcessName, false);
            lock (typeof(ConnectionManager))
            {
                NumberofPooledConnections.RawValue = ConnectionPool.Count;
                // Active and inactive are recounted from zero on each pass, but the dead counter
                // is never reset here, so it accumulates the closes since getConnection or
                // StopHealthProcess last zeroed it.
                NumberofInactiveConnections.RawValue= 0;
                NumberofActiveConnections.RawValue= 0;
                ConnectionPool.ForEach(connection =>
                {
                    
                    // A connection whose COM object is already gone is marked Disconnected so that
                    // RemoveAll below evicts it, but it is still counted as active or inactive in
                    // this pass.
                    if (connection.IServer == null)
                    {
                        connection._State = ServerStateTypes.Disconnected;
                    }

                    if (!connection.IsConnectionUsed)
                    {
                        if ((DateTime.Now - connection.LastUsedTime).TotalSeconds > IDLE_TIMEOUT)
                        {
                            if (connection.State == ServerStateTypes.Connected)
                            {
                                // Here >> Disconnect
                                NumberofDeadConnections.Increment();
                                connection.IServer.Close();
                                // ReleaseComObject returns the remaining reference count of the
                                // runtime callable wrapper, so looping until it reaches 0 drops
                                // every reference this process holds on the COM object.
                                while (System.Runtime.InteropServices.Marshal.IsComObject(connection.IServer) && System.Runtime.InteropServices.Marshal.ReleaseComObject(connection.IServer) > 0) { }
                                connection.IServer = null;
                                connection._State = ServerStateTypes.Disconnected;
                                
                            }
                            else
                            {
                                // An idle connection that is not Connected is counted inactive
                                // instead of being closed; RemoveAll evicts it only if it is
                                // Disconnected or has no COM object.
                                NumberofInactiveConnections.Increment();
                            }
                        }
                        else
                        {
                            NumberofInactiveConnections.Increment();
                        }
                    }
                    else
                    {
                        NumberofActiveConnections.Increment();
                    }
                
                
                });

                // Evicts the connections closed above and any others that are Disconnected or lack
                // a COM object, including ones still marked in use.
                int removedCount = ConnectionPool.RemoveAll(item => {
                    if (item.State == ServerStateTypes.Disconnected || item.IServer == null)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                );

                // The pooled count was written before removals, so subtracting gives the size
                // after them; for example, 3 pooled with one idle connection closed becomes 3 - 1
                // = 2.
                NumberofPooledConnections.RawValue= (NumberofPooledConnections.RawValue - removedCount);


                #region dispose
                NumberofPooledConnections.Close();
                NumberofActiveConnections.Close();
                NumberofInactiveConnections.Close();
                NumberofDeadConnections.Close();
                #endregion
            }
        }

        static void StopHealthProcess()
        {
            // After Abort the thread is no longer Unstarted, so a later getConnection neither
            // resets the counters nor restarts health checks.
            HealthThread.Abort();

            PerformanceCounter NumberofPooledConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofPooledConnections", CurrentProcess.ProcessName, false);
            PerformanceCounter NumberofActiveConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofActiveConnections", CurrentProcess.ProcessName, false);
            PerformanceCounter NumberofInactiveConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofInactiveConnections", CurrentProcess.ProcessName, false);
            PerformanceCounter NumberofDeadConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofDeadConnections", CurrentProcess.ProcessName, false);
            NumberofPooledConnections.RawValue = 0;
            NumberofActiveConnections.RawValue = 0;
            NumberofInactiveConnections.RawValue= 0;
            NumberofDeadConnections.RawValue= 0;

            #region dispose
            NumberofPooledConnections.Close();
            NumberofActiveConnections.Close();
            NumberofInactiveConnections.Close();
            NumberofDeadConnections.Close();
            #endregion
        }
        #endregion

        /// <summary>
        /// Returns a connection marked in use, reusing an idle pooled one with the same host, port,
        /// user name and password, or else opening a new one.
        /// </summary>
        public static Connection getConnection(string Host, int Port, string AdminUsername, string AdminPassword)
        {
            // Holding the lock for the whole call keeps pool use in step with the health thread;
            // the checkHealth call at the end re-enters the same lock on this thread, which
            // Monitor allows.
            lock (typeof(ConnectionManager))
            {
                // Category creation is tried only while HealthThread is Unstarted, which is the
                // first call in the process.
                if (HealthThread.ThreadState == System.Threading.ThreadState.Unstarted && !PerformanceCounterCategory.Exists("EFT$SFTPCOMINTERFACE:Connections"))
                {
                    CreateCounterCategory();
                }
                PerformanceCounter NumberofPooledConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofPooledConnections", CurrentProcess.ProcessName, false);
                Connection retVal;
                if (HealthThread.ThreadState == System.Threading.ThreadState.Unstarted)
                {
                    PerformanceCounter NumberofActiveConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofActiveConnections", CurrentProcess.ProcessName, false);
                    PerformanceCounter NumberofInactiveConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofInactiveConnections", CurrentProcess.ProcessName, false);
                    PerformanceCounter NumberofDeadConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofDeadConnections", CurrentProcess.ProcessName, false);
                    NumberofPooledConnections.RawValue = 0;
                    NumberofActiveConnections.RawValue = 0;
                    NumberofInactiveConnections.RawValue = 0;
                    NumberofDeadConnections.RawValue = 0;
                    NumberofPooledConnections.Close();
                    NumberofActiveConnections.Close();
                    NumberofInactiveConnections.Close();
                    NumberofDeadConnections.Close();

                    HealthThread.Priority = ThreadPriority.AboveNormal;
                    HealthThread.Name = "ConnectionManagerHealth";
                    // A background thread, so that its endless loop does not keep the process alive.
                    HealthThread.IsBackground = true;
                    HealthThread.Start();
                }

                // First Connection?
                if (ConnectionPool.Count < 1)
                {
                    retVal = new Connection();
                    retVal.connectioninfo.Host = Host;
                    retVal.connectioninfo.Port = Port;
                    retVal.connectioninfo.AdminUsername = AdminUsername;
                    retVal.connectioninfo.AdminPassword = AdminPassword;
                    // Connect runs before the connection is marked Connected or added, so if it
                    // throws, the exception leaves the method, the lock is released and nothing is
                    // pooled.
                    retVal.IServer.Connect(Host, Port, AdminUsername, AdminPassword);
                    retVal.IsConnectionUsed = true;
                    retVal._State = ServerStateTypes.Connected;
                    ConnectionPool.Add(retVal);
                    PerformanceCounter NumberofActiveConnections = new PerformanceCounter("EFT$SFTPCOMINTERFACE:Connections", "NumberofActiveConnections", CurrentProcess.ProcessName, false);
                    // With the pool empty before this add, active and pooled are written directly
                    // as 1 instead of being recounted, and this branch skips checkHealth.
                    NumberofActiveConnections.RawValue = 1;
                    NumberofPooledConnections.RawValue = 1;
        
                    NumberofActiveConnections.Close();
                    NumberofPooledConnections.Close();
                }
                else
                {
                    // Reuse needs an unused connection whose host, port, user name and password
                    // all match with case-sensitive equality, and the first match in pool order
                    // wins. For example, "Admin" against "admin" finds nothing, so a new
                    // connection is opened.
                    int idleIndex = ConnectionPool.FindIndex(connection => (!connection.IsConnectionUsed) && (connection.connectioninfo.Host == Host && connection.connectioninfo.Port == Port && connection.connectioninfo.AdminUsername == AdminUsername && connection.connectioninfo.AdminPassword == AdminPassword));
                    if (idleIndex >= 0)
                    {
                        // Marking it used while still inside the lock stops another caller from
                        // getting the same connection and stops the health pass from closing it.
                        ConnectionPool[idleIndex].IsConnectionUsed = true;
                        retVal = ConnectionPool[idleIndex];
                    }
                    else
                    {
                        // A new connection is added whatever the pool size; idle ones with other
                        // parameters stay until the health pass closes them.
                        retVal = new Connection();
                        retVal.connectioninfo.Host = Host;
                        retVal.connectioninfo.Port = Port;
                        retVal.connectioninfo.AdminUsername = AdminUsername;
                        retVal.connectioninfo.AdminPassword = AdminPassword;
                        retVal.IServer.Connect(Host, Port, AdminUsername, AdminPassword);
                        retVal.IsConnectionUsed = true;
                        retVal._State = ServerStateTypes.Connected;
                        ConnectionPool.Add(retVal);
                    }

                    // The connection about to be returned is already marked used, so this pass
                    // counts it active and cannot close it.
                    checkHealth();
                }
                
                return retVal;
            }
        }
    }

    /// <summary>
    /// Holds one pooled COM server session plus cached handles for its sites, current site,
    /// settings, permission and auditor; callers assign ISite before the user settings and template
    /// lookups.
    /// </summary>
    public class Connection : IDisposable
    {
        #region variables

        /// <summary>
        /// Filled on the first read of ISites and kept for the connection's lifetime, including
        /// after it is reused from the pool.
        /// </summary>
        private CISites _Sites;

        /// <summary>
        /// Connected by getConnection and set to null by the health pass once it is closed.
        /// </summary>
        internal ICIServer IServer;
        public ICISite ISite;
        public ICIClientSettings IUserSetting, IUserSettingTemplate;
        public Permission IPermission;
        public ICIAudit IAuditor;
        
        internal ServerStateTypes _State;
        /// <summary>
        /// Internal use only.
        /// </summary>
        internal bool IsConnectionUsed;
        /// <summary>
        /// Set only by Close; a connection never closed keeps DateTime.MinValue but stays marked
        /// used, so the health pass does not judge it idle.
        /// </summary>
        internal DateTime LastUsedTime;

        /// <summary>
        /// This is a struct-typed field, so assignments such as connectioninfo.Host = Host change
        /// the stored value in place; through a property they would not compile.
        /// </summary>
        internal ConnectionInfo connectioninfo;

        public ICISites ISites
        {
            get
            {
                if (_Sites == null)
                {
                    _Sites = IServer.Sites();
                }
                return _Sites;
            }
        }

        public Connection()
        {
            IServer = new CIServerClass();
        }

        #endregion

        #region Functions

        public void Close()
        {
            // Does not touch the COM session: the connection stays open in the pool for reuse
            // until it has been idle longer than IDLE_TIMEOUT.
            IsConnectionUsed = false;
            LastUsedTime = DateTime.Now;
        }

        public ServerStateTypes State
        {
            get { return _State; }
        }

        public CISite GetISite(int index)
        {

            CISite oSite;
            // Checked against the cached site count; for example, with 3 sites index 2 is read and
            // index 3 throws "Index out of Range".
            if (index <= this.ISites.Count() - 1)
            {
                IServer.RefreshSettings();
                oSite = (CISite)ISites.Item(index);
                Trace.TraceWarning("Site found with index {0} on EFT Server", index);
            }
            else
            {
                throw new ApplicationException("Index out of Range");
            }
            return oSite;
        }

        public CISite GetISiteByID(int ID)
        {

            IServer.RefreshSettings();
            CISite oSite = ISites.SiteByID(ID);
            // A missing ID is only traced, so null is returned and callers must check it.
            if (oSite == null)
            {
                Trace.TraceWarning("   site not found with ID {0} on EFT Server", ID);
            }
            return oSite;
        }

        public bool SiteExist(string sitename)
        {
            return (GetSiteIndex(sitename) == -1 ? false : true);
        }

        public ICISite GetISite(string sitename)
        {
            // Returns the already assigned ISite, with no lookup or settings refresh, when the
            // names match ignoring case; sitename must be non-null whenever ISite is set.
            if (this.ISite != null && this.ISite.Name.ToLower() == sitename.ToLower())
                return this.ISite;

            int siteindex = GetSiteIndex(sitename);

            // The site found is returned but not stored in ISite, so callers assign it themselves.
            if (siteindex > -1)
                return GetISite(siteindex);

            Trace.TraceError("The site name {0} defined on the configuration file (web.config) can not be found on the EFT Server", sitename);
            throw new ApplicationException("An Internal error has occurred. Error Code 10013");
        }

        public ICIClientSettings GetIUserSettings(string UserName)
        {
            if (!String.IsNullOrEmpty(UserName))
            {
                // ISite must be assigned before this call, and an empty user name throws before
                // the server is contacted.
                if (this.ISite == null)
                {
                    throw new ApplicationException("ISite has not been initialized.");
                }
                else
                {
                    IServer.RefreshSettings();
                    return this.ISite.GetUserSettings(UserName);
                }
            }
            else
            {
                throw new ApplicationException("UserName cannot be Empty of null");
            }
        }

        public ICIClientSettings GetIUserSettings(string SiteName, string UserName)
        {
            // SiteName is only checked for emptiness; the settings come from whatever site ISite
            // holds.
            if (!String.IsNullOrEmpty(SiteName))
            {
                return this.GetIUserSettings(UserName);
            }
            else
            {
                throw new ApplicationException("SiteName cannot be Empty");
            }
        }

        public ICIClientSettings GetISettingsTemplate(string UserSettingsTemplate)
        {
            if (!String.IsNullOrEmpty(UserSettingsTemplate))
            {
                if (this.ISite == null)
                {
                    throw new ApplicationException("ISite has not been initialized.");
                }
                else
                {
                    IServer.RefreshSettings();
                    // Templates are read as settings-level settings of the current ISite after a
                    // settings refresh.
                    return ISite.GetSettingsLevelSettings(UserSettingsTemplate);
                }
            }
            else
            {
                throw new ApplicationException("UserName cannot be Empty of null");
            }
        }

        public ICIClientSettings GetISettingsTemplate(string SiteName, string UserSettingsTemplate)
        {
            if (!String.IsNullOrEmpty(SiteName))
            {
                return this.GetISettingsTemplate(UserSettingsTemplate);
            }
            else
            {
                throw new ApplicationException("SiteName cannot be Empty");
            }
        }

        /// <summary>
        /// Scans the sites in order, compares lower-cased names and returns the first match. For
        /// example, sites "Main" and "Partner" with the name "partner" give 1; a null or empty
        /// name, or no match, gives -1.
        /// </summary>
        private int GetSiteIndex(string sitename)
        {
            int siteIndex = -1;
            if (!String.IsNullOrEmpty(sitename))
            {
                for (int i = 0; i <= this.ISites.Count() - 1; i++)
                {
                    if (((ICISite)this.ISites.Item(i)).Name.ToLower() == sitename.ToLower())
                    {
                        siteIndex = i;
                        break;
                    }
                }
            }
            return siteIndex;
        }

        /// <summary>
        /// Each call fetches a fresh auditor and does not store it in IAuditor.
        /// </summary>
        public CIAudit GetAuditor()
        {
            IServer.RefreshSettings();
            return IServer.Auditor();
        }

        #endregion

        /// <summary>
        /// Disposing returns the connection to the pool through Close, so a using block releases it
        /// without ending the server session.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
    }

    public struct ConnectionInfo
    {
        #region Variables
        private string _Host;
        public string Host
        {
            get
            {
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
                return _Port;
            }
            set
            {
                _Port = value;
            }
        }
        private string _AdminUsername;
        public string AdminUsername
        {
            get
            {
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
                return _AdminPassword;
            }
            set
            {
                _AdminPassword = value;
            }
        }
        #endregion
    }
}
