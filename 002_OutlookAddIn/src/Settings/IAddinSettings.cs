/*
 * Holds the add-in's local settings. These cover server host and port, authentication, the log,
 * file-store and attach-file paths, the attachment and account checks, task pane position, size
 * and visibility, and a certificate hash. LoadAllSettings reads them. Saving is split into a
 * registry-destined set and an XML-destined set, alongside SaveAllSettings.
 */
namespace OutlookAddIn.Settings
{
    public interface IAddinSettings
    {
        string Version { get; set; }

        string Host { get; set; }

        int Port { get; set; }

        bool DisableRedemption { get; set; }

        string LogFileLocation { get; set; }

        string FileStorePath { get; set; }

        bool UnsafeAttachmentCheck { get; set; }

        bool SupportedAccountCheck { get; set; }

        bool UseStandardAttachFileBehavior { get; set; }

        string AttachFileDirPath { get; set; }

        int TaskPaneDockPosition { get; set; }

        int TaskPaneHeight { get; set; }

        int TaskPaneWidth { get; set; }

        bool TaskPaneVisible { get; set; }

        string CertificateHash { get; set; }

        AUTH_TYPE AuthType { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        bool PromptWhenIrmPermUnsupported { get; set; }

        void LoadAllSettings();

        void SaveAllSettings();

        void SaveRegistryDestinedSettings();

        void SaveXmlDestinedSettings();
    }
}
