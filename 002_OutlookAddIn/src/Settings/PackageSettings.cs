using System;
using OutlookAddIn.Util;

namespace OutlookAddIn.Settings
{
    /// <summary>
    /// A subset of the policy settings that affect pckage
    /// construction 
    /// </summary>
    [ Serializable ]
    public sealed class PackageSettings : IPackageSettings
    {
        /// <summary>
        /// Expiration unit
        /// </summary>
        public EXPIRATION_UNIT ExpirationUnit { get; set; }

        /// <summary>
        /// Expiration
        /// </summary>
        public int Expiration { get; set; }
        
        /// <summary>
        /// Authentication required
        /// </summary>
        public bool AuthenticationRequired { get; set; }
        
        /// <summary>
        /// Notification frequency
        /// </summary>
        public NOTIFICATION_FREQUENCY NotificationFrequency { get; set; }
        
        /// <summary>
        /// Manage embedded attachments
        /// </summary>
        public bool ManageEmbeddedAttachments { get; set; }

        /// <summary>
        /// Secure message body
        /// </summary>
        public bool SecureMessageBody { get; set; }

        /// <summary>
        /// Timestamp of the moment when the settings were last updated
        /// </summary>
        public DateTime SettingsUpdated { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PackageSettings()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pClientPolicy">Client Policy to copy setting from</param>
        public PackageSettings( IClientPolicy pClientPolicy )
        {
            // These values are a snapshot; later policy changes do not alter this object.
            ExpirationUnit            = pClientPolicy.Settings.ExpirationUnit;
            Expiration                = pClientPolicy.Settings.Expiration;
            AuthenticationRequired    = pClientPolicy.Settings.AuthenticationRequired;
            NotificationFrequency     = pClientPolicy.Settings.NotificationFrequency;
            ManageEmbeddedAttachments = pClientPolicy.Settings.ManageEmbeddedAttachments;
            
            // Under LET_USER_CHOOSE, SecureMessageBody keeps the bool default of false until a
            // caller sets it. Otherwise only FORCE_SECURE gives true.
            if (pClientPolicy.Settings.SecureMessageBody != SECURE_MESSAGE_BODY_POLICY.LET_USER_CHOOSE)
            {
                SecureMessageBody = pClientPolicy.Settings.SecureMessageBody == SECURE_MESSAGE_BODY_POLICY.FORCE_SECURE ? true : false;
            }

            // The timestamp is local time.
            SettingsUpdated = DateTime.Now;
        }
    }
}
