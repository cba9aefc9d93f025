/*
 * Exposes two string-returning members, Next and ToString, ToString being redeclared on the
 * interface.
 */
namespace OutlookAddIn.Entity
{
    public interface IAlias
    {
        string Next();
        string ToString();
    }
}
