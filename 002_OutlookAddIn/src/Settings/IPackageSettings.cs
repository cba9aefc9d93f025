/*
 * Send options for one package. These cover link expiration as a count and a unit, authentication,
 * notification frequency, embedded-attachment handling, message-body security, and when the
 * settings last changed.
 */
using System;

namespace OutlookAddIn.Settings
{
    public interface IPackageSettings
    {
        EXPIRATION_UNIT ExpirationUnit { get; set; }

        int Expiration { get; set; }

        bool AuthenticationRequired { get; set; }

        NOTIFICATION_FREQUENCY NotificationFrequency { get; set; }

        bool ManageEmbeddedAttachments { get; set; }

        bool SecureMessageBody { get; set; }

        DateTime SettingsUpdated { get; set; }
    }
}
