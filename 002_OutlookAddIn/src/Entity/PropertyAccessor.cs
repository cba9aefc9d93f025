/*
 * Reads, sets and removes named Outlook properties on attachments and mail items through each
 * object's PropertyAccessor. Any other object type yields no accessor, so set and remove do
 * nothing and get returns null. Exceptions are caught and logged, at Error for set and remove and
 * at Debug for get.
 */
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Entity
{
    public class PropertyAccessor : IPropertyAccessor
    {
        public void SetProperty(object pObject, string pSchemaName, object pValue)
        {
            try
            {
                GetPropertyAccessor(pObject)?.SetProperty(pSchemaName, pValue);
            }
            catch (System.Exception e)
            {
                Log.Logger.Log.Error($"Setting property \"{pSchemaName}\" value", e);
            }
        }

        public object GetProperty(object pObject, string pSchemaName)
        {
            try
            {
                var propertyAccessor = GetPropertyAccessor(pObject);
                // Null comes back both for unsupported objects and when the read throws, so
                // callers cannot tell a missing property from a failure.
                return propertyAccessor?.GetProperty(pSchemaName);
            }
            catch (System.Exception e)
            {
                Log.Logger.Log.Debug($"Getting property \"{pSchemaName}\" value", e);
            }

            return null;
        }

        public void RemoveProperty(object pObject, string pSchemaName)
        {
            try
            {
                GetPropertyAccessor(pObject)?.DeleteProperty(pSchemaName);
            }
            catch (System.Exception e)
            {
                Log.Logger.Log.Error($"Removing property \"{pSchemaName}\" value", e);
            }
        }

        /// <summary>
        /// Only Attachment and MailItem are recognised; anything else, including null, yields null.
        /// </summary>
        private _PropertyAccessor GetPropertyAccessor(object pObject)
        {
            _PropertyAccessor propertyAccessor = null;
            if (pObject is Attachment) { propertyAccessor = (pObject as Attachment).PropertyAccessor; }
            else if (pObject is MailItem) { propertyAccessor = (pObject as MailItem).PropertyAccessor; }
            return propertyAccessor;
        }
    }
}
