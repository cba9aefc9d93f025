/*
 * Keeps settings for each email in a process-wide map and stores that map as XML in the add-in's
 * config directory. The map is keyed by a random id that is also written as a property on the
 * email itself. The static constructor loads the map once. Callers then look up, add or replace,
 * and remove settings through the email's id, and Serialize writes the map back to disk.
 * PurgeStaleSendOptionsRecords first refreshes the timestamps of entries whose emails still sit in
 * a Drafts folder. It then drops entries past the lifetime, but only when every outbox is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using log4net;
using OutlookAddIn.Log;
using OutlookAddIn.Settings;
using Exception = System.Exception;

namespace OutlookAddIn.GUI
{
    public class SendOptions : ISendOptions
    {
        #region Constants

        private const string SERIALIZATION_FILE_NAME       = "SendOptions.xml";
        private const string SERIALIZATION_VERSION         = "1.0";
        /// <summary>
        /// Age limit used by IsStaleRecord: an entry becomes purgeable after more than 10 days
        /// without an update, not at exactly 10.
        /// </summary>
        private const int    SEND_OPTIONS_LIFETIME_IN_DAYS = 10;
        /// <summary>
        /// Buffer size in bytes for the FileStream used by both Serialize and Deserialize.
        /// </summary>
        private const int    SERIALIZATION_BUFFER_SIZE     = 1024;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Static and shared by every instance, and every access in this class locks on it. Values
        /// are the concrete PackageSettings type, which is what the XmlSerializer is built for.
        /// </summary>
        private static SerializableDictionary<string, PackageSettings> _settingsMap;
        /// <summary>
        /// Full path of the XML file, fixed once in the static constructor.
        /// </summary>
        private static readonly string       _serializationPath;
        private readonly IFolderManager      _folderManager;
        private readonly IEntityFactory      _entityFactory;

        #endregion Fields

        #region Construction

        /// <summary>
        /// The path and an empty map must exist before Deserialize runs, because it reads the path
        /// and locks on the map. If the file is missing or unreadable, the empty map stays in
        /// place.
        /// </summary>
        static SendOptions()
        {
            _serializationPath = Path.Combine(Assembly.AssemblyPath, Settings.AddinSettings.ConfigDirName, SERIALIZATION_FILE_NAME);
            _settingsMap = new SerializableDictionary<string, PackageSettings>();
            Deserialize();
        }

        public SendOptions(IFolderManager pFolderManager, IEntityFactory pEntityFactory)
        {
            _folderManager     = pFolderManager;
            _entityFactory     = pEntityFactory;
        }

        #endregion Construction

        /// <summary>
        /// Updates an email property with a guid.  If a package setting already exists for that
        /// guid, then the package setting is updated.  If a package setting does not exist,
        /// then the existing package setting is replaced with a new one
        /// </summary>
        /// <param name="pEmail">Email item to extract or update the setting guid property for</param>
        /// <param name="pPackageSettings">Package setting to save</param>
        public void UpdatePackageSettingsForEmail(IEmail pEmail, IPackageSettings pPackageSettings)
        {
            // An email without the id property gets a fresh id, which is written and saved on the
            // item before the map is touched. An email that already has one reuses it, so repeated
            // calls overwrite a single entry instead of adding new ones.
            var settingsGuid = string.Empty;
            if (pEmail.Properties.HasProperty(Properties.SendOptionsGuidTag))
            {
                settingsGuid = GetSendOptionsGuidFromEmail(pEmail);
            }
            else
            {
                settingsGuid = CreateSendOptionsGuidForEmail(pEmail);
            }

            // Upsert: replaces the entry under this id if one exists, otherwise adds it.
            UpdatePackageSettings(settingsGuid, pPackageSettings);
        }

        /// <summary>
        /// Gets the package settings for the specified email for review and update.
        /// Only returns package settings that already exist
        /// </summary>
        /// <param name="pEmail">Email with guid for package settings</param>
        /// <returns>The package settings if any exist for the guid, or null if no guid and package settings don't exist</returns>
        public IPackageSettings GetPackageSettingsForEmail(IEmail pEmail)
        {
            // Without the id property there is nothing to look up. An id that has no map entry
            // also yields null, through GetPackageSettings.
            if (pEmail.Properties.HasProperty(Properties.SendOptionsGuidTag))
            {
                string settingsGuid = GetSendOptionsGuidFromEmail(pEmail);
                return GetPackageSettings(settingsGuid);
            }
            return null;
        }

        /// <summary>
        /// Removes the package settings from the item's current guid value, and removes
        /// the guid from the item property
        /// </summary>
        /// <param name="pEmail">Email whose package settings are to be removed</param>
        public void RemovePackageSettingsForEmail(IEmail pEmail)
        {
            if (pEmail.Properties.HasProperty(Properties.SendOptionsGuidTag))
            {
                // The id is read before the property is deleted, because afterwards the map entry
                // could no longer be located.
                var settingsGuid = GetSendOptionsGuidFromEmail(pEmail);
                pEmail.Properties.RemoveProperty(Properties.SendOptionsGuidTag);
                RemovePackageSettings(settingsGuid);
            }
        }

        #region ISendOptions Methods

        /// <summary>
        /// Removes stale send options from the internal map
        /// </summary>
        public void PurgeStaleSendOptionsRecords()
        {
            // Any exception from the Outlook folder walks or the purge is logged and swallowed. A
            // failure while touching drafts therefore also skips the purge for this call.
            try
            {
                // Drafts are touched first, so entries for unsent drafts get a fresh timestamp and
                // cannot be judged stale in the same pass.
                TouchSendOptionsForDraftItems();
                // While any outbox holds an item, nothing is purged at all, so the settings for
                // queued mail are kept.
                if (!ItemsInOutboxes())
                {
                    PurgeStaleRecords();
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error($"Purging stale send options records", e);
            }
        }

        #endregion ISendOptions Methods

        #region Settings Map Methods

        private IPackageSettings GetPackageSettings(string guid)
        {
            // Stays null when the id has no entry in the map.
            PackageSettings existingSettings = null;
            lock (_settingsMap)
            {
                if (_settingsMap.ContainsKey(guid))
                {
                    _settingsMap.TryGetValue(guid, out existingSettings);
                }
            }

            return existingSettings;
        }

        private void UpdatePackageSettings(string guid, IPackageSettings pPackageSettings)
        {
            lock (_settingsMap)
            {
                if (_settingsMap.ContainsKey(guid))
                {
                    // The as-cast keeps the concrete type the serializer handles; an
                    // IPackageSettings of any other class is stored as a null value.
                    _settingsMap[guid] = pPackageSettings as PackageSettings;
                }
                else
                {
                    _settingsMap.Add(guid, pPackageSettings as PackageSettings);
                }
            }
        }

        private void RemovePackageSettings(string guid)
        {
            lock (_settingsMap)
            {
                if (_settingsMap.ContainsKey(guid))
                {
                    _settingsMap.Remove(guid);
                }
            }
        }

        #endregion Settings Map Methods

        #region Private Methods

        private string GetSendOptionsGuidFromEmail(IEmail pEmail)
        {
            // Returns an empty string when the property is missing. Each public caller checks for
            // the property first, so in practice this returns the stored value.
            var guid = string.Empty;

            if (pEmail.Properties.HasProperty(Properties.SendOptionsGuidTag))
            {
                guid = pEmail.Properties.GetPropertyValue(Properties.SendOptionsGuidTag);
            }

            return guid;
        }

        private string CreateSendOptionsGuidForEmail(IEmail pEmail)
        {
            // Format "N" gives 32 hex digits without hyphens; the same string is both the email
            // property value and the map key.
            var guidMapKey = Guid.NewGuid().ToString("N");
            pEmail.Properties.CreateProperty(Properties.SendOptionsGuidTag, guidMapKey);
            // Saving the item makes the property persist with the email, so the id is still
            // present when the item is opened again.
            pEmail.Save();

            return guidMapKey;
        }

        private void PurgeStaleRecords()
        {
            var staleRecordKeys = new List<string>();

            // Keys are collected first and removed in a second loop, because removing from a
            // dictionary while enumerating it throws InvalidOperationException.
            lock (_settingsMap)
            {
                foreach (var kvp in _settingsMap)
                {
                    if (IsStaleRecord(kvp.Value))
                    {
                        Logger.Log.Info($@"Stale send options record {kvp.Key} found, preparing to purge record");
                        staleRecordKeys.Add(kvp.Key);
                    }
                }

                foreach (var key in staleRecordKeys)
                {
                    Logger.Log.Info($"Removing send options with key {key}");
                    _settingsMap.Remove(key);
                }
            }
        }

        private void TouchSendOptionsForDraftItems()
        {
            // The draft ids are gathered outside the lock, so the Outlook folder walk does not
            // block other map users; only the timestamp updates run under the lock.
            List<string> draftGuids = GetSendOptionsGuidsFromDraftItems();
            lock (_settingsMap)
            {
                foreach (var guid in draftGuids)
                {
                    // Ids with no map entry are ignored; an id seen twice just sets the same
                    // timestamp again.
                    if (_settingsMap.ContainsKey(guid))
                    {
                        Logger.Log.Info($"Touching send options with guid {guid} for item in drafts folder");
                        // Resetting SettingsUpdated to now restarts the lifetime that
                        // IsStaleRecord measures.
                        _settingsMap[guid].SettingsUpdated = DateTime.Now;
                    }
                }
            }
        }

        private bool ItemsInOutboxes()
        {
            // The folder manager can return several outboxes; the first non-empty one ends the
            // search with true.
            using (var outlookFolders = _folderManager.GetAllFoldersOfType(OlDefaultFolders.olFolderOutbox).WithComCleanup())
            {
                foreach (var outbox in outlookFolders.Resource.ComLinq<MAPIFolder>())
                {
                    if (ItemsInOutboxesHelper(outbox))
                        return true;
                }
            }

            Logger.Log.Debug($"No items found in outbox during send options purging");
            return false;
        }

        private bool ItemsInOutboxesHelper(MAPIFolder pOutbox)
        {
            using (var outboxItems = pOutbox.Items.WithComCleanup())
            {
                if (outboxItems.Resource.Count > 0)
                {
                    Logger.Log.Debug($"Items found in outbox during send options purging");
                    return true;
                }
            }

            return false;
        }

        private bool IsStaleRecord(IPackageSettings pPackageSettings)
        {
            var settingsUpdatedOn = pPackageSettings.SettingsUpdated;
            // Example: an entry updated 11.5 days ago gives TotalDays 11.5, which is over 10, so
            // it is stale; one updated exactly 10 days ago gives 10.0 and is kept. A timestamp in
            // the future gives a negative span and is never stale.
            var differenceFromNow = DateTime.Now.Subtract(settingsUpdatedOn);

            return (differenceFromNow.TotalDays > SEND_OPTIONS_LIFETIME_IN_DAYS);
        }

        private List<string> GetSendOptionsGuidsFromDraftItems()
        {
            List<string> sendOptionGuids = new List<string>();
            // Visits every Drafts folder the folder manager returns and every item in each one.
            using (var outlookFolders = _folderManager.GetAllFoldersOfType(OlDefaultFolders.olFolderDrafts).WithComCleanup())
            {
                foreach (var outlookFolder in outlookFolders.Resource.ComLinq<MAPIFolder>())
                {
                    foreach (var item in outlookFolder.Items.ComLinq<object>())
                    {
                        GetSendOptionsGuidFromEmail(item, sendOptionGuids);
                    }
                }
            }
            return sendOptionGuids;
        }

        /// <summary>
        /// Used only by the drafts walk: it appends to the list instead of returning a value, and
        /// skips non-MailItem items and empty id values.
        /// </summary>
        private void GetSendOptionsGuidFromEmail(object pItem, List<string> pGuids)
        {
            var guid = string.Empty;
            if (pItem is MailItem)
            {
                using (var mailItem = ((MailItem)pItem).WithComCleanup())
                {
                    // The COM mail item is wrapped as an IEmail so that the same property helpers
                    // used by the public methods can read the id.
                    var email = _entityFactory.CreateEmail(mailItem.Resource);
                    if (email.Properties.HasProperty(Properties.SendOptionsGuidTag))
                    {
                        if (!string.IsNullOrEmpty((guid = email.Properties.GetPropertyValue(Properties.SendOptionsGuidTag))))
                        {
                            Logger.Log.Info($"Obtained send options guid {guid} from email with subject {mailItem.Resource.Subject}");
                            pGuids.Add(guid);
                        }
                    }
                }
            }
        }

        #endregion Private Methods

        #region Serialization

        public void Serialize()
        {
            try
            {
                lock (_settingsMap)
                {
                    // FileMode.Create overwrites any earlier file. FileShare.None blocks other
                    // readers during the write, and the lock keeps the map from changing
                    // mid-write.
                    using (var outputStream = new FileStream(_serializationPath,
                        FileMode.Create, FileAccess.ReadWrite, FileShare.None, SERIALIZATION_BUFFER_SIZE, false))
                    {
                        var xmlSerializer = new XmlSerializer(typeof (SerializableDictionary<string, PackageSettings>));
                        var xmlWriter = new XmlTextWriter(outputStream, Encoding.UTF8);
                        xmlSerializer.Serialize(xmlWriter, _settingsMap);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the in-memory map is untouched, so a later Serialize
                // call writes it again.
                Logger.Log.Error($"Serializing send options map", ex);
            }
        }

        private static void Deserialize()
        {
            try
            {
                lock (_settingsMap)
                {
                    // With no file there is nothing to load, and the empty map from the static
                    // constructor remains.
                    if (File.Exists(_serializationPath))
                    {
                        using (var inputStream = new FileStream(_serializationPath,
                            FileMode.Open, FileAccess.Read, FileShare.Read, SERIALIZATION_BUFFER_SIZE, false))
                        {
                            var xmlSerializer = new XmlSerializer(typeof (SerializableDictionary<string, PackageSettings>));
                            // The field is replaced only after a complete successful parse; an
                            // exception leaves the earlier map in place and is logged below.
                            _settingsMap = (SerializableDictionary<string, PackageSettings>) xmlSerializer.Deserialize(inputStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error($"Deserializing send options map", ex);
            }
        }

        #endregion Serialization
    }
}
