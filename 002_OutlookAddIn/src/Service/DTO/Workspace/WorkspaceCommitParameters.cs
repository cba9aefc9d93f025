/*
 * Wraps a commit request under the JSON key "parameters", the shape RestService.TwsCommit sends in
 * its PUT body.
 */
using Newtonsoft.Json;

namespace OutlookAddIn.Service.DTO.Workspace
{
    public class WorkspaceCommitParameters
    {
        [JsonProperty("parameters")]
        public WorkspaceCommitRequest Parameters { get; set; }

        public WorkspaceCommitParameters()
        {
            Parameters = null;
        }
    }
}
