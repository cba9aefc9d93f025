/*
 * Holds the single "result" string returned by the workspace commit and delete calls.
 */
using Newtonsoft.Json;

namespace OutlookAddIn.Service.DTO.Workspace
{
    public class WorkspaceSimpleResponse
    {
        [JsonProperty("result")] public string Result { get; set; }

        public WorkspaceSimpleResponse()
        {
            Result = string.Empty;
        }
    }
}
