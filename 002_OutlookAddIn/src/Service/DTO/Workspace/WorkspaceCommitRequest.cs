/*
 * Body of a workspace commit; RestService sets Operation to "commit" before it is sent as
 * "operation".
 */
using Newtonsoft.Json;

namespace OutlookAddIn.Service.DTO.Workspace
{
    public class WorkspaceCommitRequest
    {
        [JsonProperty("operation")]
        public string Operation { get; set; }

        public WorkspaceCommitRequest()
        {
            Operation = string.Empty;
        }
    }
}
