using System;
using System.Windows.Forms;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI;
using SettingsResources = OutlookAddIn.Resources.Settings;
using OutlookAddIn.Util;

namespace OutlookAddIn.Settings
{
    /// <summary>
    /// Class that knows how to combine the policy provided by the administrator (server)
    /// and the settings established for the current client user.  Based on the result of
    /// the combination, properly configures the settings objects for each of the objects that need
    /// them.
    /// </summary>
    public class ClientPolicy : IClientPolicy
    {
        /// <summary>
        /// The live Settings and the saved copy both read this one file. PolicySettings resolves
        /// the name under the add-in's configuration directory.
        /// </summary>
        private const string POLICY_FILE_NAME = "UserPolicy.xml";

        /// <summary>
        /// This lock is static, so every instance shares it. Settings, PolicyApplied, PolicyForm
        /// and SavedSettings all take it. Monitor locks are reentrant, so the nested locks taken
        /// through the Settings setter cannot deadlock the thread that already holds it. The
        /// policy-changed notice is shown after the lock is released, so the UI thread can still
        /// read Settings while the notice waits for it.
        /// </summary>
        private static readonly object _padlock = new object();

        private delegate void ClosePolicyFormDelegate(Form pPolicyForm);

        private readonly ClosePolicyFormDelegate _closePolicyDelegate;
        private readonly IOutlookMessageBox      _outlookMessageBox;
        private readonly IServerPolicy           _serverPolicy;
        private readonly IAddinState             _addinState;
        private          IPolicySettings         _savedSettings;
        private          IPolicySettings         _policySettings;
        private          bool                    _policyApplied;
        private          Form                    _policyForm;

        /// <summary>
        /// Policy settings
        /// </summary>
        public IPolicySettings Settings
        {
            get
            { 
                lock( _padlock )
                    return _policySettings;
            }

            private set 
            { 
                lock( _padlock ) 
                    _policySettings = value; 
            }
        }

        /// <summary>
        /// Returns an indication whether the client policy has been elaborated based on 
        /// the server policy
        /// </summary>
        public bool PolicyApplied
        {
            get
            {
                lock( _padlock )
                    return _policyApplied;

            }
        }

        /// <summary>
        /// Sets the reference to the policy form being displayed.
        /// </summary>
        public Form PolicyForm
        {
            set
            {
                lock( _padlock )
                    _policyForm = value;
            }
        }

        /// <summary>
        /// Policy saved in file
        /// </summary>
        public IPolicySettings SavedSettings
        {
            get
            {
                lock( _padlock )
                    return _savedSettings;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pAddinState">Object that manages addin state</param>
        /// <param name="pServerPolicy">Server policy</param>
        /// <param name="pOutlookMessageBox">Outlook message box object</param>
        public ClientPolicy( IAddinState pAddinState, IServerPolicy pServerPolicy, 
            IOutlookMessageBox pOutlookMessageBox )
        {
            _addinState = pAddinState;
            _serverPolicy = pServerPolicy;
            _outlookMessageBox = pOutlookMessageBox;

            _policySettings = new PolicySettings( POLICY_FILE_NAME );
            // If the file is missing or unreadable, the constructor defaults stay in place.
            _policySettings.Deserialize();

            // The saved copy takes its file path from the loaded settings, so later Deserialize
            // calls on it re-read the same file.
            _savedSettings = new PolicySettings( _policySettings );

            // The handlers are subscribed before GetCachedPolicy, so a PolicyLoaded raised during
            // that call is still handled.
            _serverPolicy.PolicyLoaded  += _serverPolicy_PolicyLoaded;
            _serverPolicy.PolicyChanged += _serverPolicy_PolicyChanged;

            _serverPolicy.GetCachedPolicy();

            // This delegate is assigned last. The handlers only reach it through a non-null
            // PolicyForm, and PolicyForm cannot be set until the constructor has returned.
            _closePolicyDelegate = ClosePolicyForm;
        }

        /// <summary>
        /// Policy loaded in server policy object
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void _serverPolicy_PolicyLoaded(object sender, EventArgs e)
        {
            // Only the POLICY_LOADING bit is cleared; every other state flag is kept.
            _addinState.State &= ~ADDIN_STATE.POLICY_LOADING; 
            
            lock( _padlock )
            {
                SuperimposePolicies();
            }
            NotifyPolicyChanged();
        }

        /// <summary>
        /// Policy changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void _serverPolicy_PolicyChanged(object sender, EventArgs e)
        {
            _addinState.State &= ~ADDIN_STATE.POLICY_LOADING;
            
            lock( _padlock )
            {
                SuperimposePolicies();
            }
            NotifyPolicyChanged();
        }

        /// <summary>
        /// Notifies whoever might be interested that the policy changed
        /// </summary>
        private void NotifyPolicyChanged()
        {
            Form policyDialog = null;
            bool policyDialogVisible = false;

            lock( _padlock )
            {
                // The form reference and its visibility are read together under the lock, so the
                // null check and the Visible read see the same form.
                policyDialog = _policyForm;

                if( _policyForm != null )
                    policyDialogVisible = _policyForm.Visible;
            }

            if (policyDialog != null && policyDialogVisible)
            {
                // The notice is shown modally over the dialog, so the user sees it before the
                // dialog is closed.
                _outlookMessageBox.ShowModal(policyDialog,
                    SettingsResources.ClientPolicy.AdministratorChangedPolicyNotice,
                    SettingsResources.ClientPolicy.AdministratorChangedPolicyCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Information );

                ClosePolicyForm( policyDialog );
            }
        }

        /// <summary>
        /// Closes policy form
        /// </summary>
        /// <param name="pPolicyForm"></param>
        private void ClosePolicyForm( Form pPolicyForm )
        {
            if( pPolicyForm.InvokeRequired )
            {
                // When called off the form's UI thread, this re-enters the method on that thread
                // through BeginInvoke. It only queues the close and returns without waiting.
                pPolicyForm.BeginInvoke( _closePolicyDelegate, new object[] { pPolicyForm } );
            }
            else
            {
                // Visible is checked again because the form may have closed before the queued call
                // runs.
                if (pPolicyForm.Visible)
                    pPolicyForm.Close();
            }
        }

        /// <summary>
        /// Superimposes server policy on top of client policy
        /// </summary>
        private void SuperimposePolicies()
        {
            lock( _padlock )
            {
                // The order matters: reload the saved copy, rebuild Settings from the file, then
                // lay the server rules over it. Every pass starts from the user's file, so server
                // overrides never build up across passes.
                _savedSettings.Deserialize();

                // The reference is replaced with a new object, so callers that already hold the
                // old Settings are not mutated in the middle of a merge.
                Settings = new PolicySettings(POLICY_FILE_NAME);
                Settings.Deserialize();

                SuperimposeAuthenticationSettings(_serverPolicy.Settings);
                SuperimposeExpirationSettings(_serverPolicy.Settings);
                SuperimposeSecureMessageBodySettings(_serverPolicy.Settings);

                // This is set only after all three server rules have been applied.
                _policyApplied = true;
            }
        }

        /// <summary>
        /// Superimpose authentication-required setting
        /// </summary>
        /// <param name="pServerSettings">Server policy settings (from poar)</param>
        private void SuperimposeAuthenticationSettings( IPolicySettings pServerSettings )
        {
            // check authentication required
            if (pServerSettings.AuthenticationRequired)
            {
                // The server can only turn authentication on. A server value of false leaves the
                // user's choice as it is.
                Settings.AuthenticationRequired = true;
            }
        }

        /// <summary>
        /// Superimpose expiration time setting, forcing the same setting to use the 'Max Allowed time'.
        /// If the client expiration time exceeds the expiration time from the server, then server's expiration time is used.
        /// </summary>
        /// <param name="pServerSettings">Server policy settings (from poar)</param>
        private void SuperimposeExpirationSettings( IPolicySettings pServerSettings )
        {
            // The server limit is converted from its own unit and count.
            long serverSettingInSeconds = DateUtils.ConvertExpirationToSeconds(pServerSettings.ExpirationUnit, pServerSettings.Expiration);

            // Compare if the use has chosen a longer expiration time than the server has enforced
            // If so then override with servers settings.
            int clientExpirationCount = 0;
            // Count passed to the conversion: 0 for IMMEDIATELY, the server's count for MAX_ALLOWED, and
            // the user's own count for any other unit.
            if (Settings.ExpirationUnit == EXPIRATION_UNIT.IMMEDIATELY)
            {
                clientExpirationCount = 0;
            }
            else if (Settings.ExpirationUnit == EXPIRATION_UNIT.MAX_ALLOWED)
            {
                clientExpirationCount = pServerSettings.Expiration;
            }
            else
            {
                clientExpirationCount = Settings.Expiration;
            }

            if( DateUtils.ConvertExpirationToSeconds( Settings.ExpirationUnit, clientExpirationCount ) > serverSettingInSeconds )
            {
                // A longer choice is replaced by MAX_ALLOWED together with the server's count.
                Settings.ExpirationUnit = EXPIRATION_UNIT.MAX_ALLOWED;
                Settings.Expiration = pServerSettings.Expiration;
            }

            // Enforce user to select max allowed as expiration. 
            if (Settings.ExpirationUnit == pServerSettings.ExpirationUnit &&
                Settings.Expiration == pServerSettings.Expiration )
            {
                // A user choice equal to the server's unit and count is stored as MAX_ALLOWED, the
                // same way as the maximum.
                Settings.ExpirationUnit = EXPIRATION_UNIT.MAX_ALLOWED;
                Settings.Expiration = pServerSettings.Expiration;
            }
        }

        /// <summary>
        /// Superimpose secure-message body
        /// </summary>
        /// <param name="pServerSettings">Server policy settings (from poar)</param>
        private void SuperimposeSecureMessageBodySettings( IPolicySettings pServerSettings )
        {
            // The server value always replaces the user's, so the value in the user file has no
            // effect after a merge.
            Settings.SecureMessageBody = pServerSettings.SecureMessageBody;
        }

        /// <summary>
        /// Verifies if a string is present in a certain string array
        /// </summary>
        /// <param name="pString">String</param>
        /// <param name="pArray">Array</param>
        /// <returns>'true' if the string is in the array</returns>
        private bool StringInArray( string pString, string[] pArray )
        {
            // A null array returns false. The comparison ignores case.
            if( pArray != null )
            {
                foreach( string strInArray in pArray )
                {
                    if( string.Compare( strInArray, pString, true ) == 0 )
                        return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Serializes settings to file
        /// </summary>
        public void Serialize()
        {
            // This writes the merged Settings, server overrides included. The SuperimposePolicies
            // call that follows re-reads that file and reapplies the rules, which refreshes both
            // SavedSettings and Settings.
            PolicySettings settings = new PolicySettings( Settings );
            settings.Serialize();

            // superimpose security policy on back of the user configuration
            SuperimposePolicies();
        }
    }
}
