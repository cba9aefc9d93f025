// Stand-in for the file-transfer server's COM administration API: one site with its settings
// levels, users, passwords, permission groups, folder permissions and virtual file system. "/" is
// the site's root folder on disk; a virtual folder maps a path to another disk folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SFTPCOMINTERFACELib
{
    public class CISiteClass : CISite
    {
        internal const string NotFound = "Could not find the specified user/group in the permissions tree";
        internal const string FolderNotFound = "Failed to find specified folder in VFS";

        public readonly int ID;
        public readonly string RootFolder;
        public readonly Dictionary<string, ClientSettingsClass> Users = new Dictionary<string, ClientSettingsClass>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, ClientSettingsClass> Levels = new Dictionary<string, ClientSettingsClass>(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> Groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Virtual folder path to the disk folder it maps to.</summary>
        public readonly Dictionary<string, string> VirtualFolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Folder path to the permissions set on it.</summary>
        public readonly Dictionary<string, List<Permission>> Permissions = new Dictionary<string, List<Permission>>(StringComparer.OrdinalIgnoreCase);

        public CISiteClass(int pID, string pName, string pRootFolder)
        {
            ID = pID;
            Name = pName;
            RootFolder = Path.GetFullPath(pRootFolder);
            Directory.CreateDirectory(RootFolder);
        }

        public string Name { get; private set; }

        public string GetRootFolder() { return RootFolder; }

        /// <summary>Users and levels live in this server's own database.</summary>
        public int GetAuthManagerID() { return 0; }

        #region users and levels
        private ClientSettingsClass Find(Dictionary<string, ClientSettingsClass> pTable, string pName)
        {
            ClientSettingsClass found;
            if (pName == null || !pTable.TryGetValue(pName, out found))
                throw new Exception(NotFound);
            return found;
        }

        public object GetUsers() { lock (ServerState.Lock) return Users.Keys.ToArray(); }

        public object GetSettingsLevels() { lock (ServerState.Lock) return Levels.Keys.ToArray(); }

        public object GetSettingsLevelUsers(string pLevel)
        {
            lock (ServerState.Lock)
            {
                ClientSettingsClass level = Find(Levels, pLevel);
                return Users.Values.Where(u => u.Level == level).Select(u => u.Name).ToArray();
            }
        }

        public ICIClientSettings GetUserSettings(string pUser) { lock (ServerState.Lock) return Find(Users, pUser); }

        public ICIClientSettings GetSettingsLevelSettings(string pLevel) { lock (ServerState.Lock) return Find(Levels, pLevel); }

        public void CreateUserEx(string pUser, string pPassword, int pPasswordType, string pDescription, string pFullName, bool pReserved1, bool pReserved2, string pLevel, SFTPAdvBool pHomeDir)
        {
            lock (ServerState.Lock)
            {
                if (string.IsNullOrEmpty(pUser) || Users.ContainsKey(pUser) || Groups.Contains(pUser))
                    throw new Exception("User name is empty or already in use: " + pUser);
                ClientSettingsClass user = new ClientSettingsClass(pUser, string.IsNullOrEmpty(pLevel) ? null : Find(Levels, pLevel));
                user.Password = pPassword;
                user.SetDescription(pDescription);
                user.FullName = pFullName;
                user.SetHomeDir(pHomeDir);
                Users.Add(pUser, user);
            }
        }

        public void RemoveUser(string pUser)
        {
            lock (ServerState.Lock)
            {
                Find(Users, pUser);
                Users.Remove(pUser);
                foreach (List<Permission> list in Permissions.Values)
                    list.RemoveAll(p => string.Equals(p.Client, pUser, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void CreateSettingsLevel(string pLevel, string pDescription, bool pReserved)
        {
            lock (ServerState.Lock)
            {
                if (string.IsNullOrEmpty(pLevel) || Levels.ContainsKey(pLevel))
                    throw new Exception("Settings level name is empty or already in use: " + pLevel);
                ClientSettingsClass level = new ClientSettingsClass(pLevel, null);
                level.SetDescription(pDescription);
                Levels.Add(pLevel, level);
            }
        }

        /// <summary>The level's users keep their own values and lose the inherited ones.</summary>
        public void RemoveSettingsLevel(string pLevel)
        {
            lock (ServerState.Lock)
            {
                ClientSettingsClass level = Find(Levels, pLevel);
                Levels.Remove(pLevel);
                foreach (ClientSettingsClass user in Users.Values.Where(u => u.Level == level))
                    user.Level = null;
            }
        }

        public void RenameSettingsLevel(string pOldName, string pNewName)
        {
            lock (ServerState.Lock)
            {
                ClientSettingsClass level = Find(Levels, pOldName);
                if (string.IsNullOrEmpty(pNewName) || Levels.ContainsKey(pNewName))
                    throw new Exception("Settings level name is empty or already in use: " + pNewName);
                Levels.Remove(pOldName);
                level.Name = pNewName;
                Levels.Add(pNewName, level);
            }
        }

        public void MoveUserToSettingsLevel(string pUser, string pLevel)
        {
            lock (ServerState.Lock) Find(Users, pUser).Level = Find(Levels, pLevel);
        }
        #endregion

        #region passwords
        public bool ValidatePassword(string pUser, string pPassword)
        {
            lock (ServerState.Lock)
            {
                ClientSettingsClass user;
                return pUser != null && Users.TryGetValue(pUser, out user) && user.Password != null && user.Password == pPassword;
            }
        }

        public void ChangeUserPassword(string pUser, string pPassword, int pPasswordType)
        {
            lock (ServerState.Lock) Find(Users, pUser).Password = pPassword;
        }

        /// <summary>
        /// Makes a 12-character password with upper-case letters, lower-case letters and digits;
        /// an existing user gets it as the new password.
        /// </summary>
        public string CreateComplexPasswordEx(string pUser, string pLevel)
        {
            const string upper = "ABCDEFGHJKLMNPQRSTUVWXYZ", lower = "abcdefghijkmnopqrstuvwxyz", digits = "23456789";
            string all = upper + lower + digits;
            byte[] random = new byte[12];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(random);
            char[] password = random.Select(b => all[b % all.Length]).ToArray();
            password[random[0] % 4] = upper[random[1] % upper.Length];
            password[4 + random[2] % 4] = lower[random[3] % lower.Length];
            password[8 + random[4] % 4] = digits[random[5] % digits.Length];
            string result = new string(password);
            lock (ServerState.Lock)
            {
                ClientSettingsClass user;
                if (!string.IsNullOrEmpty(pUser) && Users.TryGetValue(pUser, out user))
                    user.Password = result;
            }
            return result;
        }
        #endregion

        #region groups and permissions
        public void CreatePermissionGroup(string pGroup)
        {
            lock (ServerState.Lock)
            {
                if (string.IsNullOrEmpty(pGroup) || Groups.Contains(pGroup) || Users.ContainsKey(pGroup))
                    throw new Exception("Group name is empty or already in use: " + pGroup);
                Groups.Add(pGroup);
            }
        }

        private void CheckGroup(string pGroup)
        {
            if (pGroup == null || !Groups.Contains(pGroup))
                throw new Exception(NotFound);
        }

        public void AddUserToPermissionGroup(string pUser, string pGroup)
        {
            lock (ServerState.Lock)
            {
                CheckGroup(pGroup);
                Find(Users, pUser).Groups.Add(pGroup);
            }
        }

        public void RemoveUserFromPermissionGroup(string pUser, string pGroup)
        {
            lock (ServerState.Lock)
            {
                CheckGroup(pGroup);
                Find(Users, pUser).Groups.Remove(pGroup);
            }
        }

        /// <summary>
        /// A permission with no rights for an existing client (user or group) on an existing folder.
        /// </summary>
        public Permission GetBlankPermission(string pFolder, string pClient)
        {
            lock (ServerState.Lock)
            {
                if (pClient == null || !Groups.Contains(pClient))
                    Find(Users, pClient);
                ResolveExisting(pFolder);
                return new PermissionClass { Folder = Normalize(pFolder), Client = pClient };
            }
        }

        /// <summary>
        /// Replaces the client's permission on the folder; with pRemoveOthers the other clients'
        /// permissions on that folder are removed.
        /// </summary>
        public void SetPermission(Permission pPermission, bool pRemoveOthers)
        {
            lock (ServerState.Lock)
            {
                string folder = Normalize(pPermission.Folder);
                ResolveExisting(folder);
                List<Permission> list;
                if (!Permissions.TryGetValue(folder, out list))
                    Permissions[folder] = list = new List<Permission>();
                list.RemoveAll(p => pRemoveOthers || string.Equals(p.Client, pPermission.Client, StringComparison.OrdinalIgnoreCase));
                list.Add(pPermission);
            }
        }
        #endregion

        #region folders
        private static string Normalize(string pFolder)
        {
            if (pFolder == null)
                throw new Exception(FolderNotFound);
            string path = "/" + pFolder.Replace('\\', '/').Trim('/');
            if (path.Split('/').Contains(".."))
                throw new Exception(FolderNotFound);
            return path;
        }

        /// <summary>
        /// The disk folder of a site path: under the longest virtual folder that holds it, else
        /// under the root folder.
        /// </summary>
        private string Resolve(string pFolder)
        {
            string path = Normalize(pFolder);
            string mount = VirtualFolders.Keys
                .Where(v => string.Equals(path, v, StringComparison.OrdinalIgnoreCase) || path.StartsWith(v + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(v => v.Length).FirstOrDefault();
            string basePath = mount == null ? RootFolder : VirtualFolders[mount];
            string rest = path.Substring(mount == null ? 0 : mount.Length).Trim('/');
            return rest.Length == 0 ? basePath : Path.Combine(basePath, rest.Replace('/', Path.DirectorySeparatorChar));
        }

        private string ResolveExisting(string pFolder)
        {
            string physical = Resolve(pFolder);
            if (!Directory.Exists(physical))
                throw new Exception(FolderNotFound);
            return physical;
        }

        public void CreatePhysicalFolder(string pFolder)
        {
            lock (ServerState.Lock)
            {
                string physical = Resolve(pFolder);
                if (Directory.Exists(physical))
                    throw new Exception("Folder already exists: " + pFolder);
                Directory.CreateDirectory(physical);
            }
        }

        public void CreateVirtualFolder(string pFolder, string pTargetPath, bool pReserved)
        {
            lock (ServerState.Lock)
            {
                string path = Normalize(pFolder);
                ResolveExisting(path.Substring(0, path.LastIndexOf('/')));
                if (path == "/" || VirtualFolders.ContainsKey(path) || Directory.Exists(Resolve(path)))
                    throw new Exception("Folder already exists: " + pFolder);
                VirtualFolders.Add(path, Path.GetFullPath(pTargetPath));
            }
        }

        /// <summary>
        /// A virtual folder loses only its mapping; a physical folder is deleted from disk.
        /// Permissions on the folder and below it go too.
        /// </summary>
        public void RemoveFolder(string pFolder)
        {
            lock (ServerState.Lock)
            {
                string path = Normalize(pFolder);
                if (path == "/")
                    throw new Exception("The root folder cannot be removed");
                if (!VirtualFolders.Remove(path))
                    Directory.Delete(ResolveExisting(path), true);
                foreach (string key in Permissions.Keys.Where(k => string.Equals(k, path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).ToList())
                    Permissions.Remove(key);
            }
        }

        /// <summary>The names of the folders and files in the folder.</summary>
        public object GetFolderList(string pFolder)
        {
            lock (ServerState.Lock)
            {
                string physical = ResolveExisting(pFolder);
                return Directory.GetFileSystemEntries(physical).Select(Path.GetFileName).ToArray();
            }
        }

        public string GetPhysicalPath(string pFolder)
        {
            lock (ServerState.Lock) return ResolveExisting(pFolder);
        }
        #endregion
    }

    internal class PermissionClass : Permission
    {
        public string Client { get; set; }
        public string Folder { get; set; }
        public bool FileUpload { get; set; }
        public bool FileDownload { get; set; }
        public bool FileRename { get; set; }
        public bool FileDelete { get; set; }
        public bool FileAppend { get; set; }
        public bool DirCreate { get; set; }
        public bool DirDelete { get; set; }
        public bool DirList { get; set; }
        public bool DirShowHidden { get; set; }
        public bool DirShowInList { get; set; }
        public bool DirShowReadOnly { get; set; }
    }
}
