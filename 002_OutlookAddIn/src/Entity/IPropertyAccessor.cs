/*
 * Sets, reads and removes a property on any object by schema name, with values typed as object so
 * any property type fits.
 */
using Redemption;

namespace OutlookAddIn.Entity
{
    public interface IPropertyAccessor
    {
        void SetProperty(object pObject, string pSchemaName, object pValue);

        object GetProperty(object pObject, string pSchemaName);

        void RemoveProperty(object pObject, string pSchemaName);
    }
}
