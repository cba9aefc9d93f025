/*
 * Describes a workspace to create: type, sender, subject and message, access flags, expiry,
 * notification settings, participants and files. Each property is serialized under the server's
 * JSON key, such as "single-use" and "expireIn".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace OutlookAddIn.Service.DTO.Workspace
{
    public class WorkspaceInitiateRequest
    {
        /// <summary>
        /// Public, static and not readonly, so other code can reassign it; Type starts empty, so a
        /// caller sets it, for example to this value.
        /// </summary>
        public static string WorkspaceTypeTransactional = "transactional";

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("secureMessageBody")]
        public bool SecureMessageBody { get; set; }

        [JsonProperty("single-use")]
        public bool SingleUse { get; set; }

        [JsonProperty("anonymous")]
        public bool Anonymous { get; set; }

        [JsonProperty("expireIn")]
        public WorkspaceExpiration Expiration { get; set; }

        [JsonProperty("notifications")]
        public WorkspaceNotifications Notifications { get; set; }

        [JsonProperty("participants")]
        public List<WorkspaceParticipant> Participants { get; set; }

        [JsonProperty("files")]
        public List<WorkspaceFile> Files { get; set; }

        /// <summary>
        /// Defaults are single-use and anonymous on, secure message body off, an expiration with
        /// unit "" and value 0, and notifications that report only downloads, daily.
        /// </summary>
        public WorkspaceInitiateRequest()
        {
            Type               = string.Empty;
            From               = string.Empty;
            Subject            = string.Empty;
            Message            = string.Empty;
            SingleUse          = true;
            Anonymous          = true;
            SecureMessageBody  = false;
            Expiration         = new WorkspaceExpiration();
            Notifications      = new WorkspaceNotifications();
            Participants       = new List<WorkspaceParticipant>();
            Files              = new List<WorkspaceFile>();
        }
    }
}
