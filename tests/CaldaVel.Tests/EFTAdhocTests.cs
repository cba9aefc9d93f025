/*
 * Runs the ad hoc send flow end to end: each test reloads the sample configuration into the static
 * Configuration, creates and finalizes temporary users through EFTAdhoc, sends the notification
 * mails and checks what reached the SMTP sink and the server's site, permissions and audit
 * records. The Environment fixture and SlapdFixture are shared across tests, while xUnit builds a
 * new class instance per test, so the constructor resets the configuration and drains earlier mail
 * before every test. Tests that change process-wide state (ARM, the current folder, the thread
 * principal) restore it in finally blocks so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using CaldaVel.EFTAdhoc.ActiveDirectory;
using CaldaVel.EFTAdhoc.Common;
using CaldaVel.EFTAdhoc.Services;
using CaldaVel.EFTServices;
using SFTPCOMINTERFACELib;
using Xunit;


namespace CaldaVel.Tests
{
    using EFTAdhoc = CaldaVel.EFTAdhoc.Services.EFTAdhoc;

    /// <summary>
    /// The ad hoc send flow through EFTAdhoc as a sending page calls it: the sample configuration,
    /// the stand-in server with its own site, mail into a local SMTP sink, directory look-ups
    /// against a local slapd.
    /// </summary>
    public class EFTAdhocTests : IClassFixture<EFTAdhocTests.Environment>, IClassFixture<SlapdFixture>
    {
        /// <summary>
        /// The one site every test works on; Settings points Adhoc.SiteName and the smart e-mail
        /// sites at it.
        /// </summary>
        const string SiteName = "AdhocSite";
        const string To = "bob@example.test";
        const string From = "alice@example.test";

        /// <summary>
        /// The SMTP sink, the site of these tests and a scratch folder, shared by the tests.
        /// </summary>
        public sealed class Environment : IDisposable
        {
            /// <summary>
            /// One sink for the whole class, so each test must drain it before asserting on counts.
            /// </summary>
            public readonly SmtpSink Smtp = new SmtpSink();
            /// <summary>
            /// A unique folder per fixture, so parallel or repeated runs never share files; Dispose
            /// deletes it.
            /// </summary>
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "caldavel-adhoc-" + Guid.NewGuid().ToString("N"));

            public Environment()
            {
                // Registers the site with its root under the scratch folder, so the user folders
                // the tests create are removed with it.
                ServerState.AddSite(SiteName, Path.Combine(Folder, "root"));
            }

            /// <summary>
            /// The shipped sample configuration, with the templates of the part, this site, a
            /// scratch log folder and the sink's port.
            /// </summary>
            public NameValueCollection Settings()
            {
                // The values are rebuilt from the file on every call, so a test can edit the
                // returned collection without touching later ones.
                string part = PartFolder();
                NameValueCollection settings = new NameValueCollection();
                // Copies every add key and value from the sample and rewrites the relative
                // "Templates/" prefix to the absolute templates folder, e.g. "Templates/x" becomes
                // "<part>/Services/Templates/x", so templates load regardless of the current
                // folder.
                foreach (XElement add in XDocument.Load(Path.Combine(part, "Common", "Configuration.sample.config")).Descendants("add"))
                {
                    settings[(string)add.Attribute("key")] = ((string)add.Attribute("value")).Replace("Templates/", Path.Combine(part, "Services", "Templates") + "/");
                }
                // These overrides come after the sample values, so they win over whatever the
                // sample holds.
                settings["Adhoc.SiteName"] = SiteName;
                // Ties smart e-mail look-ups on this site to the Staff settings level, which the
                // friendly-name test relies on.
                settings["Adhoc.SmartEmailUsersSites"] = SiteName + ":Staff";
                settings["Adhoc.LogPath"] = Path.Combine(Folder, "logs");
                settings["SMTP.Server"] = "127.0.0.1";
                settings["SMTP.Port"] = Smtp.Port.ToString();
                return settings;
            }

            /// <summary>
            /// CallerFilePath supplies this source file's path at build time, so the part is found
            /// from the source tree rather than the build output: two folders up from the test
            /// project, then into the part's source.
            /// </summary>
            private static string PartFolder([CallerFilePath] string pPath = "")
            {
                return Path.Combine(Path.GetDirectoryName(pPath), "..", "..", "004_CaldaVel", "src", "EFTAdhoc");
            }

            public void Dispose()
            {
                // The sink is stopped before the folder goes, so nothing is still writing into it.
                Smtp.Dispose();
                Directory.Delete(Folder, true);
            }
        }

        private readonly Environment _env;
        private readonly SlapdFixture _slapd;

        public EFTAdhocTests(Environment pEnvironment, SlapdFixture pSlapd)
        {
            _env = pEnvironment;
            _slapd = pSlapd;
            // Tests mutate the static Configuration (filtering, site name, modes), so a fresh load
            // before each test undoes what the previous one changed.
            Configuration.LoadConfiguration(_env.Settings());
            // Discards mails left by earlier tests, so each test counts only its own.
            _env.Smtp.Take();
        }

        private static CISiteClass StandInSite()
        {
            // Single throws if the site is missing or registered twice, which turns a broken
            // fixture into an immediate failure.
            return ServerState.Sites.Single(s => s.Name == SiteName);
        }

        private static User LoadUser(string pUser)
        {
            // A new User read each call, so the state marker in FullName reflects what is stored
            // now, not a cached copy.
            User user = new User(SiteName, pUser);
            user.LoadGeneralSettings();
            return user;
        }

        /// <summary>A new temporary user at state 0, as the page makes one.</summary>
        private static string CreateTemporaryUser(out string pPassword)
        {
            // The connect errors are ignored here; TryConnect must run before the account is
            // generated and created.
            List<string> errors = new List<string>();
            EFTAdhoc.TryConnect(ref errors);
            string user = EFTAdhoc.GenerateTemporaryAccount();
            // The password is generated for this account name, then both are passed to the
            // creation call.
            pPassword = EFTAdhoc.GeneratePassword(user);
            EFTAdhoc.createTemporaryUser(user, pPassword);
            return user;
        }

        private static void Finalize(string pUser)
        {
            // Finalizes with only a name and the To address; the final false leaves out the upload
            // permissions that the mask test turns on.
            EFTAdhoc.finalizeTemporaryUserInformation(pUser, "Bob", "", "", "", To, "", "", "", "", false);
        }

        [Fact]
        public void ValidateChecksTheFormAndTheDomainLists()
        {
            string[] files = { "report.txt" };
            // Two Cc addresses separated by a semicolon are accepted.
            Assert.Equal(EFTAdhoc.EFTAdhocValidationStatus.Ok, EFTAdhoc.validate(To, From, "carol@example.test;dave@example.test", "", "Numbers", "Body", false, false, files));
            Assert.Equal(EFTAdhoc.EFTAdhocValidationStatus.Error_ToIsEmpty, EFTAdhoc.validate("", From, "", "", "Numbers", "Body", false, false, files));
            // An empty file array is reported as FilesNull, not only a null one.
            Assert.Equal(EFTAdhoc.EFTAdhocValidationStatus.Error_FilesNull, EFTAdhoc.validate(To, From, "", "", "Numbers", "Body", false, false, new string[0]));
            Assert.Equal(EFTAdhoc.EFTAdhocValidationStatus.Error_CcIsInvalid, EFTAdhoc.validate(To, From, "carol at example", "", "Numbers", "Body", false, false, files));

            // With filtering on, a To address in a black-listed domain is refused.
            Configuration.Adhoc.EnableEmailFiltering = true;
            Configuration.Adhoc.BlackListDestinationDomain = "blocked.test";
            Assert.Equal(EFTAdhoc.EFTAdhocValidationStatus.Error_ToContainsRestrictedDomains, EFTAdhoc.validate("eve@blocked.test", From, "", "", "Numbers", "Body", false, false, files));

            // Only the white-listed domains when everything else is black-listed.
            Configuration.Adhoc.WhiteListDestinationDomain = "example.test";
            // With "*" black-listed, only the white-listed domain passes.
            Configuration.Adhoc.BlackListDestinationDomain = "*";
            Assert.Equal(EFTAdhoc.EFTAdhocValidationStatus.Ok, EFTAdhoc.validate(To, From, "", "", "Numbers", "Body", false, false, files));
            Assert.Equal(EFTAdhoc.EFTAdhocValidationStatus.Error_BccContainsRestrictedDomains, EFTAdhoc.validate(To, From, "", "frank@other.test", "Numbers", "Body", false, false, files));
            // A domain that merely starts with the white-listed one is still refused, so the match
            // is on the whole domain.
            Assert.Equal(EFTAdhoc.EFTAdhocValidationStatus.Error_BccContainsRestrictedDomains, EFTAdhoc.validate(To, From, "", "frank@example.test.other.test", "Numbers", "Body", false, false, files));
        }

        /// <summary>
        /// Each row gives the mode, the expected number of mails, and who gets the mail with the
        /// user name and the one with the password; in one-mail modes both lookups find the same
        /// message.
        /// </summary>
        [Theory]
        [InlineData(EmailBehaviorTypes.UsernameAndPasswordInOneEmailToRecipient, 1, To, To)]
        [InlineData(EmailBehaviorTypes.UsernameAndPasswordInSeperateEmailsToRecipient, 2, To, To)]
        [InlineData(EmailBehaviorTypes.UsernameAndPasswordInSeperateEmailsToSender, 2, From, From)]
        [InlineData(EmailBehaviorTypes.UsernameToRecipientAndPasswordToSender, 2, To, From)]
        [InlineData(EmailBehaviorTypes.SingleClickAuthentication, 1, To, To)]
        public void SendFlowMailsTheUserAndPasswordWhereTheModeSays(EmailBehaviorTypes pMode, int pMails, string pUserMailTo, string pPasswordMailTo)
        {
            Configuration.Adhoc.EmailBehavior = pMode;
            string password;
            string user = CreateTemporaryUser(out password);
            // A freshly created user carries only the state 0 marker in its full name.
            Assert.Equal("(STATE=0)", LoadUser(user).FullName);

            // The page puts the sent files into the user's folder.
            string folder = new Site(SiteName).GetPhysicalPath(LoadUser(user).HomeFolder);
            File.WriteAllText(Path.Combine(folder, "report.txt"), "quarterly numbers");
            // Size 17 is the length of "quarterly numbers" written above.
            List<EFTFileInfo> files = new List<EFTFileInfo> { new EFTFileInfo { Filename = "report.txt", Size = 17 } };

            Finalize(user);
            // Finalizing moves the user to state 1 and stores the name and the site URL marker in
            // the full name.
            Assert.Equal("(STATE=1)Bob(URL=https://files.example.test:443)", LoadUser(user).FullName);

            EFTAdhoc.sendEmailNotifications(user, password, To, From, "", "", "Quarterly", "See the numbers.", false, false, files);
            // A successful send moves the user to state 2.
            Assert.StartsWith("(STATE=2)", LoadUser(user).FullName);

            // Take returns the mails received so far and empties the sink.
            List<SmtpSink.Message> mails = _env.Smtp.Take();
            Assert.Equal(pMails, mails.Count);
            SmtpSink.Message userMail = mails.Single(m => m.Body.Contains(user));
            SmtpSink.Message passwordMail = mails.Single(m => m.Body.Contains("Password: " + password));
            Assert.Equal(new[] { pUserMailTo }, userMail.Recipients);
            Assert.Equal(new[] { pPasswordMailTo }, passwordMail.Recipients);
            Assert.Contains("report.txt", userMail.Body);
            Assert.All(mails, m => Assert.Equal("Quarterly", m.Subject));
            Assert.All(mails, m => Assert.Contains("expire in 7 days", m.Body));
            if (pMode == EmailBehaviorTypes.SingleClickAuthentication)
            {
                // The single-click link carries the URL-encoded base64 of "user:password" as its
                // query value.
                Assert.Contains("https://files.example.test/?wtcQID=" + System.Web.HttpUtility.UrlEncode(GlobalFunction.Encode64(user + ":" + password)), userMail.Body);
            }
        }

        [Fact]
        public void SendingIsRefusedBeforeFinalizingAndWithAWrongPassword()
        {
            string password;
            string user = CreateTemporaryUser(out password);
            // Sending while the user is still at state 0 is refused with an ApplicationException
            // whose message includes 10030.
            ApplicationException early = Assert.Throws<ApplicationException>(() => EFTAdhoc.sendEmailNotifications(user, password, To, From, "", "", "Quarterly", "", false, false, new List<EFTFileInfo>()));
            Assert.Contains("10030", early.Message);

            Finalize(user);
            // After finalizing, a wrong password is refused with the same code.
            ApplicationException wrong = Assert.Throws<ApplicationException>(() => EFTAdhoc.sendEmailNotifications(user, password + "x", To, From, "", "", "Quarterly", "", false, false, new List<EFTFileInfo>()));
            Assert.Contains("10030", wrong.Message);
            // Neither refused attempt sent any mail or advanced the user past state 1.
            Assert.Empty(_env.Smtp.Take());
            Assert.StartsWith("(STATE=1)", LoadUser(user).FullName);
        }

        [Fact]
        public void FinalizeSetsTheDefaultMaskAndUploadsAddTheUploadMask()
        {
            string password;
            string user = CreateTemporaryUser(out password);
            string home = LoadUser(user).HomeFolder;
            // The final true asks for the upload permissions in addition to the defaults.
            EFTAdhoc.finalizeTemporaryUserInformation(user, "Bob", "", "", "", To, "", "", "", "", true);

            // Default "-X-----X-X-" OR upload "X---XX-X-X-".
            Permission permission = StandInSite().Permissions["/" + home.Trim('/')].Single(p => p.Client == user);
            // The assertions check the union of both masks: these rights are granted, the ones
            // below are not.
            Assert.True(permission.FileUpload && permission.FileDownload && permission.FileAppend && permission.DirCreate && permission.DirList && permission.DirShowInList);
            Assert.False(permission.FileRename || permission.FileDelete || permission.DirDelete || permission.DirShowHidden || permission.DirShowReadOnly);
        }

        [Fact]
        public void PrepareAccountForTempUploadLeavesOnlyTheUploadPermissions()
        {
            string password;
            string user = CreateTemporaryUser(out password);
            string home = "/" + LoadUser(user).HomeFolder.Trim('/');
            // A group entry with delete rights on the home folder is set first, so the test can
            // show Prepare removes other clients' entries.
            new Site(SiteName).CreateGroup("Readers");
            new Site(SiteName).SetPermissions(new PermissionSet { Client = "Readers", Folder = home, FileDelete = true }, false);

            EFTAdhoc.PrepareAccountforTempUpload(user);

            // Single requires the user's entry to be the only one left on the folder.
            Permission permission = StandInSite().Permissions[home].Single();
            Assert.Equal(user, permission.Client);
            Assert.True(permission.FileUpload && permission.FileAppend && permission.DirCreate && permission.DirList);
            Assert.False(permission.FileDownload || permission.FileDelete);
        }

        [Fact]
        public void LogTransactionWithArmOnAuditsTheTransactionItsFilesAndRecipients()
        {
            // ARM is server-wide state, so it is switched off in finally whether or not the call
            // throws.
            new Server().IsARMEnabled = true;
            // Cleared so only this call's records are counted.
            ServerState.AuditRecords.Clear();
            try
            {
                List<EFTFileInfo> files = new List<EFTFileInfo> { new EFTFileInfo { Filename = "report.txt", Size = 17 } };
                Assert.True(EFTAdhoc.logTransactionToDatabase("127.0.0.1", "TEMPUSER", "pw", 7, From, To + ";carol@example.test", "dave@example.test", "", "Bob's numbers", "Body", files));
            }
            finally
            {
                new Server().IsARMEnabled = false;
            }

            List<AuditRecord> records = ServerState.AuditRecords;
            // One transaction record, one per file and one per recipient: two To addresses plus
            // one Cc give three e-mail records.
            Assert.Equal(new[] { "Transaction", "File", "Email", "Email", "Email" }, records.Select(r => r.Kind));
            // Every record carries the same transaction id.
            Assert.Single(records.Select(r => r.TransactionID).Distinct());
            // The apostrophe in the subject is expected doubled in the stored values.
            Assert.Equal(new object[] { From, "Bob''s numbers", "Body", "TEMPUSER", "", SiteName, 7, "127.0.0.1", "" }, records[0].Values);
            Assert.Equal(new object[] { "report.txt", 17L }, records[1].Values);
            // The last record is the Cc address, stored with the CC recipient type as an int.
            Assert.Equal(new object[] { "dave@example.test", (int)RecipientTypes.CC }, records[4].Values);
        }

        /// <summary>Values go into the mail text as they are, "$" included.</summary>
        [Fact]
        public void FillDataPutsValuesInLiterally()
        {
            var values = new System.Collections.Hashtable { { "%MESSAGE%", "It costs $0.99, not $$1." } };
            // "$0.99" and "$$1" come out unchanged, so dollar signs in a value are never treated
            // as substitution syntax.
            Assert.Equal("Note: It costs $0.99, not $$1.", GlobalFunction.FillData("Note: %MESSAGE%", values));
        }

        [Fact]
        public void ReportProblemMailsTheAdministrator()
        {
            // The sample's relative log folder, taken from the current folder as in the example.
            string current = System.Environment.CurrentDirectory;
            // The current folder is process-wide, so it is restored in finally; a relative LogPath
            // is resolved against it.
            System.Environment.CurrentDirectory = _env.Folder;
            Configuration.Adhoc.LogPath = "logs";
            try
            {
                Assert.True(EFTAdhoc.ReportProblem("Upload of report.txt failed"));
            }
            finally
            {
                System.Environment.CurrentDirectory = current;
            }

            SmtpSink.Message mail = _env.Smtp.Take().Single();
            // Sender, administrator address and subject come from the sample configuration.
            Assert.Equal("sat@example.test", mail.From);
            Assert.Equal(new[] { "admin@example.test" }, mail.Recipients);
            Assert.Equal("SAT Error Report system", mail.Subject);
            Assert.Contains("Upload of report.txt failed", mail.Body);
            // The day's log keeps every line of the report.
            string log = File.ReadAllText(Path.Combine(_env.Folder, "logs", "SAT_" + DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + ".log"));
            Assert.Contains("START -> ReportProblem", log);
            Assert.Contains("END -> ReportProblem", log);
        }

        [Fact]
        public void FriendlyNamesComeFromTheConfiguredLevelsUsersAndAreCached()
        {
            Configuration.Adhoc.UseSmartEmailTextBoxes = true;
            // The Staff settings level matches the one Settings names for smart e-mails on this
            // site.
            new Site(SiteName).CreateUserSetting("Staff", "Staff");
            new User(SiteName, "jroe") { FullName = "Jane Roe", Email = "jane.roe@example.test", UserSettingTemplate = "Staff" }.SaveGeneralSettings();

            // One address and one name fragment, separated by a semicolon; both resolve to the
            // same user.
            string[] result = EFTAdhoc.GetFriendlyName("jane.roe@example.test;Jane");
            // The first array holds the friendly names in parentheses, the second the matching
            // addresses, in input order.
            Assert.Equal("(Jane Roe);(Jane Roe)", result[0]);
            Assert.Equal("jane.roe@example.test;jane.roe@example.test", result[1]);

            // A user added later is seen by a fresh read, but not through the cached list.
            new User(SiteName, "msmith") { FullName = "Mark Smith", Email = "mark@example.test", UserSettingTemplate = "Staff" }.SaveGeneralSettings();
            // GetUsersforSmartEmails reads the users again and sees the new one, while
            // GetFriendlyName still uses its earlier list and returns the bare address.
            Assert.Contains(EFTAdhoc.GetUsersforSmartEmails(), u => u.Email == "mark@example.test");
            Assert.Equal("mark@example.test", EFTAdhoc.GetFriendlyName("mark@example.test")[0]);
        }

        [Fact]
        public void TryConnectCreatesAMissingSettingsLevelAndReportsAMissingSite()
        {
            Configuration.Adhoc.SettingsLevel = "NewLevel";
            List<string> errors = new List<string>();
            // A missing settings level is created with its template and its folder, without
            // reporting an error.
            EFTAdhoc.TryConnect(ref errors);
            Assert.Empty(errors);
            Assert.True(new UserTemplate(SiteName, "NewLevel").Exist());
            Assert.True(new Site(SiteName).doesFolderExist("/NewLevel/"));

            Configuration.Adhoc.SiteName = "NoSuchSite";
            // The errors list is passed by ref and was empty, so after this call it holds exactly
            // the missing-site message.
            EFTAdhoc.TryConnect(ref errors);
            Assert.Equal(new[] { "EFT Site 'NoSuchSite' doesn't exist in EFT Server." }, errors);
        }

        [Fact]
        public void ValidateConfigurationPassesTheSampleAndReportsAMissingSetting()
        {
            List<string> errors;
            // On failure the collected errors become the assertion message.
            Assert.True(Configuration.ValidateConfiguration(out errors), string.Join("\n", errors));

            NameValueCollection settings = _env.Settings();
            settings.Remove("SMTP.Server");
            // Reloading without SMTP.Server makes validation report exactly one error.
            Configuration.LoadConfiguration(settings);
            Assert.False(Configuration.ValidateConfiguration(out errors));
            Assert.Equal(new[] { "The SMTP.Server setting cannot be null or empty." }, errors);
        }

        /// <summary>
        /// Points the look-ups at slapd, bound anonymously. Mono's System.DirectoryServices closes a
        /// connection that is bound with a DN racily: Novell's Connection.shutdown sends the unbind and
        /// closes the socket before it aborts its reader thread, which meanwhile ends by itself (a
        /// NullReferenceException from DirectorySearcher.Dispose, or an ObjectDisposedException on the
        /// reader thread or a runtime abort that ends the test host). An anonymous or failed bind is
        /// closed without that race, so the credentials are checked with a failing bind.
        /// </summary>
        private void UseDirectory()
        {
            // With connection settings off, the look-ups bind anonymously as the summary above
            // requires.
            Configuration.ActiveDirectoryExtensions.ConnectionSettingEnabled = false;
            // The LDAP path combines the fixture's port with its base DN.
            Configuration.ActiveDirectoryExtensions.ConnectionSetting.Path = "LDAP://127.0.0.1:" + _slapd.Port + "/" + SlapdFixture.BaseDN;
        }

        private static adUser LoadedDirectory()
        {
            // A new adUser per call picks up whatever the test last set in Configuration.
            adUser directory = new adUser();
            directory.LoadConfiguration();
            return directory;
        }

        [Fact]
        public void DirectoryLooksUpUserPropertiesAndGroups()
        {
            UseDirectory();
            // A name in domain-prefix form resolves to the directory entry's mail attribute.
            Assert.Equal("jdoe@example.test", LoadedDirectory().GetUserProperty("EXAMPLE\\jdoe", "mail"));
            // An unknown user yields an empty string rather than an exception.
            Assert.Equal("", LoadedDirectory().GetUserProperty("EXAMPLE\\nobody", "mail"));
            Assert.True(LoadedDirectory().IsUserMemberOfGroup("EXAMPLE\\jdoe", "Senders"));
            Assert.False(LoadedDirectory().IsUserMemberOfGroup("EXAMPLE\\jdoe", "Admins"));
            // "Send" is only a prefix of "Senders", so group matching is exact.
            Assert.False(LoadedDirectory().IsUserMemberOfGroup("EXAMPLE\\jdoe", "Send"));
            // True when the user is in any of the listed groups.
            Assert.True(LoadedDirectory().IsUserMemberOf("jdoe", new[] { "Admins", "Senders" }));
            Assert.Contains(LoadedDirectory().GetUserMemberOfGroup("jdoe"), g => g.Contains("Senders"));
        }

        [Fact]
        public void DirectoryBindsWithTheAdminCredentialsWhenEnabled()
        {
            UseDirectory();
            Configuration.ActiveDirectoryExtensions.ConnectionSettingEnabled = true;
            Configuration.ActiveDirectoryExtensions.ConnectionSetting.DomainAdminUser = SlapdFixture.AdminDN;
            Configuration.ActiveDirectoryExtensions.ConnectionSetting.DomainAdminPass = "wrong";
            // The admin DN with a wrong password makes the bind fail, and that failure surfaces
            // from the look-up.
            Exception refused = Assert.ThrowsAny<Exception>(() => LoadedDirectory().GetUserProperty("EXAMPLE\\jdoe", "mail"));
            Assert.Contains("Invalid Credentials", refused.Message);
        }

        [Fact]
        public void LockedFromFieldMustBeTheSendersDirectoryMail()
        {
            UseDirectory();
            Configuration.ActiveDirectoryExtensions.SetFromFieldWithEmail = true;
            Configuration.Adhoc.LockFromField = true;
            Configuration.ActiveDirectoryExtensions.ValidateEmailAddressesFromAD = true;
            IPrincipal before = Thread.CurrentPrincipal;
            // The sender is taken from the thread principal, so it is set to the directory user
            // and restored in finally.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("EXAMPLE\\jdoe"), new string[0]);
            try
            {
                string password;
                string user = CreateTemporaryUser(out password);
                Finalize(user);
                // With the From field locked to the directory mail, a different From address is
                // refused.
                ApplicationException refused = Assert.Throws<ApplicationException>(() => EFTAdhoc.sendEmailNotifications(user, password, To, From, "", "", "Quarterly", "", false, false, new List<EFTFileInfo>()));
                Assert.Contains("E-mail field validation failed", refused.Message);

                // A From that equals jdoe's directory mail passes and is used as the mail's
                // sender.
                EFTAdhoc.sendEmailNotifications(user, password, To, "jdoe@example.test", "", "", "Quarterly", "", false, false, new List<EFTFileInfo>());
                Assert.Equal("jdoe@example.test", _env.Smtp.Take().Single().From);
            }
            finally
            {
                Thread.CurrentPrincipal = before;
            }
        }

        [Fact]
        public void TrialExpiresAfterTenFinalizedTransactionsAndStaysExpired()
        {
            // Registration's counter is static and file-backed, so it is pointed at the scratch
            // folder and zeroed first.
            Registration.DataFile = Path.Combine(_env.Folder, "SAT.dat");
            Registration.CurrentTransactions = 0;
            for (int i = 0; i < Registration.MAXTRANS; i++)
            {
                // Each finalize counts one transaction, so the version is still valid before each
                // of the MAXTRANS finalizes.
                Assert.False(Registration.IsVersionExpired());
                string password;
                Finalize(CreateTemporaryUser(out password));
            }
            Assert.True(Registration.IsVersionExpired());

            // The count is saved, zeroed in memory and read back by Initiate, so expiry survives a
            // reload from the data file.
            Registration.SaveState();
            Registration.CurrentTransactions = 0;
            Registration.Initiate();
            Assert.True(Registration.IsVersionExpired());
        }
    }
}
