/*
 * Fills a template's variables for a package and address, as plain text or HTML.
 */
namespace OutlookAddIn.Entity
{
    public interface ITemplate
    {
        string ReplaceTemplateVariables(IPackage pPackage, string pTemplate, string pEmailAddress,
            bool pTreatAsSentItem, bool pIsHtmlTemplate);
    }
}
