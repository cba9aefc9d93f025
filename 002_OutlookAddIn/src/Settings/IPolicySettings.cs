/*
 * Holds policy settings. These include supported API versions, the base URL, and email templates
 * with and without a secured message body. They also set rules for authentication, embedded
 * attachments, message size in megabytes, notification, expiration and behaviour when the server
 * is unavailable. Equals and GetHashCode are declared again here so they are part of the contract.
 * Server and non-server settings are compared separately.
 */
using System.Collections.Generic;

namespace OutlookAddIn.Settings
{
    public interface IPolicySettings
    {
        string SerializationVersion { get; set; }

        List<string> ApiVersions { get; set; }

        bool SsiEnabled { get; set; }

        string BaseUrl { get; set; }

        string EmailTemplateText { get; set; }

        string EmailTemplateHtml { get; set; }

        string EmailTemplateTextWithSecureMB { get; set; }

        string EmailTemplateHtmlWithSecureMB { get; set; }

        bool AuthenticationRequired { get; set; }

        bool ManageEmbeddedAttachments { get; set; }

        SECURE_MESSAGE_BODY_POLICY SecureMessageBody { get; set; }

        int MessageSizeLimitInMegabytes { get; set; }

        SERVER_UNAVAILABLE ServerUnavailableBehavior { get; set; }

        NOTIFICATION_FREQUENCY NotificationFrequency { get; set; }

        EXPIRATION_UNIT ExpirationUnit { get; set; }

        int Expiration { get; set; }

        string PolicyPath { get; }

        /// <summary>
        /// Takes another IPolicySettings to apply onto this instance.
        /// </summary>
        void ApplySettings(IPolicySettings pPolicySettings);

        bool PolicyFileExists();

        bool Equals(object pObj);

        int GetHashCode();

        bool NonServerSettingsMatch(IPolicySettings pPolicySettings);

        bool ServerSettingsMatch(IPolicySettings pPolicySettings);

        void Serialize();

        /// <summary>
        /// Unlike Serialize, it returns a bool, so callers learn whether loading succeeded.
        /// </summary>
        bool Deserialize();
    }
}
