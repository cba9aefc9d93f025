/*
 * Gets Outlook folders by default-folder type, in one store or as an array, and looks up an email
 * by store and package GUID.
 */
namespace OutlookAddIn.Entity
{
    using System;

    using Microsoft.Office.Interop.Outlook;

    public interface IFolderManager
    {
        bool GetCorrespondingEmailFromFolder(ref MailItem pMailItem, OlDefaultFolders pDefaultFolder, String pStoreId, String pPackageGuid);
        MAPIFolder GetFolderFromStore(OlDefaultFolders pDefaultFolder, String pStoreId);
        MAPIFolder[] GetAllFoldersOfType(OlDefaultFolders pDefaultFolder);
    }
}
