// EFTServices jobs through the server stand-in (stubs/SFTPCOMInterface), as a page would call them.
using System;
using System.IO;
using System.Linq;
using CaldaVel.EFTAdhoc.Common;
using CaldaVel.EFTServices;
using SFTPCOMINTERFACELib;
using Xunit;

// Every test class sets the static Configuration fields, so the classes must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldaVel.Tests
{
    /// <summary>
    /// Each test starts with a fresh instance, so the constructor below runs before every test. All
    /// tests share the one static ServerSite and the static Configuration fields. Tests check what
    /// a Site, User or UserTemplate call did by reading ServerSite's Users and Permissions
    /// directly.
    /// </summary>
    public class EFTServicesTests
    {
        const string SiteName = "ServicesSite";
        /// <summary>
        /// Created once, when the class is first used. The Guid in "N" form gives the site a
        /// temporary root folder that no earlier run can have left behind.
        /// </summary>
        static readonly CISiteClass ServerSite = ServerState.AddSite(SiteName, Path.Combine(Path.GetTempPath(), "caldavel-site-" + Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Resets the static remote-administration and Adhoc settings before every test, because
        /// CreateUser and other tests change Configuration.Adhoc.SettingsLevel.
        /// </summary>
        public EFTServicesTests()
        {
            Configuration.EFTServerRemoteAdministration.Server = "localhost";
            Configuration.EFTServerRemoteAdministration.Port = 1100;
            Configuration.EFTServerRemoteAdministration.UseImpersonation = true;
            Configuration.EFTServerRemoteAdministration.AdminUsername = "admin";
            Configuration.EFTServerRemoteAdministration.AdminPassword = GlobalFunction.Encode64("admin");
            Configuration.Adhoc.UseLogFiles = false;
        }

        /// <summary>
        /// Saves the level's template before the user, then points
        /// Configuration.Adhoc.SettingsLevel at that level so the new User is filed under it. The
        /// tests expect SetValue's second argument to mark a setting as inherited. HTTP set with
        /// (false, true) loads back as Inherited, while HTTPS set with (true, false) loads back not
        /// inherited and true.
        /// </summary>
        static User CreateUser(string level, string name, string password)
        {
            // The template is enabled and has a home folder, so a user whose Enable is inherited
            // loads back as active even though its own value is false.
            new UserTemplate(SiteName, level) { IsEnable = true, HasHomeFolder = true, HomeFolder = "/" + level + "/" }.Save();
            Configuration.Adhoc.SettingsLevel = level;
            User user = new User(SiteName, name);
            user.Password = password;
            user.Enable.SetValue(false, true);
            user.HasHomeFolder.SetValue(true, false);
            // For example, level "Partners" and name "jdoe" give "/Partners/jdoe". With
            // AutoAssignFolder set, the test expects this folder to exist on the site after Save.
            user.HomeFolder = "/" + level + "/" + name;
            user.AutoAssignFolder = true;
            user.FullName = "Jane Doe";
            user.Email = "jane@example.test";
            user.ConnectionsSettings.HTTP.SetValue(false, true);
            user.ConnectionsSettings.HTTPS.SetValue(true, false);
            user.Save();
            return user;
        }

        [Fact]
        public void MissingSettingsLevelIsCreatedOnSaveAndItsUserInheritsFromIt()
        {
            // "Partners" is used by no other test, so the template is absent until CreateUser
            // saves it.
            UserTemplate template = new UserTemplate(SiteName, "Partners");
            Assert.False(template.Exist());

            CreateUser("Partners", "jdoe", "Secret-123");

            Assert.True(template.Exist());
            Assert.Equal(new[] { "jdoe" }, template.GetUserNames());
            User loaded = UserHelper.GetDetail(SiteName, "jdoe");
            Assert.Equal("Jane Doe", loaded.FullName);
            Assert.Equal("/Partners/jdoe", loaded.HomeFolder);
            Assert.True(loaded.Enable.Inherited);
            Assert.True(loaded.IsActive);
            Assert.True(loaded.ConnectionsSettings.HTTP.Inherited);
            Assert.False(loaded.ConnectionsSettings.HTTPS.Inherited);
            Assert.True(loaded.ConnectionsSettings.HTTPS.Value);
            Assert.True(new Site(SiteName).doesFolderExist("/Partners/jdoe"));

            // Only CustomField1 is checked: "Dept 7", passed among the many positional arguments,
            // must come back from GetDetail.
            UserHelper.UpdateDetail(SiteName, true, "jdoe", "", true, "/Partners/jdoe", false, false, DateTime.Today, "Secret-123", "Jane Doe", "jane@example.test", false, true, false, false, false, false, true, "Dept 7", null, null);
            Assert.Equal("Dept 7", UserHelper.GetDetail(SiteName, "jdoe").CustomField1);
        }

        [Fact]
        public void SettingsLevelSavesAndLoadsPasswordChangeAndHomeFolderAsRoot()
        {
            new UserTemplate(SiteName, "Staff") { AllowChangePassword = true, IsHomeFolderRoot = true }.Save();
            // A fresh instance holds nothing until LoadGeneralSettings reads the saved values.
            UserTemplate loaded = new UserTemplate(SiteName, "Staff");
            loaded.LoadGeneralSettings();
            Assert.True(loaded.AllowChangePassword);
            // Changing one flag and saving again must leave the other flag as it was.
            loaded.IsHomeFolderRoot = false;
            loaded.Save();
            loaded.LoadGeneralSettings();
            Assert.False(loaded.IsHomeFolderRoot);
            Assert.True(loaded.AllowChangePassword);
        }

        [Fact]
        public void PasswordsAreChangedGeneratedAndValidated()
        {
            CreateUser("Staff", "asmith", "Secret-123");
            Site site = new Site(SiteName);
            Assert.True(site.ValidatePassword("asmith", "Secret-123"));

            site.ChangeUserPassword("asmith", "N3w-Passw0rd");
            Assert.True(site.ValidatePassword("asmith", "N3w-Passw0rd"));
            Assert.False(site.ValidatePassword("asmith", "Secret-123"));

            // The generated password must have upper case, lower case and digits, and it must
            // already be the user's password, since it validates straight away.
            string generated = site.CreateComplexPassword("asmith", "Staff");
            Assert.True(generated.Any(char.IsUpper) && generated.Any(char.IsLower) && generated.Any(char.IsDigit));
            Assert.True(site.ValidatePassword("asmith", generated));
        }

        [Fact]
        public void PermissionsAndGroupsAreSetOnTheServer()
        {
            CreateUser("Guests", "guest1", "Secret-123");
            Site site = new Site(SiteName);
            site.CreateGroup("Auditors");
            site.AddUserToPermissionGroup("guest1", "Auditors");
            Assert.Contains("Auditors", ServerSite.Users["guest1"].Groups);

            // With false as the second argument, each call adds an entry for its client, so the
            // folder ends up with two entries. The user's own entry has only the flags that were
            // set, so FileDownload stays off.
            site.SetPermissions(new PermissionSet { Folder = "/Guests/guest1", Client = "Auditors", DirList = true }, false);
            site.SetPermissions(new PermissionSet { Folder = "/Guests/guest1", Client = "guest1", FileUpload = true, FileAppend = true, DirList = true }, false);
            IPermission own = ServerSite.Permissions["/Guests/guest1"].Single(p => p.Client == "guest1");
            Assert.True(own.FileUpload && own.FileAppend && own.DirList);
            Assert.False(own.FileDownload);
            Assert.Equal(2, ServerSite.Permissions["/Guests/guest1"].Count);

            // With true, the test expects every earlier entry on the folder to be replaced,
            // leaving the single new one.
            site.SetPermissions(new PermissionSet { Folder = "/Guests/guest1", Client = "guest1", FileDownload = true }, true);
            Assert.True(ServerSite.Permissions["/Guests/guest1"].Single().FileDownload);

            site.RemoveUserFromPermissionGroup("guest1", "Auditors");
            Assert.DoesNotContain("Auditors", ServerSite.Users["guest1"].Groups);
            // Assert.Throws requires exactly Exception, not a subtype, when the client is neither
            // a user nor a group.
            Assert.Throws<Exception>(() => site.SetPermissions(new PermissionSet { Folder = "/Guests/guest1", Client = "nobody" }, false));
        }

        [Theory]
        [InlineData(PermissionOperatorTypes.OR, true)]
        [InlineData(PermissionOperatorTypes.AND, false)]
        [InlineData(PermissionOperatorTypes.NAND, true)]
        [InlineData(PermissionOperatorTypes.NOR, false)]
        [InlineData(PermissionOperatorTypes.XOR, true)]
        public void PermissionMasksCombineByOperator(PermissionOperatorTypes op, bool expected)
        {
            // The first assert fixes that the one set position in mask is DirShowHidden; upload
            // has it off. Combining 1 with 0 gives OR true, AND false, NAND true, NOR false and
            // XOR true, which is the table in the InlineData.
            string mask = "00000000100";
            string upload = "00000000000";
            Assert.True(Site.isOn(ref mask, PermissionsTypes.DirShowHidden));
            Assert.Equal(expected, Site.isOn(ref mask, ref upload, op, PermissionsTypes.DirShowHidden));
        }

        [Fact]
        public void FoldersAreCreatedFoundAndRemoved()
        {
            Site site = new Site(SiteName);
            site.CreatePhysicalFolder("/Drop/In");
            Assert.True(site.doesFolderExist("/Drop/In"));
            Assert.True(Directory.Exists(site.GetPhysicalPath("/Drop/In")));

            string target = Path.Combine(Path.GetTempPath(), "caldavel-shared-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);
            // A virtual folder maps the site path onto an outside directory, and GetPhysicalPath
            // must return that directory unchanged.
            site.CreateVirtualFolder("/Drop/Shared", target);
            Assert.Equal(target, site.GetPhysicalPath("/Drop/Shared"));

            // The virtual folder goes before its parent. Removing it must leave the target
            // directory on disk, and removing a folder that is gone must throw exactly Exception.
            site.RemoveFolder("/Drop/Shared");
            site.RemoveFolder("/Drop");
            Assert.False(site.doesFolderExist("/Drop/Shared"));
            Assert.False(site.doesFolderExist("/Drop"));
            Assert.True(Directory.Exists(target));
            Assert.Throws<Exception>(() => site.RemoveFolder("/Drop"));
        }

        [Fact]
        public void MissingUserIsReportedAsMissing()
        {
            Assert.False(new Site(SiteName).UserNameExist("ghost"));
            Assert.False(new User(SiteName, "ghost").Exist());
            // GetDetail must throw exactly ApplicationException for an unknown user, while the two
            // checks above only return false.
            Assert.Throws<ApplicationException>(() => UserHelper.GetDetail(SiteName, "ghost"));
        }

        [Fact]
        public void SiteLoadsItsSettingsAndAMissingSiteDoesNotExist()
        {
            Site site = new Site(SiteName);
            site.Load();
            // Load must fill RootFolder and State from the server site.
            Assert.Equal(ServerSite.RootFolder, site.RootFolder);
            Assert.Equal(SiteStatus.Running, site.State);
            Assert.False(new Site("NoSuchSite").Exist());
        }

        [Fact]
        public void IdleConnectionIsClosedByTheHealthSweep()
        {
            // Close hands the connection back to the pool. Backdating LastUsedTime by a minute is
            // enough for the sweep, run by the next getConnection call, to disconnect it and drop
            // it from ConnectionPool.
            Connection idle = ConnectionManager.getConnection("localhost", 1100, "sweep-idle", "pw");
            idle.Close();
            idle.LastUsedTime = DateTime.Now.AddMinutes(-1);

            Connection next = ConnectionManager.getConnection("localhost", 1100, "sweep-next", "pw");
            next.Close();

            Assert.Equal(ServerStateTypes.Disconnected, idle.State);
            Assert.DoesNotContain(idle, ConnectionManager.ConnectionPool);
        }

        [Fact]
        public void IdleConnectionIsReusedOnlyWithItsOwnPassword()
        {
            // Both closed connections stay pooled under the same host, port and user. The pool
            // must match on the password too, so "wrong" gets a new connection and the later "pw"
            // request gets back the first one.
            Connection first = ConnectionManager.getConnection("localhost", 1100, "pool-user", "pw");
            first.Close();

            Connection other = ConnectionManager.getConnection("localhost", 1100, "pool-user", "wrong");
            other.Close();
            Connection again = ConnectionManager.getConnection("localhost", 1100, "pool-user", "pw");
            again.Close();
            Assert.NotSame(first, other);
            Assert.Same(first, again);
        }
    }
}
