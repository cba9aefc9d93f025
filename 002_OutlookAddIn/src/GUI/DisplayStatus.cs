/*
 * Turns the add-in's flag state into one status line for the user, and maps package states to
 * progress captions. GetDisplayStatus tests the flags in a fixed priority order, so the first
 * matching error wins even when several bits are set. Only the disconnected case adds detail, and
 * that detail comes from the unauthorized state. The class reads the IAddinState passed to it and
 * never changes it.
 */
using System;
using System.Collections.Generic;
using OutlookAddIn.Entity;
using DisplayStatusStrings = OutlookAddIn.Resources.GUI.DisplayStatus;

namespace OutlookAddIn.GUI
{
    internal sealed class DisplayStatus : IDisplayStatus
    {
        /// <summary>
        /// Keys are the enum member names as strings, so a lookup needs a state's ToString() form,
        /// e.g. "PENDING_PACKAGE_UPLOAD", rather than the enum value itself.
        /// </summary>
        public static readonly Dictionary<String, String> Map = new Dictionary<String, String>
                              {{PACKAGE_STATE.PENDING_FILE_PERSISTENCE.ToString(), DisplayStatusStrings.DisplayStatusFilePersistence}, 
                               {PACKAGE_STATE.PENDING_WORKSPACE_INITIATE.ToString(), DisplayStatusStrings.DisplayStatusWorkspaceInitiate},
                               {PACKAGE_STATE.PENDING_PACKAGE_UPLOAD.ToString(), DisplayStatusStrings.DisplayStatusUploadingFiles },
                               {PACKAGE_STATE.PENDING_WORKSPACE_COMMIT.ToString(), DisplayStatusStrings.DisplayStatusWorkspaceCommit },
                               {PACKAGE_STATE.PENDING_EMAIL_DELIVERY.ToString(), DisplayStatusStrings.DisplayStatusUpdatingEmail },
                               {PACKAGE_STATE.PENDING_SENT_ITEM_MODIFICATION.ToString(), DisplayStatusStrings.DisplayStatusSendItemModification },
                               {PACKAGE_STATE.PACKAGE_UNRECOVERABLE.ToString(), DisplayStatusStrings.DisplayStatusUnrecoverableError }};

        private readonly IAddinState _addinState;

        public DisplayStatus(IAddinState pAddinState)
        {
            _addinState = pAddinState;
        }

        public string GetDisplayStatus()
        {
            String displayStatus = DisplayStatusStrings.DisconnectedFromServer;

            // Each test masks a single bit, so State may combine flags, and the order of the
            // branches sets priority. Example: IMPROPER_INITIALIZATION together with DISCONNECTED
            // shows ImproperInitialization, not a disconnect message; VERSION_MISMATCH plus
            // NO_POLICY shows VersionMismatch.
            if ((_addinState.State & ADDIN_STATE.IMPROPER_INITIALIZATION) == ADDIN_STATE.IMPROPER_INITIALIZATION)
            {
                displayStatus = DisplayStatusStrings.ImproperInitialization;
            }
            else if ((_addinState.State & ADDIN_STATE.VERSION_MISMATCH) == ADDIN_STATE.VERSION_MISMATCH)
            {
                displayStatus = DisplayStatusStrings.VersionMismatch;
            }
            else if ((_addinState.State & ADDIN_STATE.SERVICES_UNAVAILABLE) == ADDIN_STATE.SERVICES_UNAVAILABLE)
            {
                displayStatus = DisplayStatusStrings.AddinDisabledServicesUnavailable;
            }
            else if ((_addinState.State & ADDIN_STATE.NO_POLICY) == ADDIN_STATE.NO_POLICY)
            {
                displayStatus = DisplayStatusStrings.AddinDisabledNoPolicy;
            }
            else if ((_addinState.State & ADDIN_STATE.CERTIFICATE_UNTRUSTED) == ADDIN_STATE.CERTIFICATE_UNTRUSTED)
            {
                displayStatus = DisplayStatusStrings.AddinDisabledCertificateUntrusted;
            }
            else if ((_addinState.State & ADDIN_STATE.LICENSE_UNAVAILABLE) == ADDIN_STATE.LICENSE_UNAVAILABLE)
            {
                displayStatus = DisplayStatusStrings.LicenseUnavailable;
            }
            else if ((_addinState.State & ADDIN_STATE.DISCONNECTED) != ADDIN_STATE.DISCONNECTED)
            {
                displayStatus = DisplayStatusStrings.ConnectedToServer;
            }
            else if ((_addinState.State & ADDIN_STATE.DISCONNECTED) == ADDIN_STATE.DISCONNECTED)
            {
                string disconnectReason = GetDisconnectReason();
                // The disconnected text and the reason are joined by one space; when no reason
                // applies, the result is the disconnected text followed by a trailing space.
                displayStatus = String.Format("{0} {1}", DisplayStatusStrings.DisconnectedFromServer, disconnectReason); 
            }

            return displayStatus;
        }

        /// <summary>
        /// Gives one localized reason for each listed credential problem; a null UnauthorizedState,
        /// or a value not listed below, leaves the reason as an empty string.
        /// </summary>
        private string GetDisconnectReason()
        {
            string disconnectReason = string.Empty;

            if (_addinState.UnauthorizedState != null)
            {
                if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.CREDENTIALS_EXPIRED)
                {
                    disconnectReason = DisplayStatusStrings.CredentialsExpired;
                }
                else if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.BAD_CREDENTIALS)
                {
                    disconnectReason = DisplayStatusStrings.BadCredentials;
                }
                else if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.ACCOUNT_DISABLED)
                {
                    disconnectReason = DisplayStatusStrings.AccountDisabled;
                }
                else if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.ACCOUNT_LOCKED)
                {
                    disconnectReason = DisplayStatusStrings.AccountLocked;
                }
                else if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.CREDENTIALS_NOT_PROVIDED)
                {
                    disconnectReason = DisplayStatusStrings.CredentialsNotProvided;
                }
            }

            return disconnectReason;
        }
    }
}
