// Stand-in for the file-transfer server's COM administration API: the settings of a user or of a
// settings level. A user's setting left unset (abInherited) takes the value of its level.
using System;
using System.Collections.Generic;

namespace SFTPCOMINTERFACELib
{
    public class ClientSettingsClass : ICIClientSettings
    {
        /// <summary>User or settings level name.</summary>
        public string Name;
        /// <summary>The settings level a user belongs to; null for a level or a user in none.</summary>
        public ClientSettingsClass Level;
        internal string Password;
        public readonly HashSet<string> Groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>();
        private string _description = "";
        private string _homeDir;
        private bool? _canExpire;
        private DateTime _expirationDate;

        public ClientSettingsClass(string pName, ClientSettingsClass pLevel)
        {
            Name = pName;
            Level = pLevel;
        }

        public string FullName { get; set; }
        public string Email { get; set; }
        public string Custom1 { get; set; }
        public string Custom2 { get; set; }
        public string Custom3 { get; set; }

        public string GetDescription() { return _description; }
        public void SetDescription(string pDescription) { _description = pDescription ?? ""; }

        private bool Get(string pKey, out object pInherited)
        {
            bool value;
            if (_flags.TryGetValue(pKey, out value))
            {
                pInherited = false;
                return value;
            }
            pInherited = true;
            object ignored;
            return Level != null && Level.Get(pKey, out ignored);
        }

        private void Set(string pKey, SFTPAdvBool pValue)
        {
            if (pValue == SFTPAdvBool.abInherited)
                _flags.Remove(pKey);
            else
                _flags[pKey] = pValue == SFTPAdvBool.abTrue;
        }

        public bool GetExpirationDate(out object pDate)
        {
            if (_canExpire == null && Level != null)
                return Level.GetExpirationDate(out pDate);
            pDate = _expirationDate;
            return _canExpire == true;
        }

        public void SetExpirationDate(ref object pDate, bool pCanExpire)
        {
            _expirationDate = (DateTime)pDate;
            _canExpire = pCanExpire;
        }

        public string GetHomeDirString()
        {
            return _homeDir ?? (Level != null ? Level.GetHomeDirString() : "");
        }

        public void SetHomeDirString(string pFolder) { _homeDir = pFolder; }

        public bool GetEnableAccount(out object pInherited) { return Get("EnableAccount", out pInherited); }
        public void SetEnableAccount(SFTPAdvBool pValue) { Set("EnableAccount", pValue); }
        public bool GetHomeDirIsRoot(out object pInherited) { return Get("HomeDirIsRoot", out pInherited); }
        public void SetHomeDirIsRoot(SFTPAdvBool pValue) { Set("HomeDirIsRoot", pValue); }
        public bool GetHomeDir(out object pInherited) { return Get("HomeDir", out pInherited); }
        public void SetHomeDir(SFTPAdvBool pValue) { Set("HomeDir", pValue); }
        public bool GetClearHTTP(out object pInherited) { return Get("ClearHTTP", out pInherited); }
        public void SetClearHTTP(SFTPAdvBool pValue) { Set("ClearHTTP", pValue); }
        public bool GetHTTPS(out object pInherited) { return Get("HTTPS", out pInherited); }
        public void SetHTTPS(SFTPAdvBool pValue) { Set("HTTPS", pValue); }
        public bool GetClearFTP(out object pInherited) { return Get("ClearFTP", out pInherited); }
        public void SetClearFTP(SFTPAdvBool pValue) { Set("ClearFTP", pValue); }
        public bool GetFTPS(out object pInherited) { return Get("FTPS", out pInherited); }
        public void SetFTPS(SFTPAdvBool pValue) { Set("FTPS", pValue); }
        public bool GetSFTP(out object pInherited) { return Get("SFTP", out pInherited); }
        public void SetSFTP(SFTPAdvBool pValue) { Set("SFTP", pValue); }
        public bool GetAppletEnabled(out object pInherited) { return Get("AppletEnabled", out pInherited); }
        public void SetAppletEnabled(SFTPAdvBool pValue) { Set("AppletEnabled", pValue); }
        public bool GetChangePwd(out object pInherited) { return Get("ChangePwd", out pInherited); }
        public void SetChangePwd(SFTPAdvBool pValue) { Set("ChangePwd", pValue); }
    }
}
