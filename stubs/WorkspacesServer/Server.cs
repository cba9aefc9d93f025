// Stand-in for the file-transfer server's Workspaces REST API, which cannot be had here: an
// HttpListener serving the endpoints the Outlook add-in calls (version list, configuration, share
// creation, file upload, commit, delete), with Basic authentication against its settings file.
// Workspaces are held in memory, their files on disk under the data folder. Every answer is
// wrapped as {"ErrorInfo":{...},"Response":...}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkspacesServer
{
    /// <summary>
    /// A workspace created by POST Workspaces/v1/Shares/.
    /// </summary>
    public class StoredWorkspace
    {
        public string Guid { get; internal set; }
        /// <summary>Virtual path; files are PUT to {UrlEncode(Vpath)}/{file name}.</summary>
        public string Vpath { get; internal set; }
        /// <summary>The request's "parameters" (from, subject, message, participants, files, expireIn ...).</summary>
        public JObject Parameters { get; internal set; }
        /// <summary>Unix time in seconds.</summary>
        public double ExpireTime { get; internal set; }
        /// <summary>The file names the request listed.</summary>
        public List<string> FileNames { get; internal set; }
        /// <summary>Uploaded file name to its path on disk.</summary>
        public Dictionary<string, string> UploadedFiles { get; } = new Dictionary<string, string>();
        public bool Committed { get; internal set; }
    }

    public class Server : IDisposable
    {
        private const string VERSION_PATH = "Workspaces/Version";
        private const string CONFIGURATION_PATH = "Workspaces/v1/Configuration";
        private const string SHARES_PATH = "Workspaces/v1/Shares";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _prefix;
        private readonly string _dataFolder;
        private readonly JObject _settings;
        private readonly Dictionary<string, StoredWorkspace> _workspaces = new Dictionary<string, StoredWorkspace>(StringComparer.OrdinalIgnoreCase);

        /// <param name="pPrefix">For example http://127.0.0.1:8080/</param>
        /// <param name="pSettingsPath">JSON file: User, Password, Versions, WorkspacesOAIConfig.</param>
        /// <param name="pDataFolder">Where uploaded files are stored, one folder per workspace.</param>
        public Server(string pPrefix, string pSettingsPath, string pDataFolder)
        {
            _prefix = pPrefix.EndsWith("/") ? pPrefix : pPrefix + "/";
            _dataFolder = pDataFolder;
            _settings = JObject.Parse(File.ReadAllText(pSettingsPath));
            _listener.Prefixes.Add(_prefix);
        }

        /// <summary>The workspaces created and not deleted.</summary>
        public List<StoredWorkspace> Workspaces
        {
            get { lock (_workspaces) return _workspaces.Values.ToList(); }
        }

        public void Start()
        {
            Directory.CreateDirectory(_dataFolder);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext pContext)
        {
            var request = pContext.Request;
            try
            {
                if (!IsAuthorized(request.Headers["Authorization"]))
                {
                    pContext.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Workspaces\"");
                    Fail(pContext, 401, "Authentication failed");
                    return;
                }

                string path = RelativePath(request.RawUrl);
                string method = request.HttpMethod.ToUpperInvariant();

                if (method == "GET" && IsPath(path, VERSION_PATH))
                    Answer(pContext, _settings["Versions"]);
                else if (method == "GET" && IsPath(path, CONFIGURATION_PATH))
                    Answer(pContext, new JObject { ["Versions"] = _settings["Versions"], ["WorkspacesOAIConfig"] = _settings["WorkspacesOAIConfig"] });
                else if (method == "POST" && IsPath(path, SHARES_PATH))
                    CreateWorkspace(pContext);
                else if (method == "PUT" && path.StartsWith(SHARES_PATH + "/", StringComparison.OrdinalIgnoreCase))
                    CommitWorkspace(pContext, path.Substring(SHARES_PATH.Length + 1));
                else if (method == "DELETE" && path.StartsWith(SHARES_PATH + "/", StringComparison.OrdinalIgnoreCase))
                    DeleteWorkspace(pContext, path.Substring(SHARES_PATH.Length + 1));
                else if (method == "PUT")
                    UploadFile(pContext, WebUtility.UrlDecode(path));
                else
                    Fail(pContext, 404, $"No such endpoint: {method} {path}");
            }
            catch (Exception ex)
            {
                try
                {
                    Fail(pContext, ex is JsonException ? 400 : 500, ex.Message);
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private void CreateWorkspace(HttpListenerContext pContext)
        {
            var config = _settings["WorkspacesOAIConfig"] as JObject;
            if (config == null || (bool?)config["CanCreateWorkspace"] != true)
            {
                Fail(pContext, 403, "Creating workspaces is not allowed");
                return;
            }

            var parameters = ReadJson(pContext.Request)["parameters"] as JObject;
            if (parameters == null)
            {
                Fail(pContext, 400, "The request holds no parameters");
                return;
            }

            string guid = Guid.NewGuid().ToString();
            var workspace = new StoredWorkspace
            {
                Guid = guid,
                Vpath = $"/Workspaces/{guid}",
                Parameters = parameters,
                ExpireTime = (DateTime.UtcNow.AddSeconds(ExpirationSeconds(parameters["expireIn"])) - new DateTime(1970, 1, 1)).TotalSeconds,
                FileNames = (parameters["files"] ?? new JArray()).Select(f => (string)f["name"]).ToList()
            };
            Directory.CreateDirectory(Path.Combine(_dataFolder, guid));
            lock (_workspaces) _workspaces[guid] = workspace;

            // Links are relative to the server's BaseUrl; each participant gets its own.
            string baseUrl = (string)config["BaseUrl"];
            baseUrl = (string.IsNullOrEmpty(baseUrl) ? _prefix : baseUrl).TrimEnd('/');
            Func<string, string, JObject> link = (name, url) => new JObject { ["name"] = name, ["url"] = url, ["absoluteUrl"] = baseUrl + url };

            var participants = new JArray();
            foreach (JObject participant in parameters["participants"] ?? new JArray())
            {
                string query = "?participant=" + Uri.EscapeDataString((string)participant["email"] ?? string.Empty);
                var answer = (JObject)participant.DeepClone();
                answer["url"] = workspace.Vpath + query;
                // The workspace link is the participant's last file entry, the one with no name.
                answer["files"] = new JArray(workspace.FileNames.Select(n => link(n, $"{workspace.Vpath}/{Uri.EscapeDataString(n)}{query}")).Concat(new[] { link(string.Empty, workspace.Vpath + query) }));
                participants.Add(answer);
            }

            Answer(pContext, new JObject
            {
                ["url"] = $"{_prefix}{SHARES_PATH}/{guid}",
                ["vpath"] = workspace.Vpath,
                ["expireTime"] = workspace.ExpireTime,
                ["files"] = new JArray(workspace.FileNames.Select(n => link(n, $"{workspace.Vpath}/{Uri.EscapeDataString(n)}"))),
                ["participants"] = participants
            });
        }

        private void UploadFile(HttpListenerContext pContext, string pPath)
        {
            // pPath is "/{vpath}/{file name}", decoded.
            string path = pPath.TrimStart('/');
            StoredWorkspace workspace;
            lock (_workspaces) workspace = _workspaces.Values.FirstOrDefault(w => path.StartsWith(w.Vpath.TrimStart('/') + "/", StringComparison.Ordinal));

            string name = workspace == null ? null : path.Substring(workspace.Vpath.TrimStart('/').Length + 1);
            if (workspace == null || !workspace.FileNames.Contains(name))
            {
                Fail(pContext, 404, $"No workspace file at {pPath}");
                return;
            }

            string filePath = Path.Combine(_dataFolder, workspace.Guid, Path.GetFileName(name));
            using (var file = File.Create(filePath))
            {
                pContext.Request.InputStream.CopyTo(file);
            }
            lock (_workspaces) workspace.UploadedFiles[name] = filePath;

            Answer(pContext, new JObject { ["name"] = name, ["size"] = new FileInfo(filePath).Length });
        }

        private void CommitWorkspace(HttpListenerContext pContext, string pGuid)
        {
            string operation = (string)ReadJson(pContext.Request).SelectToken("parameters.operation");
            if (operation != "commit")
            {
                Fail(pContext, 400, $"Unknown operation: {operation}");
                return;
            }

            StoredWorkspace workspace = Find(pContext, pGuid);
            if (workspace == null) return;

            List<string> missing;
            lock (_workspaces) missing = workspace.FileNames.Where(n => !workspace.UploadedFiles.ContainsKey(n)).ToList();
            if (missing.Any())
            {
                Fail(pContext, 409, "Files not uploaded", missing);
                return;
            }

            workspace.Committed = true;
            Answer(pContext, new JObject { ["result"] = "committed" });
        }

        private void DeleteWorkspace(HttpListenerContext pContext, string pGuid)
        {
            StoredWorkspace workspace = Find(pContext, pGuid);
            if (workspace == null) return;

            lock (_workspaces) _workspaces.Remove(workspace.Guid);
            Directory.Delete(Path.Combine(_dataFolder, workspace.Guid), true);
            Answer(pContext, new JObject { ["result"] = "deleted" });
        }

        private StoredWorkspace Find(HttpListenerContext pContext, string pGuid)
        {
            StoredWorkspace workspace;
            lock (_workspaces) _workspaces.TryGetValue(WebUtility.UrlDecode(pGuid.TrimEnd('/')), out workspace);
            if (workspace == null) Fail(pContext, 404, $"No workspace {pGuid}");
            return workspace;
        }

        private bool IsAuthorized(string pAuthorization)
        {
            if (pAuthorization == null || !pAuthorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            try
            {
                string userPassword = Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(pAuthorization.Substring(6).Trim()));
                return userPassword == $"{_settings["User"]}:{_settings["Password"]}";
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>The request path below the prefix, still URL-encoded, without the query.</summary>
        private string RelativePath(string pRawUrl)
        {
            string path = pRawUrl.Split('?')[0];
            string basePath = new Uri(_prefix).AbsolutePath;
            return path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(basePath.Length) : path.TrimStart('/');
        }

        private static bool IsPath(string pPath, string pEndpoint)
        {
            return string.Equals(pPath.TrimEnd('/'), pEndpoint, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>{"timeUnit":"day|week|month|year","value":n} in seconds; an unknown unit counts as days.</summary>
        private static double ExpirationSeconds(JToken pExpireIn)
        {
            int value = (int?)pExpireIn?["value"] ?? 0;
            switch (((string)pExpireIn?["timeUnit"] ?? string.Empty).ToLowerInvariant())
            {
                case "week": return value * 7 * 86400.0;
                case "month": return value * 30 * 86400.0;
                case "year": return value * 365 * 86400.0;
                default: return value * 86400.0;
            }
        }

        private static JObject ReadJson(HttpListenerRequest pRequest)
        {
            using (var reader = new StreamReader(pRequest.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private static void Answer(HttpListenerContext pContext, JToken pResponse)
        {
            Write(pContext, 200, new JObject { ["ErrorInfo"] = ErrorInfo(0, string.Empty, null), ["Response"] = pResponse });
        }

        private static void Fail(HttpListenerContext pContext, int pStatus, string pMessage, IEnumerable<string> pErrorItems = null)
        {
            Write(pContext, pStatus, new JObject { ["ErrorInfo"] = ErrorInfo(pStatus, pMessage, pErrorItems), ["Response"] = null });
        }

        private static JObject ErrorInfo(int pCode, string pMessage, IEnumerable<string> pErrorItems)
        {
            return new JObject { ["ResultCode"] = pCode, ["ResultMessage"] = pMessage, ["ErrorItems"] = new JArray(pErrorItems ?? Enumerable.Empty<string>()) };
        }

        private static void Write(HttpListenerContext pContext, int pStatus, JObject pBody)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(pBody.ToString(Formatting.None));
            var response = pContext.Response;
            response.StatusCode = pStatus;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
