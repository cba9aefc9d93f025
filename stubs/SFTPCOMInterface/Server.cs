// Stand-in for the file-transfer server's COM administration API: the server object, its sites
// collection and its auditor. All state is held in ServerState, one in-memory server shared by
// every connection of the process, as the real server is shared by every admin session.
using System;
using System.Collections.Generic;

namespace SFTPCOMINTERFACELib
{
    /// <summary>
    /// The one in-memory server of this process. The host that runs the stand-in adds the sites
    /// with AddSite, as an administrator would on the real server.
    /// </summary>
    public static class ServerState
    {
        public static readonly List<CISiteClass> Sites = new List<CISiteClass>();
        public static readonly List<AuditRecord> AuditRecords = new List<AuditRecord>();
        public static bool EnableARM;
        internal static readonly object Lock = new object();

        /// <summary>
        /// Adds a site whose root folder "/" is the physical folder pRootFolder (created if absent).
        /// </summary>
        public static CISiteClass AddSite(string pName, string pRootFolder)
        {
            lock (Lock)
            {
                if (Sites.Exists(s => string.Equals(s.Name, pName, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ArgumentException("Site " + pName + " already exists");
                }
                CISiteClass site = new CISiteClass(Sites.Count + 1, pName, pRootFolder);
                Sites.Add(site);
                return site;
            }
        }
    }

    /// <summary>
    /// One audit record: its kind (Transaction, File, Email), its transaction and its values in
    /// the order of the call.
    /// </summary>
    public class AuditRecord
    {
        public string Kind;
        public string TransactionID;
        public object[] Values;
    }

    public class CIServerClass : ICIServer
    {
        private bool _connected;

        private void CheckConnected()
        {
            if (!_connected)
            {
                throw new InvalidOperationException("Not connected to the server");
            }
        }

        /// <summary>
        /// Opens the admin session. Null credentials stand for the caller's own login.
        /// </summary>
        public void Connect(string pHost, int pPort, string pUsername, string pPassword)
        {
            if (string.IsNullOrEmpty(pHost) || pPort <= 0)
            {
                throw new ArgumentException("Failed to connect to server " + pHost + ":" + pPort);
            }
            _connected = true;
        }

        public void Close()
        {
            _connected = false;
        }

        public void RefreshSettings()
        {
            CheckConnected();
        }

        public bool EnableARM
        {
            get { CheckConnected(); return ServerState.EnableARM; }
            set { CheckConnected(); ServerState.EnableARM = value; }
        }

        public CISites Sites()
        {
            CheckConnected();
            return new CISitesClass();
        }

        public CIAudit Auditor()
        {
            CheckConnected();
            return new CIAuditClass();
        }
    }

    internal class CISitesClass : CISites
    {
        public int Count()
        {
            return ServerState.Sites.Count;
        }

        public object Item(int pIndex)
        {
            return ServerState.Sites[pIndex];
        }

        public CISite SiteByID(int pID)
        {
            return ServerState.Sites.Find(s => s.ID == pID);
        }
    }

    /// <summary>
    /// Records go to ServerState.AuditRecords; with ARM off there is no audit database to write to.
    /// </summary>
    internal class CIAuditClass : CIAudit
    {
        private static void Add(string pKind, string pTransactionID, params object[] pValues)
        {
            lock (ServerState.Lock)
            {
                if (!ServerState.EnableARM)
                {
                    throw new InvalidOperationException("Auditing (ARM) is not enabled on the server");
                }
                ServerState.AuditRecords.Add(new AuditRecord { Kind = pKind, TransactionID = pTransactionID, Values = pValues });
            }
        }

        public void AuditSATTransaction(string pFrom, string pSubject, string pBody, string pUser, string pPassword, string pSite, int pExpireDays, string pTransactionID, string pReserved1, string pReserved2)
        {
            Add("Transaction", pTransactionID, pFrom, pSubject, pBody, pUser, pPassword, pSite, pExpireDays, pReserved1, pReserved2);
        }

        public void AuditSATFile(string pFileName, long pFileSize, string pTransactionID)
        {
            Add("File", pTransactionID, pFileName, pFileSize);
        }

        public void AuditSATEmail(string pEmail, int pEmailType, string pTransactionID)
        {
            Add("Email", pTransactionID, pEmail, pEmailType);
        }
    }
}
