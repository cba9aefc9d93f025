using System;
using SFTPCOMINTERFACELib;//.NET,Interop.SFTPCOMINTERFACELib
using sys = System;
using gs = CaldaVel;
using gf = CaldaVel.EFTAdhoc.Common;
using gfs = CaldaVel.EFTServices;

namespace CaldaVel.EFTServices
{
    /// <summary>
    /// Each operation takes a pooled connection and returns it in a finally block, so the
    /// connection goes back to the pool even when the server call throws.
    /// </summary>
    class Server : gfs.Base
    {
        public Server()
        {
            useConfigurationFile = true;
        }
        public Server(Boolean useConfigurationFile)
        {
            this.useConfigurationFile = useConfigurationFile;
        }

        public Boolean SiteExist(string SiteName)
        {
            Boolean retVal = false;
            Connect();
            try
            {
                retVal = Connection.SiteExist(SiteName);
            }
            finally
            {
                Close();
            }
            return retVal;
        }

        /// <summary>
        /// Every read or write takes its own pooled connection.
        /// </summary>
        public Boolean IsARMEnabled
        {
            get
            {
                Boolean retVal = false;
                Connect();
                try
                {
                    retVal = Connection.IServer.EnableARM;
                }
                finally
                {
                    Close();
                }
                return retVal;
            }
            set
            {
                Connect();
                try
                {
                    Connection.IServer.EnableARM = value;
                }
                finally
                {
                    Close();
                }
            }
        }
        #region Auditing
        /// <summary>
        /// This method is used to define the values needed to audit an SAT file transfer transaction occurred via web application.
        ///When a transfer is performed, you can save a record of it in the auditing database. The adauditsattransaction  method can
        ///gather the information in real time. In addition, you can keep track of whether the transaction is a normal EFT transaction
        ///or is a SAT transaction. You can track whether the transaction is using HTTP or HTTPS by using the Reserved1 field. 
        ///Optionally you can track the user's browser by using the Reserved2 field.
        /// </summary>
        public void AuditSATTransaction(String TransactionID, String From, String Subject, String Body, String TempUserName, String TempPassword, String SiteName, int ExpireDays, String Reserved1, String Reserved2)
        {
            Connect();
            try
            {
                // The auditor is cached on the pooled connection, so later calls that reuse that
                // connection skip this fetch.
                if (Connection.IAuditor == null)
                {
                    Connection.IAuditor = Connection.IServer.Auditor();
                }
                // The interface takes the transaction ID after the expiry days, not first as in
                // this method's signature.
                Connection.IAuditor.AuditSATTransaction(From, Subject, Body, TempUserName, TempPassword, SiteName, ExpireDays, TransactionID, Reserved1, Reserved2);
            }
            finally
            {
                Close();
            }
        }
        /// <summary>
        /// This method adds the fields necessary to audit a web transaction.
        /// This method is intended to record occurrences pertaining to SAT (secure active transfer) transactions in the auditing database. A transaction can start with a login and include many events and files. 
        /// </summary>
        public void AuditSATFile(String TransactionID, String FileName, Int64 FileSize)
        {
            Connect();
            try
            {
                if (Connection.IAuditor == null)
                {
                    Connection.IAuditor = Connection.IServer.Auditor();
                }
                // The interface takes the transaction ID last.
                Connection.IAuditor.AuditSATFile(FileName, FileSize, TransactionID);
            }
            finally
            {
                Close();
            }
        }
        /// <summary>
        /// Specifies the fields to record in the auditing database of email specifics that occurred before, after, or both before and after uploads and downloads.
        /// As transfers occur, you can save a record of the transfer, the emails sent before and after the transfer, and whether they pass the criteria. 
        /// </summary>
        public void AuditSATEmail(String TransactionID, String Email, int EmailType)
        {
            Connect();
            try
            {
                if (Connection.IAuditor == null)
                {
                    Connection.IAuditor = Connection.IServer.Auditor();
                }
                Connection.IAuditor.AuditSATEmail(Email, EmailType, TransactionID);
            }
            finally
            {
                Close();
            }
        }
        #endregion
    }
}
