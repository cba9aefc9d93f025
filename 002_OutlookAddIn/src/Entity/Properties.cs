/*
 * Stores, reads and deletes named string properties on the Outlook mail item of an attached email,
 * and searches folders for items that carry them. SetEmail must run before any instance method,
 * since each one goes through _email.MailItem. Instance methods build a property path with
 * GetSchemaName and use a PropertyAccessor wrapped for COM cleanup, and every write or delete
 * saves the mail item at once. The static search methods build DASL @SQL filters from the same
 * namespace and name plus a type suffix. That is how a property set by CreateProperty can later be
 * matched by GetItemsWithProperty or FindByProperty.
 */
namespace OutlookAddIn.Entity
{
    using System;
    using Microsoft.Office.Interop.Outlook;
    using OutlookAddIn.Extensions;
    using OutlookAddIn.Log;

    public class Properties : IProperties
    {
        #region Fields

        /// <summary>
        /// These tag values are passed in as pPropertyName, and each becomes the last segment of
        /// the property path.
        /// </summary>
        public static readonly string DeferredDeliveryTag = "CaldavelDeferredDelivery";
        public static readonly string SendOptionsGuidTag = "CaldavelSendOptionsGUID";
        public static readonly string PackageGuidTag = "CaldavelPackageGUID";
        public static readonly string ProcessEmailTag = "CaldavelProcessEmail";
        public static readonly string IgnoreEmailTag = "CaldavelIgnoreEmail";
        public static readonly string IrmPermission = "CaldavelIrmPermission";
        public static readonly string IrmTemplateGuid = "CaldavelIrmTemplateGuid";
        public static readonly string EncryptOrSignTag = "CaldavelEncryptOrSign";
        public static readonly string GlobalEncryptOrSignTag = "CaldavelGlobalEncryptOrSign";
        /// <summary>
        /// Shared by GetSchemaName and both search filters, so properties written under one value
        /// of this namespace cannot be read or found under another.
        /// </summary>
        private const string CUSTOM_PROPERTY_NAMESPACE_GUID = "{29756B82-EAFE-4A6A-8235-E675E9C7206B}";
        /// <summary>
        /// Appended only in the search filters, after the property name. GetSchemaName leaves it
        /// off.
        /// </summary>
        private const string UNICODE_STRING_HEX_CODE = "0x0000001f";
        protected const string FILTER_NAMESPACE = "http://schemas.microsoft.com/mapi/string/";
        protected readonly object _missing = Type.Missing;
        /// <summary>
        /// Assigned by SetEmail. Every instance method reads MailItem from it, so it must be set
        /// first.
        /// </summary>
        protected IEmail _email;

        #endregion Fields

        #region Methods

        /// <inheritdoc />
        public void SetEmail(IEmail pEmail)
        {
            _email = pEmail;
        }

        /// <inheritdoc />
        public bool HasProperty(string pPropertyName)
        {
            // Any failure, including GetProperty throwing for a property the item does not have,
            // is logged at debug level and reported as false. False therefore covers both absence
            // and access errors.
            try
            {
                // The wrapper releases the COM accessor when the using block ends, including on
                // early return or exception.
                using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.PropertyAccessor> propertyAccessor = _email.MailItem.PropertyAccessor.WithComCleanup())
                {
                    string schemaName = GetSchemaName(pPropertyName);
                    object propertyValue = propertyAccessor.Resource.GetProperty(schemaName);
                    // A value of any type counts as present, not only a string.
                    if (propertyValue != null)
                    {
                        Logger.Log.Debug(string.Format("HasProperty returning true on property {0}", pPropertyName));
                        return true;
                    }

                    Logger.Log.Debug(string.Format("HasProperty returning false on property {0}", pPropertyName));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Debug(string.Format("Error getting property {0}", pPropertyName), ex);
            }

            return false;
        }

        /// <inheritdoc />
        public void CreateProperty(string pPropertyName, string pPropertyValue)
        {
            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.PropertyAccessor> propertyAccessor = _email.MailItem.PropertyAccessor.WithComCleanup())
            {
                string schemaName = GetSchemaName(pPropertyName);
                // There is no existence check, so an existing value is overwritten.
                propertyAccessor.Resource.SetProperty(schemaName, pPropertyValue);
                // Saved immediately so the new property persists on the stored item, not just the
                // in-memory one.
                _email.MailItem.Save();
                Logger.Log.Debug(string.Format("Created property {0} with value \"{1}\"", pPropertyName, pPropertyValue));
            }
        }

        /// <inheritdoc />
        public void RemoveProperty(string pPropertyName)
        {
            // HasProperty opens its own accessor. When the property is absent, nothing is deleted
            // and the item is not saved.
            if (!HasProperty(pPropertyName))
            {
                Logger.Log.Debug(string.Format("RemoveProperty property {0} was not found", pPropertyName));
                return;
            }

            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.PropertyAccessor> propertyAccessor = _email.MailItem.PropertyAccessor.WithComCleanup())
            {
                string schemaName = GetSchemaName(pPropertyName);
                propertyAccessor.Resource.DeleteProperty(schemaName);
                _email.MailItem.Save();
                Logger.Log.Debug(string.Format("RemoveProperty removed property {0}", pPropertyName));
            }
        }

        /// <inheritdoc />
        public string GetPropertyValue(string pPropertyName)
        {
            string result = null;
            // Null is returned both when the property is absent and when HasProperty hit an error.
            if (!HasProperty(pPropertyName))
            {
                Logger.Log.Debug(string.Format("GetPropertyValue property {0} was not found", pPropertyName));
                return result;
            }

            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.PropertyAccessor> propertyAccessor = _email.MailItem.PropertyAccessor.WithComCleanup())
            {
                string schemaName = GetSchemaName(pPropertyName);
                // The as-cast yields null for a value that is not a string, so a present
                // non-string property also returns null.
                result = propertyAccessor.Resource.GetProperty(schemaName) as string;

                if (result != null)
                {
                    Logger.Log.Debug(string.Format("GetPropertyValue found property {0} with value \"{1}\"", pPropertyName, result));
                }
                else
                {
                    Logger.Log.Debug(string.Format("GetPropertyValue did not find property {0}", pPropertyName));
                }
            }

            return result;
        }

        /// <summary>
        /// Get items with the supplied property.
        /// </summary>
        /// <param name="pFolder">Folder to search.</param>
        /// <param name="pPropertyName">Property name.</param>
        public static Items GetItemsWithProperty(MAPIFolder pFolder, string pPropertyName)
        {
            Items foundItems;
            string uniCodeTypeHexCode = "/" + UNICODE_STRING_HEX_CODE;

            // For a name N the filter reads @SQL=NOT("<mapi string namespace><namespace
            // GUID>/N/<type suffix>" IS NULL), i.e. every item where the property has any value.
            string restriction = string.Format("@SQL=NOT(\"{0}/{1}\" IS NULL)", FILTER_NAMESPACE + GetPropertyNamespace(), pPropertyName + uniCodeTypeHexCode);

            using (var searchFolder = pFolder.Items.WithComCleanup())
            {
                // Restrict returns a new Items collection outside the wrapper. Only the folder's
                // Items is released here, and the caller owns the returned collection.
                foundItems = searchFolder.Resource.Restrict(restriction);
                Logger.Log.Debug(string.Format("GetItemsWithProperty found {0} items with property {1}", foundItems.Count, pPropertyName));
                return foundItems;
            }
        }

        /// <summary>
        /// Find item by property value.
        /// </summary>
        /// <param name="pFolder">Folder to search.</param>
        /// <param name="pPropertyName">Property name.</param>
        /// <param name="pPropertyValue">Property value.</param>
        /// <param name="pMailItem">Resulting mail item.</param>
        public static bool FindByProperty(MAPIFolder pFolder, string pPropertyName, string pPropertyValue, ref MailItem pMailItem)
        {
            // Cleared first so the ref argument is null on every path that finds nothing.
            pMailItem = null;

            string uniCodeTypeHexCode = "/" + UNICODE_STRING_HEX_CODE;
            // Single quotes are doubled for the SQL string literal, e.g. O'Neil becomes O''Neil. A
            // null value searches for an empty string.
            string escapedValue = (pPropertyValue ?? string.Empty).Replace("'", "''");

            string restriction = string.Format("@SQL=\"{0}/{1}\" = '{2}'", FILTER_NAMESPACE + GetPropertyNamespace(), pPropertyName + uniCodeTypeHexCode, escapedValue);

            using (ComObjectWrapper<Items> foundItems = pFolder.Items.WithComCleanup())
            {
                // On an empty folder Find is skipped, leaving pMailItem null and the result false.
                if (foundItems.Resource.Count > 0)
                {
                    // Find returns only the first match. A match that is not a MailItem also
                    // yields null through the as-cast.
                    pMailItem = foundItems.Resource.Find(restriction) as MailItem;

                    if (pMailItem != null)
                    {
                        Logger.Log.Debug(string.Format("FindByProperty found item with property {0} having value \"{1}\"", pPropertyName, pPropertyValue));
                    }
                    else
                    {
                        Logger.Log.Debug(string.Format("FindByProperty did not find item with property {0} having value \"{1}\"", pPropertyName, pPropertyValue));
                    }
                }
            }

            return pMailItem != null;
        }

        protected static string GetPropertyNamespace()
        {
            return CUSTOM_PROPERTY_NAMESPACE_GUID;
        }

        private string GetSchemaName(string pPropertyName)
        {
            // Builds the same path the search filters use, minus the type suffix, e.g. the mapi
            // string namespace, then the namespace GUID, then "/CaldavelProcessEmail". Reading,
            // writing and searching must agree on this path or tagged items will not be found.
            return string.Format("{0}{1}/{2}", FILTER_NAMESPACE, GetPropertyNamespace(), pPropertyName);
        }

        #endregion Methods
    }
}
