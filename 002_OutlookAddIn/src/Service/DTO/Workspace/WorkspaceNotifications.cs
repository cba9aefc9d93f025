/*
 * Holds which workspace events trigger notifications and how often they are sent, translating the
 * NOTIFICATION_FREQUENCY enum into the server's period strings.
 */
using Newtonsoft.Json;
using OutlookAddIn.Settings;

namespace OutlookAddIn.Service.DTO.Workspace
{
    public class WorkspaceNotifications
    {
        private const string NOTIFY_IMMEDIATE = "IMMEDIATE";
        private const string NOTIFY_DAILY = "DAILY";
        private const string NOTIFY_NEVER = "NEVER";

        [JsonProperty("notifPeriod")]
        public string NotifyPeriod { get; set; }

        [JsonProperty("onDelete")]
        public bool OnDelete { get; set; }

        [JsonProperty("onDownload")]
        public bool OnDownload { get; set; }

        [JsonProperty("onFileComments")]
        public bool OnFileComments { get; set; }

        [JsonProperty("onRename")]
        public bool OnRename { get; set; }

        [JsonProperty("onReplace")]
        public bool OnReplace { get; set; }

        [JsonProperty("onUpload")]
        public bool OnUpload { get; set; }

        /// <summary>
        /// By default only download events notify, and the period is set through SetNotifyPeriod so
        /// NotifyPeriod is never left unset.
        /// </summary>
        public WorkspaceNotifications()
        {
            OnDelete = false;
            OnDownload = true;
            OnFileComments = false;
            OnRename = false;
            OnReplace = false;
            OnUpload = false;
            SetNotifyPeriod(NOTIFICATION_FREQUENCY.DAILY);
        }

        /// <summary>
        /// DAILY gives "DAILY" and IMMEDIATELY gives "IMMEDIATE". NONE and any value not listed
        /// both give "NEVER", so an unexpected enum value turns notifications off rather than
        /// failing.
        /// </summary>
        public void SetNotifyPeriod(NOTIFICATION_FREQUENCY pNotificationFrequency)
        {
            switch (pNotificationFrequency)
            {
                case NOTIFICATION_FREQUENCY.DAILY:
                    NotifyPeriod = NOTIFY_DAILY;
                    break;
                case NOTIFICATION_FREQUENCY.IMMEDIATELY:
                    NotifyPeriod = NOTIFY_IMMEDIATE;
                    break;
                case NOTIFICATION_FREQUENCY.NONE:
                    NotifyPeriod = NOTIFY_NEVER;
                    break;
                default:
                    NotifyPeriod = NOTIFY_NEVER;
                    break;
            }
        }
    }
}
