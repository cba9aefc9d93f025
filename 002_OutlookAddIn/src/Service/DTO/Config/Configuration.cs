/*
 * Holds service configuration deserialized from JSON by Newtonsoft.Json, and each JsonProperty
 * attribute names the JSON key its property is read from. Json.NET builds these objects through
 * their parameterless constructors and then sets only the keys present, so absent keys keep the
 * defaults assigned below.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace OutlookAddIn.Service.DTO.Config
{
    public class Configuration
    {
        [JsonProperty("Versions")]
        public List<string> Versions { get; set; }

        [JsonProperty("WorkspacesOAIConfig")]
        public WorkspacesConfig WorkspacesConfig { get; set; }

        public Configuration()
        {
            Versions = new List<string>();
            // Stays null unless the JSON supplies a WorkspacesOAIConfig object, so callers must
            // check it before reading workspace settings.
            WorkspacesConfig = null;
        }
    }

    public class WorkspacesConfig
    {
        [JsonProperty("AllowAnonymousAccessToDelivery")]
        public bool AllowAnonymousAccessToDelivery { get; set; }

        [JsonProperty("CanCreateWorkspace")]
        public bool CanCreateWorkspace { get; set; }

        [JsonProperty("BaseUrl")]
        public string BaseUrl { get; set; }

        [JsonProperty("EmailTemplate_TXT")]
        public string EmailTemplateText { get; set; }

        [JsonProperty("EmailTemplate_HTML")]
        public string EmailTemplateHtml { get; set; }

        [JsonProperty("EmailTemplateWithSecureMB_TXT")]
        public string EmailTemplateTextWithSecureMB { get; set; }

        [JsonProperty("EmailTemplateWithSecureMB_HTML")]
        public string EmailTemplateHtmlWithSecureMB { get; set; }
        
        /// <summary>
        /// The JSON key and the property name differ; binding goes through the attribute, so
        /// renaming the property keeps the mapping but changing the key string breaks it.
        /// </summary>
        [JsonProperty("EnforseMinFileSizeMB")]
        public int MessageSizeLimitInMegabytes { get; set; }

        [JsonProperty("MaxDuration")]
        public Workspace.WorkspaceExpiration MaxDuration { get; set; }
        
        /// <summary>
        /// Nullable so that a missing key (null) stays distinct from an explicit false.
        /// </summary>
        [JsonProperty("SecureMessageBody")]
        public bool? SecureMessageBody { get; set; }


        public WorkspacesConfig()
        {
            AllowAnonymousAccessToDelivery = false;
            CanCreateWorkspace = false;
            BaseUrl = string.Empty;
            MessageSizeLimitInMegabytes = 0;
            EmailTemplateText = string.Empty;
            EmailTemplateHtml = string.Empty;
            EmailTemplateTextWithSecureMB = string.Empty;
            EmailTemplateHtmlWithSecureMB = string.Empty;
            // A fresh WorkspaceExpiration means MaxDuration is non-null unless the JSON explicitly
            // sets it to null.
            MaxDuration = new Workspace.WorkspaceExpiration();
            SecureMessageBody = null;
        }
    }
}
