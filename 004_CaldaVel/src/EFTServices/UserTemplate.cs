/*
 * Reads, writes, creates and removes an EFT settings template (a settings level on a site) named
 * by SiteName and Name, through the COM interfaces held on the inherited Connection. Each public
 * operation calls Connect, resolves the site and template through LoadInterface, works on
 * Connection.IUserSettingTemplate or Connection.ISite, and calls Close in a finally block. Load
 * and Save run the general part first and the connection part second. The protocol flags are kept
 * in a private field between a load and a save. A missing template raises ApplicationException on
 * reads and deletes, while either save creates it first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CaldaVel.EFTAdhoc;
using SFTPCOMINTERFACELib;

namespace CaldaVel.EFTServices
{
    public class UserTemplate : ClientSettings, IEFTObject
    {
        #region field
        /// <summary>
        /// Holds the six protocol flags between LoadConnectionSettings and SaveConnectionSettings;
        /// it is filled field by field and never exposed.
        /// </summary>
        private TemplateConnectionsSettingsData ConnectionsSettings;
        #endregion

        #region Instantiation
        public string Name { get; set; }
        public bool IsEnable { get; set; }
        public bool IsHomeFolderRoot { get; set; }
        public bool HasHomeFolder { get; set; }
        public bool AllowChangePassword { get; set; }
        public UserTemplate(string SiteName, string Name)
        {
            // Description starts empty rather than null, so a save writes an empty description
            // unless one is set; HomeFolder also starts empty, which SaveGeneralSettings skips.
            this.SiteName = SiteName;
            this.Name = Name;
            base.useConfigurationFile = true;
            this.Description = "";
            this.HomeFolder = "";
        }
        #endregion

        #region Helpers
        private bool LoadInterface()
        {
            Connect();
            try
            {

                // Returns true when the template exists, leaving Connection.ISite and
                // Connection.IUserSettingTemplate set. A missing site throws an Exception that
                // names it, and that Exception is not turned into false.
                if (!this.Connection.SiteExist(this.SiteName))
                    throw new Exception("EFT Site ['" + this.SiteName + "'] not found.");

                Connection.ISite = Connection.GetISite(this.SiteName);
                Connection.IUserSettingTemplate = Connection.GetISettingsTemplate(this.Name);
                return (Connection.IUserSettingTemplate != null) ? true : false;
            }
            catch (Exception ex)
            {
                // Only this exact message text maps to false; any other error is rethrown to the
                // caller.
                if (ex.Message == @"Could not find the specified user/group in the permissions tree")
                {
                    return false;
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // Close runs whether the lookup succeeded, failed or threw.
                Close();
            }

        }

        #endregion

        #region Interface Method
        public void LoadGeneralSettings()
        {

            Trace.TraceInformation(@"START-> LoadGeneralSettings from EFT Server");
            Trace.Indent();
            Connect();
            try
            {
                if (LoadInterface())
                {
                    // The out argument of each getter is ignored; only the returned value is kept.
                    this.Description = Connection.IUserSettingTemplate.GetDescription();
                    object arg;
                    this.IsEnable = Connection.IUserSettingTemplate.GetEnableAccount(out arg);
                    this.HasHomeFolder = Connection.IUserSettingTemplate.GetHomeDir(out arg);
                    this.HomeFolder = Connection.IUserSettingTemplate.GetHomeDirString();
                    this.IsHomeFolderRoot = Connection.IUserSettingTemplate.GetHomeDirIsRoot(out arg);
                    this.AllowChangePassword = Connection.IUserSettingTemplate.GetChangePwd(out arg);
                    //load Connection Setting
                    this.LoadConnectionSettings();
                }
                else
                {
                    // A template missing on the server makes the read fail with this message
                    // instead of returning empty values.
                    throw new ApplicationException(@"User not found");
                }
            }
            finally
            {
                Close();
            }

            Trace.Unindent();
            Trace.TraceInformation(@"END-> LoadGeneralSettings from EFT Server");


        }
        public void LoadConnectionSettings()
        {
            Trace.TraceInformation(@"START-> LoadConnectionSettings from EFT Server");
            Trace.Indent();

            Connect();
            try
            {
                if (LoadInterface())
                {
                    object inherited;

                    // Each flag is read from the template, and the inherited out value is
                    // discarded.
                    this.ConnectionsSettings.HTTP = Connection.IUserSettingTemplate.GetClearHTTP(out inherited);
                    this.ConnectionsSettings.HTTPS = Connection.IUserSettingTemplate.GetHTTPS(out inherited);
                    this.ConnectionsSettings.FTP = Connection.IUserSettingTemplate.GetClearFTP(out inherited);
                    this.ConnectionsSettings.FTPS = Connection.IUserSettingTemplate.GetFTPS(out inherited);
                    this.ConnectionsSettings.SFTP = Connection.IUserSettingTemplate.GetSFTP(out inherited);
                    this.ConnectionsSettings.WTC = Connection.IUserSettingTemplate.GetAppletEnabled(out inherited);

                }
                else
                {
                    throw new ApplicationException(@"User not found");
                }
            }
            finally
            {

                Close();
            }
            Trace.Unindent();
            Trace.TraceInformation(@"END-> LoadConnectionSettings from  EFT Server");
        }
        public void SaveGeneralSettings()
        {
            Trace.TraceInformation(@"START-> Save GeneralSettings");
            Trace.Indent();
            Connect();
            try
            {
                if (LoadInterface())
                {
                    // An existing template keeps its current description when Description is null.
                    if (this.Description != null)
                        Connection.IUserSettingTemplate.SetDescription(this.Description);
                    
                }
                else
                {
                    // A missing template is created on the site with Name and Description.
                    // LoadInterface then runs again so that Connection.IUserSettingTemplate refers
                    // to the new template before the setters below.
                    Connection.ISite.CreateSettingsLevel(this.Name, this.Description, false);
                    LoadInterface();
                }

                // Each bool property is written as SFTPAdvBool abTrue or abFalse, so both states
                // are sent to the server.
                if (this.IsEnable)
                    Connection.IUserSettingTemplate.SetEnableAccount(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetEnableAccount(SFTPAdvBool.abFalse);
                // The home-folder-as-root setting is written from IsHomeFolderRoot, true or false.
                if (this.IsHomeFolderRoot)
                    Connection.IUserSettingTemplate.SetHomeDirIsRoot(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetHomeDirIsRoot(SFTPAdvBool.abFalse);
                
                if (this.HasHomeFolder)
                    Connection.IUserSettingTemplate.SetHomeDir(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetHomeDir(SFTPAdvBool.abFalse);

                if (this.AllowChangePassword)
                    Connection.IUserSettingTemplate.SetChangePwd(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetChangePwd(SFTPAdvBool.abFalse);
                // A null or empty HomeFolder skips the call, which leaves the server's current
                // home folder string in place.
                if (!string.IsNullOrEmpty(this.HomeFolder))
                    Connection.IUserSettingTemplate.SetHomeDirString(this.HomeFolder);

            }
            finally
            {
                Close();
            }
            
            Trace.Unindent();
            Trace.TraceInformation(@"END-> Save GeneralSettings");
        }
        public void SaveConnectionSettings()
        {
            Trace.TraceInformation(@"START-> SaveConnectionSettings from EFT Server");
            Trace.Indent();
            Connect();
            try
            {
                // This is the same find-or-create step as in SaveGeneralSettings, description
                // included, so either save on its own can create the template.
                if (LoadInterface())
                {
                    if (this.Description != null)
                        Connection.IUserSettingTemplate.SetDescription(this.Description);
                }
                else
                {
                    Connection.ISite.CreateSettingsLevel(this.Name, this.Description, false);
                    LoadInterface();
                }
                
                // Writes all six protocol flags from ConnectionsSettings, replacing the server's
                // values with whatever the field holds.
                if (ConnectionsSettings.HTTP)
                    Connection.IUserSettingTemplate.SetClearHTTP(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetClearHTTP(SFTPAdvBool.abFalse);
                if (ConnectionsSettings.HTTPS)
                    Connection.IUserSettingTemplate.SetHTTPS(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetHTTPS(SFTPAdvBool.abFalse);
                if (this.ConnectionsSettings.FTP)
                    Connection.IUserSettingTemplate.SetClearFTP(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetClearFTP(SFTPAdvBool.abFalse);
                if (this.ConnectionsSettings.SFTP)
                    Connection.IUserSettingTemplate.SetSFTP(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetSFTP(SFTPAdvBool.abFalse);
                if (this.ConnectionsSettings.FTPS)
                    Connection.IUserSettingTemplate.SetFTPS(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetFTPS(SFTPAdvBool.abFalse);
                if (this.ConnectionsSettings.WTC)
                    Connection.IUserSettingTemplate.SetAppletEnabled(SFTPAdvBool.abTrue);
                else
                    Connection.IUserSettingTemplate.SetAppletEnabled(SFTPAdvBool.abFalse);
            }
            finally
            {
                Close();
            }
            Trace.Unindent();
            Trace.TraceInformation(@"END-> SaveConnectionSettings from EFT Server");

        }
        public List<String> GetUserNames()
        {
            Trace.TraceInformation(@"START-> GetUserNames from EFT Server");
            Trace.Indent();
            List<string> userNames = new List<string>();
            Connect();
            try
            {
                if (LoadInterface())
                {
                    
                    // GetSettingsLevelUsers is cast to an object array; each entry becomes a
                    // string through Convert.ToString, which turns null into an empty string.
                    userNames = new List<string>(
                     Array.ConvertAll<object, String>((object[])Connection.ISite.GetSettingsLevelUsers(this.Name),
                     delegate(object value) { return System.Convert.ToString(value); }));

                }
                else
                {
                    // A missing template throws rather than returning an empty list.
                    throw new ApplicationException(@"User not found");
                }
            }
            finally
            {
                Close();
            }
            Trace.Unindent();
            Trace.TraceInformation(@"END-> GetUserNames from EFT Server");

            return userNames;
        }
        public bool Exist()
        {
            // Reports whether the template is found; a missing site still throws.
            return this.LoadInterface();
        }

        public void Load()
        {
            Trace.TraceInformation(@"START-> Load User from EFT Server");
            Trace.Indent();
            this.LoadGeneralSettings();
            this.LoadConnectionSettings();
            Trace.Unindent();
            Trace.TraceInformation(@"END-> Load User from EFT Server");
        }
        public void Save()
        {
            Trace.TraceInformation(@"START-> Save User Detail");
            Trace.Indent();
            // The general part runs first, so a missing template is created there before the
            // connection flags are written.
            this.SaveGeneralSettings();
            this.SaveConnectionSettings();
            Trace.Unindent();
            Trace.TraceInformation(@"END-> Save User Detail");
        }
        public void Delete()
        {
            Trace.TraceInformation(@"START-> Delete User Setting Template from EFT Server");
            Trace.Indent();
            Connect();
            try
            {
                if (LoadInterface())
                {
                    // The template is removed by Name from the site resolved in LoadInterface.
                    Connection.ISite.RemoveSettingsLevel(this.Name);
                }
                else
                {
                    throw new ApplicationException(@"User not found");
                }
            }
            finally
            {
                Close();
            }
            Trace.Unindent();
            Trace.TraceInformation(@"END-> Delete User Setting Template from EFT Server");
        }
        #endregion
    }
    
}
