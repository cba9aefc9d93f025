using System;
using SFTPCOMINTERFACELib;

namespace CaldaVel.EFTServices
{
    /// <summary>
    /// An object held on the server (site, user, settings template) that can be looked up and
    /// loaded.
    /// </summary>
    public interface IEFTObject
    {
        bool Exist();
        void Load();
        void LoadGeneralSettings();
        void LoadConnectionSettings();
    }

    /// <summary>
    /// Database settings of a site's authentication manager.
    /// </summary>
    public interface IAuthenticationManagerDatabaseConfiguration
    {
    }

    /// <summary>
    /// A user's allowed protocols, each with its inherited flag.
    /// </summary>
    [Serializable]
    public struct UserConnectionsSettingsData
    {
        public EFTAdvBool HTTP;
        public EFTAdvBool HTTPS;
        public EFTAdvBool FTP;
        public EFTAdvBool FTPS;
        public EFTAdvBool SFTP;
        public EFTAdvBool WTC;
    }

    /// <summary>
    /// A settings template's allowed protocols.
    /// </summary>
    public struct TemplateConnectionsSettingsData
    {
        public bool HTTP;
        public bool HTTPS;
        public bool FTP;
        public bool FTPS;
        public bool SFTP;
        public bool WTC;
    }

    /// <summary>
    /// A file sent with an ad hoc transfer.
    /// </summary>
    public struct EFTFileInfo
    {
        public string Filename;
        public long Size;
    }

    /// <summary>
    /// A server user offered in the smart e-mail boxes.
    /// </summary>
    public struct EFTUSERINFO
    {
        public string strUserName;
        public string strHomeFolder;
        public string FullName;
        public string Email;
    }

    public enum ServerStateTypes
    {
        Disconnected,
        Connected
    }

    public enum SiteStatus
    {
        Stopped,
        Running
    }

    /// <summary>
    /// Where a site keeps its users; the server reports it as an integer.
    /// </summary>
    public enum AuthenticationManagerIdentifierTypes
    {
        ServerDatabase,
        Windows,
        LDAP,
        Database
    }

    public enum PasswordType
    {
        Regular
    }

    /// <summary>
    /// The value is the index of the permission in an 11-character permission mask.
    /// </summary>
    public enum PermissionsTypes
    {
        FileUpload,
        FileDownload,
        FileRename,
        FileDelete,
        FileAppend,
        DirCreate,
        DirDelete,
        DirList,
        DirShowHidden,
        DirShowInList,
        DirShowReadOnly
    }

    /// <summary>
    /// How a permission of the default mask combines with the same one of the upload mask.
    /// </summary>
    public enum PermissionOperatorTypes
    {
        OR,
        AND,
        NAND,
        NOR,
        XOR
    }

    /// <summary>
    /// The kind of an audited e-mail address.
    /// </summary>
    public enum RecipientTypes
    {
        To,
        CC,
        Bcc
    }
}
