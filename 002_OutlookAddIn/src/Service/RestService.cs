/*
 * Calls the workspace server's REST API: version and configuration checks, workspace creation,
 * commit and deletion, and package upload. Each call builds an absolute URL from the configured
 * host and port, creates a new RestClient with connection parameters read fresh from settings, and
 * runs one request. The version and configuration calls also update the shared add-in state flags.
 * The workspace calls append a readable failure line to the result when the status code is not
 * successful.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using OutlookAddIn.Entity;
using OutlookAddIn.Service.DTO.Config;
using OutlookAddIn.Service.DTO.Workspace;
using OutlookAddIn.Util;

namespace OutlookAddIn.Service
{
    public class RestService : IHttpService
    {
        private const string TWS_COMMIT_OPERATION = "commit";
        /// <summary>
        /// Used in the route prefixes and is the value the server's version list must contain.
        /// </summary>
        private const string API_VERSION          = "v1";

        private const string HTTPS_PREFIX = "https://";
        private const string HTTP_PREFIX  = "http://";

        /// <summary>
        /// Recomputed on every GetAbsoluteUri(string) call rather than kept, so a host or port
        /// change in settings applies to the next request.
        /// </summary>
        private string                  _baseUri;
        private readonly string         CONFIGURATION_RELATIVE_URL       = $"Workspaces/{API_VERSION}/Configuration/";
        private readonly string         WORKSPACE_SHARES_RELATIVE_URL    = $"Workspaces/{API_VERSION}/Shares/";
        private readonly string         VERSIONS_RELATIVE_URL            = "Workspaces/Version";
        private readonly Settings.IAddinSettings _addinSettings;
        private readonly IAddinState      _addinState;

        public RestService(Settings.IAddinSettings pAddinSettings, IAddinState pAddinState)
        {
            _addinSettings = pAddinSettings;
            _addinState    = pAddinState;
            _baseUri       = string.Empty;
        }

        /// <summary>
        /// Sets VERSION_MISMATCH when the server's list lacks "v1"; after a failed call or a null
        /// list the flag keeps its previous value.
        /// </summary>
        public HttpServiceResult<List<string>> GetSupportedApiVersions()
        {
            Uri url = GetAbsoluteUri(VERSIONS_RELATIVE_URL);
            var restClient = new RestClient<string, List<string>>(CreateConnectionParams());
            HttpServiceResult<List<string>> result = restClient.ExecuteRequest(url, HttpMethod.Get, null);

            if (result.Success && result.Response != null)
            {
                _addinState.UpdateState(ADDIN_STATE.VERSION_MISMATCH, !IsSupportedApiVersion(result.Response));
            }

            return result;
        }

        /// <summary>
        /// Uses the caller's parameters instead of saved settings and updates no add-in state.
        /// </summary>
        public HttpServiceResult<Configuration> TestConnection(IConnectionParams pParams)
        {
            Uri url = GetAbsoluteUri(CONFIGURATION_RELATIVE_URL, pParams.Host, pParams.Port);
            var restClient = new RestClient<string, Configuration>(pParams);
            return restClient.ExecuteRequest(url, HttpMethod.Get, null);
        }

        /// <summary>
        /// SERVICES_UNAVAILABLE changes only when a configuration arrives, set when
        /// WorkspacesConfig is missing or disallows creating workspaces. DISCONNECTED is updated on
        /// every call and is set whenever the request failed.
        /// </summary>
        public HttpServiceResult<Configuration> GetConfiguration()
        {
            Uri url = GetAbsoluteUri(CONFIGURATION_RELATIVE_URL);
            var restClient = new RestClient<string, Configuration>(CreateConnectionParams());
            HttpServiceResult<Configuration> result = restClient.ExecuteRequest(url, HttpMethod.Get, null);

            if (result.Success && result.Response != null)
            {
                _addinState.UpdateState(ADDIN_STATE.SERVICES_UNAVAILABLE, result.Response.WorkspacesConfig == null || !result.Response.WorkspacesConfig.CanCreateWorkspace);
            }

            _addinState.UpdateState(ADDIN_STATE.DISCONNECTED, !result.Success);

            return result;
        }

        public HttpServiceResult<Workspace> TwsInitiate(WorkspaceInitiateRequest pRequest)
        {
            Uri url = GetAbsoluteUri(WORKSPACE_SHARES_RELATIVE_URL);
            var restClient = new RestClient<WorkspaceInitiateParameters, Workspace>(CreateConnectionParams());

            var parameters = new WorkspaceInitiateParameters
                                 {
                                     Parameters = pRequest
                                 };

            HttpServiceResult<Workspace> result = restClient.ExecuteRequest(url, HttpMethod.Post, parameters);

            // The status check is separate from Success; a failure line is appended to
            // FailureDetails and the rest of the result is returned unchanged.
            if (!restClient.SuccessfulStatusCode(result.StatusCode))
            {
                result.FailureDetails.Add(string.Format("Workspace initiate failed, Status code: {0}", result.StatusCode));
            }

            return result;
        }

        public HttpServiceResult<string> UploadPackage(IPackage pPackage)
        {
            // UrlEncode turns the whole Vpath into one relative segment, e.g. "/a b/c" becomes
            // "%2Fa+b%2Fc", which is then resolved against the base URI.
            string relativePath = WebUtility.UrlEncode(pPackage.Workspace.Vpath);
            Uri url = GetAbsoluteUri(relativePath);
            var restClient = new RestClient<string, string>(CreateConnectionParams());

            // Initialize and start the progress meter
            pPackage.View.ProgressMeter.BytesTally.TotalBytes = pPackage.Size;
            pPackage.View.ProgressMeter.StartTimer();

            HttpServiceResult<string> result = restClient.UploadPackage(url, pPackage);

            // Stop the timer once the package upload finishes
            pPackage.View.ProgressMeter.StopTimer();

            return result;
        }

        public HttpServiceResult<WorkspaceSimpleResponse> TwsCommit(string pWorkspaceGuid)
        {
            // Combines the shares URL with the GUID through UriUtils.Combine and PUTs a body of
            // {"parameters":{"operation":"commit"}}.
            Uri url = UriUtils.Combine(GetAbsoluteUri(WORKSPACE_SHARES_RELATIVE_URL), pWorkspaceGuid);
            var restClient = new RestClient<WorkspaceCommitParameters, WorkspaceSimpleResponse>(CreateConnectionParams());

            var request = new WorkspaceCommitRequest
                              {
                                  Operation = TWS_COMMIT_OPERATION
                              };

            var parameters = new WorkspaceCommitParameters
                                 {
                                     Parameters = request
                                 };

            HttpServiceResult<WorkspaceSimpleResponse> result = restClient.ExecuteRequest(url, HttpMethod.Put, parameters);

            if (!restClient.SuccessfulStatusCode(result.StatusCode))
            {
                result.FailureDetails.Add(string.Format("Workspace commit failed, Status code: {0}", result.StatusCode));
            }

            return result;
        }

        public HttpServiceResult<WorkspaceSimpleResponse> TwsDelete(string pWorkspaceGuid)
        {
            Uri url = UriUtils.Combine(GetAbsoluteUri(WORKSPACE_SHARES_RELATIVE_URL), pWorkspaceGuid);
            var restClient = new RestClient<WorkspaceCommitParameters, WorkspaceSimpleResponse>(CreateConnectionParams());
            // Sends DELETE to the same GUID URL with a null body.
            HttpServiceResult<WorkspaceSimpleResponse> result = restClient.ExecuteRequest(url, HttpMethod.Delete, null);

            if (!restClient.SuccessfulStatusCode(result.StatusCode))
            {
                result.FailureDetails.Add(string.Format("Workspace delete failed, Status code: {0}", result.StatusCode));
            }

            return result;
        }

        /// <summary>
        /// Reads every field from settings at call time, so each request uses the current saved
        /// host, port, auth type and credentials.
        /// </summary>
        private ConnectionParams CreateConnectionParams()
        {
            return new ConnectionParams(_addinSettings.Host, _addinSettings.Port, _addinSettings.AuthType, _addinSettings.Username, _addinSettings.Password);
        }

        private void LazyLoadBaseUri()
        {
            _baseUri = ConstructBaseUri(_addinSettings.Host, _addinSettings.Port);
        }

        private Uri GetAbsoluteUri(string pApiUrl)
        {
            LazyLoadBaseUri();

            return new Uri(new Uri(_baseUri), pApiUrl);
        }

        private Uri GetAbsoluteUri(string pApiUrl, string pHost, int pPort)
        {
            return new Uri(new Uri(ConstructBaseUri(pHost, pPort)), pApiUrl);
        }

        private string ConstructBaseUri(string pHost, int pPort)
        {
            if (!pHost.StartsWith(HTTP_PREFIX, StringComparison.OrdinalIgnoreCase) && !pHost.StartsWith(HTTPS_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                pHost = $"{HTTPS_PREFIX}{pHost}";
            }

            return $"{pHost}:{pPort}";
        }

        private bool IsSupportedApiVersion(List<string> pServerApiVersions)
        {
            // The match is exact and case-sensitive, so "V1" in the list would not count.
            return pServerApiVersions.Contains(API_VERSION);
        }
    }
}
