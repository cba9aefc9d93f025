/*
 * Describes one file in a workspace by name, relative URL and absolute URL, and can Base64-encode
 * or decode all three in place.
 */
using System;
using Newtonsoft.Json;
using OutlookAddIn.Util;

namespace OutlookAddIn.Service.DTO.Workspace
{
    [Serializable]
    public class WorkspaceFile
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("absoluteUrl")]
        public string AbsoluteUrl { get; set; }

        public WorkspaceFile()
        {
            Name = string.Empty;
            Url = string.Empty;
            AbsoluteUrl = string.Empty;
        }

        /// <summary>
        /// Called by Workspace and WorkspaceParticipant during their own encoding; as with theirs,
        /// encode and decode must stay paired one for one.
        /// </summary>
        public void Base64Encode()
        {
            Name = Encoding.Base64Encode(Name);
            Url = Encoding.Base64Encode(Url);
            AbsoluteUrl = Encoding.Base64Encode(AbsoluteUrl);
        }

        public void Base64Decode()
        {
            Name = Encoding.Base64Decode(Name);
            Url = Encoding.Base64Decode(Url);
            AbsoluteUrl = Encoding.Base64Decode(AbsoluteUrl);
        }
    }
}
