/*
 * Models a workspace returned by the server: its URL, virtual path, expiry time and the files and
 * participants it holds. Base64Encode and Base64Decode rewrite every string field in place and
 * cascade into each file and participant, so the whole object graph switches form together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using OutlookAddIn.Util;

namespace OutlookAddIn.Service.DTO.Workspace
{
    [Serializable]
    public class Workspace
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("vpath")]
        public string Vpath { get; set; }

        [JsonProperty("expireTime")]
        public double ExpireTime { get; set; }

        [JsonProperty("files")]
        public List<WorkspaceFile> Files { get; set; }

        [JsonProperty("participants")]
        public List<WorkspaceParticipant> Participants { get; set; }

        public Workspace()
        {
            Url          = string.Empty;
            Vpath        = string.Empty;
            ExpireTime   = 0.0;
            Files        = new List<WorkspaceFile>();
            Participants = new List<WorkspaceParticipant>();
        }

        public string GetWorkspaceGuid()
        {
            return Url.Split('/').Last();
        }

        /// <summary>
        /// Encoding happens in place with no marker, so calling it twice encodes twice; pair each
        /// call with exactly one Base64Decode.
        /// </summary>
        public void Base64Encode()
        {
            Url = Encoding.Base64Encode(Url);
            Vpath = Encoding.Base64Encode(Vpath);

            // Null lists are skipped, which covers JSON that sets "files" or "participants" to
            // null.
            if (Files != null)
            {
                foreach (WorkspaceFile file in Files)
                {
                    file.Base64Encode();
                }
            }

            if (Participants != null)
            {
                foreach (WorkspaceParticipant participant in Participants)
                {
                    participant.Base64Encode();
                }
            }
        }

        public void Base64Decode()
        {
            Url = Encoding.Base64Decode(Url);
            Vpath = Encoding.Base64Decode(Vpath);

            if (Files != null)
            {
                foreach (WorkspaceFile file in Files)
                {
                    file.Base64Decode();
                }
            }

            if (Participants != null)
            {
                foreach (WorkspaceParticipant participant in Participants)
                {
                    participant.Base64Decode();
                }
            }
        }
    }
}
