/*
 * Its method has the RemoteCertificateValidationCallback signature. It returns whether to accept
 * the server's certificate, given the certificate chain and the SSL policy errors.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace OutlookAddIn.Service
{
    public interface IServicePointConfig
    {
        bool ValidateServerCertificate(object pSender, X509Certificate pCert, X509Chain pChain, SslPolicyErrors pSslPolicyErrors);
    }
}
