/*
 * Calls the server's config and workspace APIs, and wraps each reply in an HttpServiceResult of
 * the returned type. The workspace steps are initiate, upload the package, then commit by
 * workspace GUID. TwsDelete removes a workspace.
 */
using System.Collections.Generic;
using OutlookAddIn.Entity;
using OutlookAddIn.Service.DTO.Config;
using OutlookAddIn.Service.DTO.Workspace;

namespace OutlookAddIn.Service
{
    public interface IHttpService
    {
        //  Config API
        HttpServiceResult<List<string>> GetSupportedApiVersions();

        /// <summary>
        /// Takes explicit connection parameters, while GetConfiguration takes none.
        /// </summary>
        HttpServiceResult<Configuration> TestConnection(IConnectionParams pParams);

        HttpServiceResult<Configuration> GetConfiguration();

        //  Workspace API
        HttpServiceResult<Workspace> TwsInitiate(WorkspaceInitiateRequest pRequest);

        HttpServiceResult<string> UploadPackage(IPackage pPackage);

        HttpServiceResult<WorkspaceSimpleResponse> TwsCommit(string pWorkspaceGuid);

        HttpServiceResult<WorkspaceSimpleResponse> TwsDelete(string pWorkspaceGuid);
    }
}
