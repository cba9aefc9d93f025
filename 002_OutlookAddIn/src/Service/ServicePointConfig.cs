// Allow ServicePointManager to use TLS 1.2.
// Force ServicePointManager to use the ServerCertificateValidationCallback we define.

using System;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.Log;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookAddIn.Service
{
    /// <summary>
    /// Installs a process-wide server certificate check that lets the user accept or refuse a
    /// certificate failing validation. It remembers one approved hash in settings and one refused
    /// hash for the life of this instance.
    /// </summary>
    public class ServicePointConfig : IServicePointConfig
    {
        /// <summary>
        /// Static, so all instances share it and only one certificate prompt runs at a time across
        /// the process.
        /// </summary>
        private static readonly object _padlock = new object();

        private readonly Application _application;
        private readonly IAddinSettings _addinSettings;
        private readonly IAddinState _addinState;

        /// <summary>
        /// Hash of the certificate the user last refused, held only in memory, so after a restart
        /// the user is asked again.
        /// </summary>
        private string _hashOfCertToDeny;

        /// <summary>
        /// Both ServicePointManager assignments apply to the whole process: the protocol set
        /// becomes TLS 1.2 alone, and every HTTPS validation goes through
        /// ValidateServerCertificate.
        /// </summary>
        public ServicePointConfig(Application pApplication, IAddinSettings pAddinSettings, IAddinState pAddinState, IOutlookMessageBox pOutlookMessageBox)
        {
            _application = pApplication;
            _addinSettings = pAddinSettings;
            _addinState = pAddinState;
            _hashOfCertToDeny = string.Empty;

            // Accept TLS 1.2 for client-server communications
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Force the ServicePointManager to use the defined ValidateServerCertificate callback.
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
        }

        public bool ValidateServerCertificate(object pSender, System.Security.Cryptography.X509Certificates.X509Certificate pCert, System.Security.Cryptography.X509Certificates.X509Chain pChain, System.Net.Security.SslPolicyErrors pSslPolicyErrors)
        {
            // Cert is valid
            if (pSslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // TryEnter does not wait: if another validation holds the lock, for example while its
            // dialog is open, this call returns false and that connection is refused.
            if (Monitor.TryEnter(_padlock))
            {
                string certHash = pCert.GetCertHashString();

                try
                {
                    // Cert has already been denied for the current binary session.
                    if (CertExplicitlyDenied(certHash))
                    {
                        return false;
                    }

                    // Cert is already approved.
                    if (CertExplicitlyApproved(certHash))
                    {
                        return true;
                    }

                    string certErrorMessage;

                    Logger.Log.Warn($"SSL certificate error: {pSslPolicyErrors}");

                    // Unknown CA and invalid cert.
                    certErrorMessage = Resources.Service.ServicePointConfig.DialogMessageFormatString;

                    // Only the exact name-mismatch flag gets the detailed text; combined flags,
                    // such as a mismatch plus a chain error, fall to the default message.
                    if (pSslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch)
                    {
                        // The mismatch text shows the certificate's common name next to the host
                        // configured in settings.
                        string commonNameFromCert = ParseCommonNameFromCertSubject(pCert.Subject);
                        string certNameMismatchMessage = string.Format(Resources.Service.ServicePointConfig.CertificateNameMismatchMessage, commonNameFromCert, _addinSettings.Host);
                        certErrorMessage = string.Format(certErrorMessage, certNameMismatchMessage);
                    }
                    else
                    {
                        certErrorMessage = string.Format(certErrorMessage, Resources.Service.ServicePointConfig.DefaultCertificateError);
                    }

                    var messageBox = new MessageBoxYesNoLink(_application, Resources.Service.ServicePointConfig.MessageBoxCaption, certErrorMessage);
                    messageBox.DisableSubmitViaEnterKey();
                    // The dialog link opens a CertificateViewer on the same certificate, so it can
                    // be inspected before answering.
                    messageBox.SetLinkLabel(Resources.Service.ServicePointConfig.ViewCertificateLinkName, (o, e) => {
                        var certificateViewer = new CertificateViewer();
                        certificateViewer.DisplayCertificate(pCert);
                        return;
                    });

                    if (messageBox.Show() == DialogResult.Yes)
                    {
                        // Stores the hash encrypted and saves settings, replacing any earlier
                        // approval, so only the most recently approved certificate is remembered.
                        _addinSettings.CertificateHash = Encryption.Protect(certHash);
                        _addinSettings.SaveRegistryDestinedSettings();
                        return true;
                    }

                    // Any answer other than Yes records this hash as refused for later calls and
                    // sets CERTIFICATE_UNTRUSTED; the finally releases the lock before false is
                    // returned.
                    _hashOfCertToDeny = certHash;
                    _addinState.UpdateState(ADDIN_STATE.CERTIFICATE_UNTRUSTED, true);
                }
                finally
                {
                    Monitor.Exit(_padlock);
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns the first comma-separated part starting with "CN=" with that prefix removed,
        /// e.g. "CN=mail.srv, O=Org" gives "mail.srv"; with no such part the whole subject is
        /// returned.
        /// </summary>
        private string ParseCommonNameFromCertSubject(string pSubject)
        {
            string[] subjectPartitions = pSubject.Split(new[] { ',' });

            foreach (var partition in subjectPartitions)
            {
                string trimmedPartition = partition.Trim();

                if (trimmedPartition.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                {
                    return (trimmedPartition.Replace("CN=", string.Empty));
                }
            }

            return (pSubject);
        }

        /// <summary>
        /// False when no hash is saved; otherwise decrypts the stored value with
        /// Encryption.Unprotect and compares ignoring case.
        /// </summary>
        private bool CertExplicitlyApproved(string pCertHash)
        {
            if (string.IsNullOrWhiteSpace(_addinSettings.CertificateHash))
            {
                return false;
            }

            string decryptedApprovedCert = Encryption.Unprotect(_addinSettings.CertificateHash);

            return string.Compare(pCertHash, decryptedApprovedCert, true) == 0;
        }

        /// <summary>
        /// Compares only against the in-memory refused hash, ignoring case; an empty value means
        /// nothing has been refused yet.
        /// </summary>
        private bool CertExplicitlyDenied(string pCertHash)
        {
            if (string.IsNullOrWhiteSpace(_hashOfCertToDeny))
            {
                return false;
            }

            return string.Compare(pCertHash, _hashOfCertToDeny, true) == 0;
        }
    }
}
