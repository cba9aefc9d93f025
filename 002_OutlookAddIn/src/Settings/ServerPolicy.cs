/*
 * Keeps the server-issued policy settings, caches them in a file on disk and stores a protected
 * digest of that file in the registry. A one-shot timer fetches the configuration every five
 * minutes when the add-in is connected and versions match, and translates it into PolicySettings.
 * The new settings are applied only when they differ or the policy file is missing. The file is
 * then serialized on the add-in's synchronization context, its SHA-1 digest is stored, and
 * PolicyChanged is raised. GetCachedPolicy loads the file only if its digest matches the stored
 * one, and PolicyLoaded fires at most once per instance, whichever source loads first.
 */
using log4net;
using Newtonsoft.Json;
using OutlookAddIn.Entity;
using OutlookAddIn.Log;
using OutlookAddIn.Service;
using OutlookAddIn.Util;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using Microsoft.Win32;

namespace OutlookAddIn.Settings
{
    public class ServerPolicy : IServerPolicy, IDisposable
    {
        private const string POLICY_DIGEST_REGISTRY_SETTING_NAME = "PolicyDigest";
        private const string POLICY_FILE_NAME = "ServerPolicy.xml";
        /// <summary>
        /// 300,000 ms is 5 minutes.
        /// </summary>
        private const int POLICY_TIMER_INTERVAL = 300000; // fetch policy every 5 minutes

        private readonly IWaitableTimer _policyTimer;
        private readonly IAddinState _addinState;
        private readonly IHttpService _httpService;
        private IPolicySettings _settings;
        private bool _policyLoaded;
        /// <summary>
        /// Static, so every instance shares this one lock around the settings and the loaded flag.
        /// </summary>
        private static readonly object _padlock = new object();

        public delegate void PolicyChangedEventHandler(object sender, EventArgs e);
        public event PolicyChangedEventHandler PolicyChanged;

        public delegate void PolicyLoadedEventHandler(object sender, EventArgs e);
        public event PolicyLoadedEventHandler PolicyLoaded;

        public IPolicySettings Settings
        {
            get
            {
                lock (_padlock)
                {
                    return _settings;
                }
            }
            private set
            {
                lock (_padlock)
                {
                    _settings = value;
                }
            }
        }

        protected virtual void OnPolicyChanged(EventArgs e)
        {
            Logger.Log.Info("The policy has changed");
            PolicyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The flag is flipped under the lock so that only the first call can raise PolicyLoaded,
        /// even when the cache and the server race. If nothing is subscribed at that moment the
        /// flag is still used up, and later calls raise nothing.
        /// </summary>
        protected virtual void OnPolicyLoaded(EventArgs e)
        {
            var hasPolicy = false;

            lock (_padlock)
            {
                if (!_policyLoaded)
                {
                    _policyLoaded = true;
                    hasPolicy = true;
                }
            }

            if (hasPolicy && PolicyLoaded != null)
            {
                Logger.Log.Info("The policy has been loaded");
                PolicyLoaded(this, e);
            }
        }

        public ServerPolicy(IWaitableTimer pWaitableTimer, IAddinState pAddinState, IHttpService pHttpService)
        {
            Settings = new PolicySettings(POLICY_FILE_NAME);
            _addinState = pAddinState;
            _httpService = pHttpService;
            _policyTimer = pWaitableTimer;
            _policyTimer.Interval = POLICY_TIMER_INTERVAL;
            // With AutoReset off the timer fires once, and the Elapsed handler restarts it after
            // each fetch. Timer-driven fetches therefore do not overlap, and each starts five
            // minutes after the previous one finished.
            _policyTimer.AutoReset = false;
            _policyTimer.Enabled = true;
            _policyTimer.Elapsed += _policyTimer_Elapsed;
        }

        private void _policyTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetPolicyFromServer();
            _policyTimer.Start();
        }

        /// <summary>
        /// Returns the SHA-1 of the policy file as dash-separated hex pairs from BitConverter, or
        /// an empty string when the file does not exist.
        /// </summary>
        private string ComputeCachedPolicyDigest()
        {
            var digestString = string.Empty;

            if (File.Exists(Settings.PolicyPath))
            {
                using (var sha1 = new SHA1CryptoServiceProvider())
                {
                    using (var fileStream = new FileStream(Settings.PolicyPath, FileMode.Open, FileAccess.Read))
                    {
                        digestString = BitConverter.ToString(sha1.ComputeHash(fileStream));
                    }
                }
            }

            return digestString;
        }

        /// <summary>
        /// The digest goes through Encryption.Protect before it is written under the add-in's key
        /// in HKEY_CURRENT_USER. Any failure is logged and swallowed.
        /// </summary>
        private void StoreCachedPolicyDigest(string pDigest)
        {
            try
            {
                var registryKey = Registry.CurrentUser.CreateSubKey(AddinSettings.RegistrySettingsKey);
                var protectedDigest = Encryption.Protect(pDigest);

                if (registryKey != null)
                {
                    registryKey.SetValue(POLICY_DIGEST_REGISTRY_SETTING_NAME, protectedDigest);
                    registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Storing cached policy digest", ex);
            }
        }

        /// <summary>
        /// A missing value reads as the empty-string default and is still passed to Unprotect. Any
        /// exception leaves the result empty, which cannot equal the non-empty digest of an
        /// existing file.
        /// </summary>
        private string LoadCachedPolicyDigest()
        {
            var digestString = string.Empty;
            var setting = string.Empty;

            try
            {
                var registryKey = Registry.CurrentUser.CreateSubKey(AddinSettings.RegistrySettingsKey);

                if (registryKey != null)
                {
                    digestString = Encryption.Unprotect(registryKey.GetValue(POLICY_DIGEST_REGISTRY_SETTING_NAME, setting).ToString());
                    registryKey.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Getting cached policy digest", e);
            }

            return digestString;
        }

        /// <summary>
        /// On failure the current settings stay as they are and no event is raised.
        /// </summary>
        private void HandleGetPolicyResult(HttpServiceResult<Service.DTO.Config.Configuration> pResult)
        {
            if (pResult.Success)
            {
                Logger.Log.Debug("Obtained policy from server");
                var serverPolicy = TranslatePolicy(pResult.Response);
                UpdatePolicy(serverPolicy);
                OnPolicyLoaded(null);
            }
            else
            {
                Logger.Log.Info("Could not obtain policy from server");
            }
        }

        private PolicySettings TranslatePolicy(Service.DTO.Config.Configuration pConfiguration)
        {
            var result = new PolicySettings();

            // A null configuration gives default settings. Without WorkspacesConfig only the API
            // versions are set and SsiEnabled is false.
            if (pConfiguration == null)
            {
                return result;
            }

            result.ApiVersions = pConfiguration.Versions;
            result.SsiEnabled = pConfiguration.WorkspacesConfig != null;

            if (!result.SsiEnabled)
            {
                return result;
            }

            result.BaseUrl = pConfiguration.WorkspacesConfig.BaseUrl;
            result.EmailTemplateText = pConfiguration.WorkspacesConfig.EmailTemplateText;
            result.EmailTemplateHtml = pConfiguration.WorkspacesConfig.EmailTemplateHtml;
            result.EmailTemplateTextWithSecureMB = pConfiguration.WorkspacesConfig.EmailTemplateTextWithSecureMB;
            result.EmailTemplateHtmlWithSecureMB = pConfiguration.WorkspacesConfig.EmailTemplateHtmlWithSecureMB;
            result.AuthenticationRequired = !pConfiguration.WorkspacesConfig.AllowAnonymousAccessToDelivery;
            result.MessageSizeLimitInMegabytes = pConfiguration.WorkspacesConfig.MessageSizeLimitInMegabytes;
            result.ExpirationUnit = pConfiguration.WorkspacesConfig.MaxDuration.GetExpirationUnit();
            result.Expiration = pConfiguration.WorkspacesConfig.MaxDuration.Value;
            // This maps a nullable bool to three states: true gives FORCE_SECURE, false gives
            // FORCE_NOT_SECURE, and null gives LET_USER_CHOOSE.
            result.SecureMessageBody = pConfiguration.WorkspacesConfig.SecureMessageBody.HasValue ? pConfiguration.WorkspacesConfig.SecureMessageBody.Value ? SECURE_MESSAGE_BODY_POLICY.FORCE_SECURE : SECURE_MESSAGE_BODY_POLICY.FORCE_NOT_SECURE : SECURE_MESSAGE_BODY_POLICY.LET_USER_CHOOSE;
            return result;
        }

        /// <summary>
        /// The comparison and apply happen under the lock, and a copy is taken so that
        /// serialization outside the lock works on a snapshot. Send runs the write and the digest
        /// storage synchronously before PolicyChanged fires, so handlers find both already updated.
        /// </summary>
        private void UpdatePolicy(IPolicySettings pPolicySettings)
        {
            IPolicySettings serverSettings = null;
            var policyChanged = false;

            lock (_padlock)
            {
                // A missing policy file forces a rewrite even when the settings match, so the
                // cache file is recreated.
                if (!Settings.ServerSettingsMatch(pPolicySettings) || !Settings.PolicyFileExists())
                {
                    policyChanged = true;
                    Settings.ApplySettings(pPolicySettings);
                    serverSettings = new PolicySettings(Settings);
                }
            }

            if (policyChanged)
            {
                SendOrPostCallback serializeAndStore = new SendOrPostCallback(
                    o =>
                    {
                        serverSettings.Serialize();
                        var digestString = ComputeCachedPolicyDigest();
                        StoreCachedPolicyDigest(digestString);
                    });

                ThisAddIn.SyncContext.Send(serializeAndStore, null);
                OnPolicyChanged(null);
            }
        }

        public void Dispose()
        {
            _policyTimer.Dispose();
        }

        public void GetPolicyFromServer()
        {
            if (_addinState.IsConnected() && !_addinState.VersionMismatch())
            {
                var result = _httpService.GetConfiguration();
                HandleGetPolicyResult(result);
            }
        }

        /// <summary>
        /// The file is deserialized only when its current SHA-1 matches the stored digest. A
        /// mismatch, such as a file changed outside this class, leaves the settings as constructed
        /// and is logged.
        /// </summary>
        public void GetCachedPolicy()
        {
            if (File.Exists(Settings.PolicyPath))
            {
                var digestString = ComputeCachedPolicyDigest();

                if (LoadCachedPolicyDigest().Equals(digestString))
                {
                    if (Settings.Deserialize())
                    {
                        Logger.Log.Info("Obtained cached policy");
                        OnPolicyLoaded(null);
                    }
                }
                else
                {
                    Logger.Log.Info("Cached policy digest mismatch");
                }
            }
        }
    }
}
