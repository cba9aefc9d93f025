/*
 * Works on the body of an email given through SetEmail: reads its format and text, alters it for a
 * package, and fills template variables.
 */
namespace OutlookAddIn.Entity
{
    using System;

    using Microsoft.Office.Interop.Outlook;


    public interface IBody
    {
        void SetEmail(IEmail pEmail);
        OlBodyFormat GetFormat();
        String GetBody();
        void AlterBody(IPackage pPackage, string pEmailAddress, bool pTreatAsSentItem);
        String ReplaceTemplateVariables(IPackage pPackage, String pTemplate, String pEmailAddress, Boolean pTreatAsSentItem, Boolean pIsHtmlTemplate);
    }
}
