/*
 * Shows an X.509 certificate in the Windows certificate dialog by calling CryptUI through
 * P/Invoke. DisplayCertificate fills the interop struct with the certificate handle, a localized
 * title and a flag, sets the struct size, and opens the dialog. A false return counts as failure,
 * and the last Win32 error is logged unless it means the user cancelled.
 */
using OutlookAddIn.Log;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using CertificateViewerResources = OutlookAddIn.Resources.Service.CertificateViewer;

namespace OutlookAddIn.Service
{
    public class CertificateViewer
    {
        /// <summary>
        /// Passed in dwFlags so that the dialog does not offer to add the certificate to a store.
        /// </summary>
        const int CRYPTUI_DISABLE_ADDTOSTORE = 0x00000010;
        const int ERROR_CANCELLED = 1223;

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error read the error code that this call
        /// leaves behind.
        /// </summary>
        [DllImport("CryptUI.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool CryptUIDlgViewCertificate(ref CRYPTUI_VIEWCERTIFICATE_STRUCT pCertViewInfo, ref bool pfPropertiesChanged);

        public void DisplayCertificate(X509Certificate pCertificate)
        {
            var isPropertiesChanged = false;

            var structObj = new CRYPTUI_VIEWCERTIFICATE_STRUCT
            {
                pCertContext = pCertificate.Handle,
                szTitle = CertificateViewerResources.WindowTitle,
                dwFlags = CRYPTUI_DISABLE_ADDTOSTORE,
                nStartPage = 0
            };

            // dwSize holds the unmanaged size of the struct as Marshal.SizeOf computes it, and the
            // native API reads it to know the layout it was given.
            structObj.dwSize = Marshal.SizeOf(structObj);
            bool result;
            try
            {
                result = CryptUIDlgViewCertificate(ref structObj, ref isPropertiesChanged);
            }
            catch (DllNotFoundException)
            {
                // Without CryptUI (a system other than Windows) the dialog fails like any other.
                result = false;
            }

            if (!result)
            {
                var lastWin32Error = Marshal.GetLastWin32Error();

                // ERROR_CANCELLED means the user closed the dialog, so this case is not logged as
                // an error.
                if (lastWin32Error != ERROR_CANCELLED)
                {
                    Logger.Log.Error(string.Format("Could not display certificate, last win32 error {0}", lastWin32Error));
                }
            }
        }

        /// <summary>
        /// Fields mirror the native layout in order and type, so reordering them would break
        /// marshalling. Fields left unset stay zero or null, so hwndParent is null and the dialog
        /// has no owner window.
        /// </summary>
        struct CRYPTUI_VIEWCERTIFICATE_STRUCT
        {
            public int dwSize;
            public IntPtr hwndParent;
            public int dwFlags;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string szTitle;

            public IntPtr pCertContext;
            public IntPtr rgszPurposes;
            public int cPurposes;
            public IntPtr pCryptProviderData;
            public bool fpCryptProviderDataTrustedUsage;
            public int idxSigner;
            public int idxCert;
            public bool fCounterSigner;
            public int idxCounterSigner;
            public int cStores;
            public IntPtr rghStores;
            public int cPropSheetPages;
            public IntPtr rgPropSheetPages;
            public int nStartPage;
        }
    }
}
