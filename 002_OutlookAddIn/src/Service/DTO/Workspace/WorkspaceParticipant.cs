/*
 * Represents one workspace participant: the server-side fields (URL, names, email, recipient type,
 * status and per-participant files), plus a constructor that builds a participant from an Outlook
 * recipient address and recipient type. Base64Encode and Base64Decode rewrite every string field
 * in place and cascade into the participant's files. Workspace calls them for each of its
 * participants, so a whole workspace graph can be encoded or decoded with one call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using OutlookAddIn.Util;

namespace OutlookAddIn.Service.DTO.Workspace
{
    [Serializable]
    public class WorkspaceParticipant
    {
        #region Constants

        private const string TO_RECIPIENT = "to";
        private const string CC_RECIPIENT = "cc";
        private const string BCC_RECIPIENT = "bcc";

        #endregion

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("dislayName")]
        public string DisplayName { get; set; }               // Added dislay since that's how the server spells it <sigh>

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("files")]
        public List<WorkspaceFile> Files { get; set; }

        public WorkspaceParticipant()
        {
            Url              = string.Empty;
            Name             = string.Empty;
            DisplayName      = string.Empty;
            Email            = string.Empty;
            Type             = string.Empty;
            Status           = string.Empty;
            Files            = new List<WorkspaceFile>();
        }

        /// <summary>
        /// Only Email and Type are set; Url, Name, DisplayName, Status and Files stay null, so code
        /// that reads them must expect null.
        /// </summary>
        public WorkspaceParticipant(string emailAddress, OlMailRecipientType type)
        {
            Email = emailAddress;
            Type = GetParticipantType(type);
        }

        /// <summary>
        /// Maps Outlook's To, CC and BCC recipient kinds to "to", "cc" and "bcc"; any other kind,
        /// such as the originator, falls back to "bcc".
        /// </summary>
        private string GetParticipantType(OlMailRecipientType type)
        {
            switch (type)
            {
                case OlMailRecipientType.olTo:
                    return TO_RECIPIENT;
                case OlMailRecipientType.olCC:
                    return CC_RECIPIENT;
                case OlMailRecipientType.olBCC:
                    return BCC_RECIPIENT;
            }

            return BCC_RECIPIENT;
        }

        /// <summary>
        /// Type is encoded along with the other strings, so it no longer equals "to", "cc" or "bcc"
        /// until it is decoded again.
        /// </summary>
        public void Base64Encode()
        {
            Url         = Encoding.Base64Encode(Url);
            Name        = Encoding.Base64Encode(Name);
            DisplayName = Encoding.Base64Encode(DisplayName);
            Email       = Encoding.Base64Encode(Email);
            Type        = Encoding.Base64Encode(Type);
            Status      = Encoding.Base64Encode(Status);

            // Files is null after the address-based constructor, so it is checked before
            // iterating.
            if (Files != null)
            {
                foreach (WorkspaceFile file in Files)
                {
                    file.Base64Encode();
                }
            }
        }

        public void Base64Decode()
        {
            Url         = Encoding.Base64Decode(Url);
            Name        = Encoding.Base64Decode(Name);
            DisplayName = Encoding.Base64Decode(DisplayName);
            Email       = Encoding.Base64Decode(Email);
            Type        = Encoding.Base64Decode(Type);
            Status      = Encoding.Base64Decode(Status);

            if (Files != null)
            {
                foreach (WorkspaceFile file in Files)
                {
                    file.Base64Decode();
                }
            }
        }
    }
}
