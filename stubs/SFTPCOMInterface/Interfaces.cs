// Stand-in for the file-transfer server's COM administration API (SFTPCOMINTERFACELib), which
// cannot be had here. It declares only the members that 004_CaldaVel calls; the in-memory server
// behind them is in Server.cs, Site.cs and ClientSettings.cs beside this file.
using System;

namespace SFTPCOMINTERFACELib
{
    /// <summary>
    /// A setting's value: false, true, or taken from the settings level above.
    /// </summary>
    public enum SFTPAdvBool
    {
        abFalse,
        abTrue,
        abInherited
    }

    public interface ICIServer
    {
        bool EnableARM { get; set; }
        void Connect(string pHost, int pPort, string pUsername, string pPassword);
        void Close();
        void RefreshSettings();
        CISites Sites();
        CIAudit Auditor();
    }

    public interface ICISites
    {
        int Count();
        object Item(int pIndex);
        CISite SiteByID(int pID);
    }

    public interface CISites : ICISites
    {
    }

    public interface ICISite
    {
        string Name { get; }
        object GetUsers();
        object GetSettingsLevels();
        object GetSettingsLevelUsers(string pLevel);
        string CreateComplexPasswordEx(string pUser, string pLevel);
        bool ValidatePassword(string pUser, string pPassword);
        void ChangeUserPassword(string pUser, string pPassword, int pPasswordType);
        void CreateUserEx(string pUser, string pPassword, int pPasswordType, string pDescription, string pFullName, bool pReserved1, bool pReserved2, string pLevel, SFTPAdvBool pHomeDir);
        void RemoveUser(string pUser);
        ICIClientSettings GetUserSettings(string pUser);
        void CreateSettingsLevel(string pLevel, string pDescription, bool pReserved);
        void RemoveSettingsLevel(string pLevel);
        void RenameSettingsLevel(string pOldName, string pNewName);
        void MoveUserToSettingsLevel(string pUser, string pLevel);
        ICIClientSettings GetSettingsLevelSettings(string pLevel);
        void CreatePermissionGroup(string pGroup);
        void AddUserToPermissionGroup(string pUser, string pGroup);
        void RemoveUserFromPermissionGroup(string pUser, string pGroup);
        Permission GetBlankPermission(string pFolder, string pClient);
        void SetPermission(Permission pPermission, bool pRemoveOthers);
        void CreateVirtualFolder(string pFolder, string pTargetPath, bool pReserved);
        void CreatePhysicalFolder(string pFolder);
        void RemoveFolder(string pFolder);
        object GetFolderList(string pFolder);
        string GetPhysicalPath(string pFolder);
        string GetRootFolder();
        int GetAuthManagerID();
    }

    public interface CISite : ICISite
    {
    }

    /// <summary>
    /// Settings of a user or of a settings level. Every out argument is a boxed bool telling
    /// whether the value came from the level above; the expiration date is a boxed DateTime.
    /// </summary>
    public interface ICIClientSettings
    {
        string FullName { get; set; }
        string Email { get; set; }
        string Custom1 { get; set; }
        string Custom2 { get; set; }
        string Custom3 { get; set; }
        string GetDescription();
        void SetDescription(string pDescription);
        bool GetExpirationDate(out object pDate);
        void SetExpirationDate(ref object pDate, bool pCanExpire);
        bool GetEnableAccount(out object pInherited);
        void SetEnableAccount(SFTPAdvBool pValue);
        bool GetHomeDirIsRoot(out object pInherited);
        void SetHomeDirIsRoot(SFTPAdvBool pValue);
        bool GetHomeDir(out object pInherited);
        void SetHomeDir(SFTPAdvBool pValue);
        string GetHomeDirString();
        void SetHomeDirString(string pFolder);
        bool GetClearHTTP(out object pInherited);
        void SetClearHTTP(SFTPAdvBool pValue);
        bool GetHTTPS(out object pInherited);
        void SetHTTPS(SFTPAdvBool pValue);
        bool GetClearFTP(out object pInherited);
        void SetClearFTP(SFTPAdvBool pValue);
        bool GetFTPS(out object pInherited);
        void SetFTPS(SFTPAdvBool pValue);
        bool GetSFTP(out object pInherited);
        void SetSFTP(SFTPAdvBool pValue);
        bool GetAppletEnabled(out object pInherited);
        void SetAppletEnabled(SFTPAdvBool pValue);
        bool GetChangePwd(out object pInherited);
        void SetChangePwd(SFTPAdvBool pValue);
    }

    public interface ICIAudit
    {
        void AuditSATTransaction(string pFrom, string pSubject, string pBody, string pUser, string pPassword, string pSite, int pExpireDays, string pTransactionID, string pReserved1, string pReserved2);
        void AuditSATFile(string pFileName, long pFileSize, string pTransactionID);
        void AuditSATEmail(string pEmail, int pEmailType, string pTransactionID);
    }

    public interface CIAudit : ICIAudit
    {
    }

    /// <summary>
    /// One client's (user's or group's) rights on one folder.
    /// </summary>
    public interface IPermission
    {
        string Client { get; set; }
        string Folder { get; set; }
        bool FileUpload { get; set; }
        bool FileDownload { get; set; }
        bool FileRename { get; set; }
        bool FileDelete { get; set; }
        bool FileAppend { get; set; }
        bool DirCreate { get; set; }
        bool DirDelete { get; set; }
        bool DirList { get; set; }
        bool DirShowHidden { get; set; }
        bool DirShowInList { get; set; }
        bool DirShowReadOnly { get; set; }
    }

    public interface Permission : IPermission
    {
    }
}
