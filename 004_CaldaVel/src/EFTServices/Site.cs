/*
 * Wraps one site on an EFT server through the SFTPCOMINTERFACELib COM types. The site is found by
 * name or by numeric ID, and a non-empty name always takes precedence. Almost every public method
 * follows the same pattern: Connect, call LoadInterface to put the site's ISite on the shared
 * Connection, make one ISite call, then Close in a finally block so the connection is released
 * even when the COM call throws. When the site cannot be loaded, most operations do nothing and
 * return their default value. Two static isOn helpers test permission characters in mask strings
 * without contacting the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using SFTPCOMINTERFACELib;
using System.Configuration;
using System.DirectoryServices;



namespace CaldaVel.EFTServices
{
    public partial class Site : Base, IEFTObject
    {
        /// <summary>
        /// Backing value for Url; a configured service URL overwrites it on every read.
        /// </summary>
        private string _url;
        /// <summary>
        /// Only the int constructor sets this. A site built from a name keeps 0, and LoadInterface
        /// never uses it because Name is checked first.
        /// </summary>
        private int _ID;

        public int ID
        {
            get
            {
                return _ID;
            }
        }
        public string Name { get; set; }
        public string RootFolder { get; set; }
        public AuthenticationManagerIdentifierTypes AuthenticationManagerIdentifier { get; set; }
        public IAuthenticationManagerDatabaseConfiguration AuthenticationManagerDatabaseConfiguration { get; set; }
        public int HomeIP { get; set; }
        public int[] Ports { get; set; }
        public bool isHomeFolderCreated { get; set; }
        public bool isFullPermGranted { get; set; }
        public bool isAutoStart { get; set; }
        public SiteStatus State { get; set; }
        public string Url
        {
            // When the app setting EFTWebService_URL exists, it replaces any assigned value and is
            // stored in _url, so a setter call has no visible effect. Otherwise the last assigned
            // value, or null, is returned.
            get
            {
                if (System.Configuration.ConfigurationManager.AppSettings["EFTWebService_URL"] != null)
                    _url = System.Configuration.ConfigurationManager.AppSettings["EFTWebService_URL"];
                return _url;
            }
            set
            {
                _url = value;
            }

        }


        //search for the site based on ID
        public Site(int ID)
        {
            // Name stays null here, so LoadInterface resolves the site through GetISiteByID.
            this._ID = ID;
            // Both constructors set this inherited flag the same way.
            this.useConfigurationFile = true;

        }

        //search for the site based on name
        public Site(string SiteName)
        {
            // A non-empty name makes LoadInterface check SiteExist and then call GetISite by name.
            this.Name = SiteName;
            this.useConfigurationFile = true;

        }


        /// <summary>
        /// Get a list of all the Users within the EFT site
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllUserNames()
        {

            Trace.TraceInformation("START-> GetAllUserNames from EFT Server");

            // Stays empty if the site cannot be loaded, so an empty result can mean either no
            // users or no site.
            List<string> EftUsers = new List<string>();

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // GetUsers returns a COM value that is cast to object[]. Each element goes
                    // through Convert.ToString, so a null element becomes an empty string. A value
                    // that is not an object array throws InvalidCastException, which propagates
                    // after Close runs.
                    EftUsers = new List<string>(Array.ConvertAll((object[])this.Connection.ISite.GetUsers(), value => Convert.ToString(value)));
                }
            }
            finally
            {
                // Runs whether the COM call succeeds or throws; exceptions are not caught here and
                // reach the caller.
                this.Close();
            }

            return EftUsers;
        }


        /// <summary>
        /// Get a list of all the user settings templates within the EFT site
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllUserSettingsTemplateNames()
        {

            Trace.TraceInformation("START-> GetAllUserSettingsTemplatedNames from EFT Server");

            List<string> UserSettingsTemplate = new List<string>();

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // Same conversion as GetAllUserNames, applied to the settings level names the
                    // site returns.
                    UserSettingsTemplate = new List<string>(Array.ConvertAll((object[])this.Connection.ISite.GetSettingsLevels(), value => Convert.ToString(value)));
                }
            }
            finally
            {
                this.Close();
            }

            return UserSettingsTemplate;
        }
        /// <summary>
        /// Create the Complex Password for a specified user and using a specified settings template.  If the user doesn't have a password it will be created. 
        /// Else if they already have one then the password will be regenterated and the old one overwritted also it will return the updated password.
        /// </summary>
        /// <param name="Username">Username to create it for</param>
        /// <param name="SettingsLevel">The user setting template that will be used to create the password field format</param>
        /// <returns></returns>
        public string CreateComplexPassword(string Username, string SettingsLevel)
        {
            // Returned unchanged when the site fails to load.
            string newPassword = "";

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // Null arguments become empty strings before they reach the COM call.
                    newPassword = this.Connection.ISite.CreateComplexPasswordEx(Username ?? "", SettingsLevel ?? "");
                }
            }
            finally
            {
                this.Close();
            }
            return newPassword;
        }
        public void CreateVirtualFolder(string FolderName, string TargetPath)
        {

            this.Connect();

            try
            {
                // If the site does not load, no folder is created and no error is raised; the void
                // operations below behave the same way.
                if (LoadInterface())
                {
                    this.Connection.ISite.CreateVirtualFolder(FolderName, TargetPath, true);
                }
            }
            finally
            {
                this.Close();
            }

        }

        /// <summary>
        /// If the site does not load on the first try, server settings are refreshed and the load
        /// is retried once. If neither load succeeded, false is returned; otherwise the loaded site
        /// validates the password.
        /// </summary>
        public bool ValidatePassword(string username, string Password)
        {
            bool valid = false;

            Trace.TraceInformation("START-> ValidatePassword");
            Trace.Indent();

            this.Connect();

            try
            {
                if (!LoadInterface())
                {
                    // The server settings are refreshed only after a failed first load, and the
                    // second LoadInterface result decides whether to continue.
                    this.Connection.IServer.RefreshSettings();
                    if (!LoadInterface())
                        return false;
                }

                // This runs only after a load succeeds; a site identified by Name is looked up by
                // Name, otherwise the interface loaded by ID is used.
                if (!String.IsNullOrEmpty(this.Name))
                    this.Connection.ISite = this.Connection.GetISite(this.Name);
                // Any exception from the COM call propagates to the caller rather than turning
                // into false.
                valid = this.Connection.ISite.ValidatePassword(username, Password);
            }

            finally
            {
                this.Close();
                // Unindent sits in finally, so trace indentation is restored on the early return
                // false path as well.
                Trace.Unindent();
                Trace.TraceInformation("END-> ValidatePassword");
            }

            return valid;
        }
        public void CreateUserSetting(string UserSettingTemplateName, string Description)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // The third argument is always passed as false for templates created here.
                    this.Connection.ISite.CreateSettingsLevel(UserSettingTemplateName, Description, false);
                }
            }
            finally
            {
                this.Close();
            }
        }

        public void DeleteUserSetting(string UserSettingTemplateName)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.ISite.RemoveSettingsLevel(UserSettingTemplateName);
                }
            }
            finally
            {
                this.Close();
            }
        }

        public void RenameUserSetting(string oldName, string newName)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.ISite.RenameSettingsLevel(oldName, newName);
                }
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// Makes the same ISite.MoveUserToSettingsLevel call as MoveUserToSettingsLevel further
        /// below.
        /// </summary>
        public void MoveUsertoUserSettingLevel(string username, string newUserSettingLevel)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.ISite.MoveUserToSettingsLevel(username, newUserSettingLevel);
                }
            }
            finally
            {
                this.Close();
            }

        }

        public void SetHomeFolder(string username, string HomeFolder)
        {
            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // The user's settings object is kept on the shared Connection.IUserSetting and
                    // stays there after the method returns. The home folder is then set on that
                    // object.
                    this.Connection.IUserSetting = this.Connection.ISite.GetUserSettings(username);
                    this.Connection.IUserSetting.SetHomeDirString(HomeFolder);
                }
            }
            finally
            {
                this.Close();
            }
        }


        public string GetHomeFolder(string username)
        {
            // Returned as an empty string when the site fails to load.
            string home = "";


            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.IUserSetting = this.Connection.ISite.GetUserSettings(username);
                    home = this.Connection.IUserSetting.GetHomeDirString();
                }
            }
            finally
            {
                this.Close();
            }

            return home;
        }
        /// <summary>
        /// Change the password for a specified user in EFT
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="NewPassword"></param>
        public void ChangeUserPassword(string userName, string NewPassword)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // The third argument is always passed as 0.
                    this.Connection.ISite.ChangeUserPassword(userName, NewPassword, 0);
                }
            }
            finally
            {
                this.Close();
            }

        }
        /// <summary>
        /// Using the user name and the new user settings name sets the one passed in with the settings mode.
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="NewUserSettingLevel">New user groups name</param>
        public void MoveUserToSettingsLevel(string userName, string NewUserSettingLevel)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.ISite.MoveUserToSettingsLevel(userName, NewUserSettingLevel);
                }
            }
            finally
            {
                this.Close();
            }

        }
        /// <summary>
        /// Adding user to permission Group
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="Group"></param>
        public void AddUserToPermissionGroup(string userName, string Group)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.ISite.AddUserToPermissionGroup(userName, Group);

                }
            }
            finally
            {
                this.Close();
            }

        }
        /// <summary>
        /// Removing user from permission Group
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="Group"></param>
        public void RemoveUserFromPermissionGroup(string userName, string Group)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.ISite.RemoveUserFromPermissionGroup(userName, Group);
                }
            }
            finally
            {
                this.Close();
            }

        }

        /// <summary>
        /// Add a PermissionSet to a single user or group
        /// </summary>
        /// <param name="newPermissionSet">Permissions to apply</param>
        /// <param name="RemoveOtherPermissions">Whether other permissions are removed</param>
        public void SetPermissions(PermissionSet newPermissionSet, bool RemoveOtherPermissions)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // The server builds a blank permission for the given folder and client. Only
                    // the eleven Dir and File flags are then copied from newPermissionSet, while
                    // IsGroup, IsInherited and InheritedFrom are not used. A null newPermissionSet
                    // throws NullReferenceException here.
                    IPermission permission = this.Connection.ISite.GetBlankPermission(newPermissionSet.Folder, newPermissionSet.Client);


                    permission.FileUpload = newPermissionSet.FileUpload;
                    permission.FileDownload = newPermissionSet.FileDownload;
                    permission.FileRename = newPermissionSet.FileRename;
                    permission.FileDelete = newPermissionSet.FileDelete;
                    permission.FileAppend = newPermissionSet.FileAppend;
                    permission.DirCreate = newPermissionSet.DirCreate;
                    permission.DirDelete = newPermissionSet.DirDelete;
                    permission.DirList = newPermissionSet.DirList;
                    permission.DirShowHidden = newPermissionSet.DirShowHidden;
                    permission.DirShowInList = newPermissionSet.DirShowInList;
                    permission.DirShowReadOnly = newPermissionSet.DirShowReadOnly;

                    // SetPermission takes the Permission type, so the interface is cast to it;
                    // RemoveOtherPermissions is passed through unchanged.
                    this.Connection.ISite.SetPermission((Permission)permission, RemoveOtherPermissions);
                }
            }
            finally
            {
                this.Close();
            }
        }
        /// <summary>
        /// Creating a Group
        /// </summary>
        /// <param name="Group">Group Name</param>
        public void CreateGroup(string Group)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // Creates the group only; members are added separately through
                    // AddUserToPermissionGroup.
                    this.Connection.ISite.CreatePermissionGroup(Group);
                }
            }
            finally
            {
                this.Close();
            }
        }
        public string GetPhysicalPath(string VirtualFolder)
        {
            // Empty string when the site fails to load.
            string folder = "";


            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    folder = this.Connection.ISite.GetPhysicalPath(VirtualFolder);
                }
            }
            finally
            {
                this.Close();
            }
            return folder;
        }
        public bool doesFolderExist(string VirtualFolder)
        {
            // Also stays false when the site cannot be loaded, not only when the folder is absent.
            bool found = false;


            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    try
                    {
                        // The folder list is discarded; only whether the call throws matters.
                        this.Connection.ISite.GetFolderList(VirtualFolder);
                        found = true;
                    }
                    catch (Exception ex)
                    {
                        // Only an exception whose message equals this text exactly means the
                        // folder is absent; any other exception is rethrown.
                        if (ex.Message == "Failed to find specified folder in VFS")
                            found = false;
                        else throw ex;
                    }
                }
            }
            finally
            {
                this.Close();
            }
            return found;
        }

        /// <summary>
        /// Removing a Virtual Folder
        /// </summary>
        /// <param name="VirtualFolder">Virtual Folder</param>
        public void RemoveFolder(string VirtualFolder)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.ISite.RemoveFolder(VirtualFolder);
                }
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// Creating a physical folder
        /// </summary>
        /// <param name="Folder">folder</param>
        public void CreatePhysicalFolder(string Folder)
        {

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    this.Connection.ISite.CreatePhysicalFolder(Folder);
                }
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// Check to see if a user exist
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        public bool UserNameExist(string UserName)
        {
            Trace.WriteLine("START-> UserNameExist()", "3");

            // Stays false when the site cannot be loaded.
            bool exists = false;

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // GetUserSettings serves as the existence test because it throws for an
                    // unknown name. On success, the settings object stays on
                    // Connection.IUserSetting.
                    this.Connection.IUserSetting = this.Connection.ISite.GetUserSettings(UserName);
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                // Default text for the not-found error; a non-empty doesUserExistExMessage app
                // setting replaces it. Matching uses Contains, so the message only needs to
                // include this text, unlike the exact comparison in doesFolderExist. Because the
                // try also wraps LoadInterface, an exception there carrying the same text also
                // yields false.
                string errEx = "Could not find the specified user/group in the permissions tree";
                if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["doesUserExistExMessage"]))
                    errEx = System.Configuration.ConfigurationManager.AppSettings["doesUserExistExMessage"];
                if (ex.Message.Contains(errEx))
                    exists = false;
                else
                    throw ex;

            }
            finally
            {
                this.Close();
                Trace.TraceInformation("END-> UserNameExist()", "3");
            }

            return exists;
        }

        /// <summary>
        /// Checking to see if the permission is on for a single permission
        /// </summary>
        /// <param name="mask">permission string</param>
        /// <param name="permission">Permission to test</param>
        /// <returns></returns>
        public static bool isOn(ref string mask, PermissionsTypes permission)
        {
            if (mask[(int)permission] != '1')
                return false;

            return true;
        }


        public static bool isOn(ref string mask, ref string mask2, PermissionOperatorTypes PermissionOperator, PermissionsTypes permission)
        {
            bool _isOn = false;
            bool onInMask = Site.isOn(ref mask, permission);
            bool onInMask2 = Site.isOn(ref mask2, permission);

            // Each operator combines the two single-mask results. For example, on in mask and off
            // in mask2 gives OR true, AND false, NAND true, NOR false and XOR true. An operator
            // value not listed here leaves the result false.
            switch (PermissionOperator)
            {
                case PermissionOperatorTypes.OR:
                    _isOn = onInMask | onInMask2;
                    break;
                case PermissionOperatorTypes.AND:
                    _isOn = onInMask & onInMask2;
                    break;
                case PermissionOperatorTypes.NAND:
                    _isOn = !(onInMask & onInMask2);
                    break;
                case PermissionOperatorTypes.NOR:
                    _isOn = !(onInMask | onInMask2);
                    break;
                case PermissionOperatorTypes.XOR:
                    _isOn = (onInMask ^ onInMask2);
                    break;

            }
            return _isOn;


        }





        /// <summary>
        /// Load all the general info
        /// </summary>
        public void LoadGeneralSettings()
        {
            Trace.TraceInformation("START-> LoadGeneralSettings from EFT Server");
            Trace.Indent();

            this.Connect();

            try
            {
                if (LoadInterface())
                {
                    // The root folder and the authentication manager are read while the site
                    // interface is loaded. The manager ID integer is cast directly to
                    // AuthenticationManagerIdentifierTypes without a range check.
                    RootFolder = this.Connection.ISite.GetRootFolder();
                    AuthenticationManagerIdentifier = (AuthenticationManagerIdentifierTypes)this.Connection.ISite.GetAuthManagerID();

                    // LoadConnectionSettings runs inside the same try, so Close still runs if it
                    // fails.
                    LoadConnectionSettings();
                }
                else
                {
                    // Here a site that cannot be loaded becomes an exception, unlike the other
                    // operations, which return defaults.
                    throw new ApplicationException("User not found");
                }
            }
            finally
            {
                this.Close();
            }

            Trace.Unindent();
            Trace.TraceInformation("END-> LoadGeneralSettings from EFT Server");
        }

        /// <summary>
        /// Load an Interface to that site
        /// </summary>
        private bool LoadInterface()
        {
            // Opens its own Connect and Close pair, so each caller's pair surrounds a nested one.
            bool rValue = false;

            this.Connect();

            try
            {

                if (!String.IsNullOrEmpty(Name))
                {
                    // When the name is unknown, ISite is left untouched and false is returned.
                    if (this.Connection.SiteExist(this.Name))
                    {

                        this.Connection.ISite = this.Connection.GetISite(Name);
                        rValue = (this.Connection.ISite != null);
                    }
                }
                else
                {
                    // Any exception from the ID lookup is swallowed. The result then depends only
                    // on whether ISite is non-null, which may be a value left from an earlier call
                    // on the same Connection.
                    try
                    {
                        this.Connection.ISite = this.Connection.GetISiteByID(this._ID);
                    }
                    catch (Exception) { }
                    rValue = (this.Connection.ISite != null);
                }
            }
            finally
            {
                this.Close();
            }

            return rValue;
        }

        /// <summary>
        /// Check to see if a site exist
        /// </summary>
        /// <returns></returns>
        public bool Exist()
        {
            // A load failure returns false, while an exception from SiteExist or GetISite
            // propagates.
            return LoadInterface();
        }

        /// <summary>
        /// Load all the parameters for a site
        /// </summary>
        public void Load()
        {
            Trace.TraceInformation("START-> Load from EFT Server");
            Trace.Indent();

            // Loads only the general settings, so it throws ApplicationException when the site
            // cannot be loaded.
            LoadGeneralSettings();

            Trace.Unindent();
            Trace.TraceInformation("END-> Load from EFT Server");
        }

    }
}
