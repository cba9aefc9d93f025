/*
 * Wraps an initiate request under the JSON key "parameters" for the POST body that
 * RestService.TwsInitiate sends.
 */
using Newtonsoft.Json;

namespace OutlookAddIn.Service.DTO.Workspace
{
    public class WorkspaceInitiateParameters
    {
        [JsonProperty("parameters")]
        public WorkspaceInitiateRequest Parameters { get; set; }

        public WorkspaceInitiateParameters()
        {
            Parameters = null;
        }
    }
}
