using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CaldaVel.EFTAdhoc.Common;
using CaldaVel.EFTAdhoc.Services;
using CaldaVel.EFTServices;

namespace Adhoc
{
    /// <summary>
    /// Example caller of the ad hoc send flow: does what the sending web page would do, printing
    /// each step's result. The file-transfer server is the stand-in of stubs/SFTPCOMInterface;
    /// mail goes to the SMTP server named in Adhoc.exe.config.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                return Run(args);
            }
            catch (ApplicationException e)
            {
                // The code's own errors, such as Error Code 10020 for an SMTP server that cannot be
                // reached: the page would show the message.
                Console.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// The stand-in server starts without users: adds Jane Roe and Mark Smith to each settings
        /// level that Adhoc.SmartEmailUsersSites names on the site, as its administrator would, for
        /// the address book to find.
        /// </summary>
        static void AddAddressBookUsers(SFTPCOMINTERFACELib.CISiteClass pSite)
        {
            foreach (string siteLevel in Configuration.Adhoc.SmartEmailUsersSites.Split(','))
            {
                string[] parts = siteLevel.Split(':');
                if (parts[0].Trim() == pSite.Name)
                {
                    string level = parts[1].Trim();
                    pSite.CreateSettingsLevel(level, level, false);
                    pSite.CreateUserEx("jroe", "Roe-Pass1", 0, "", "Jane Roe", false, false, level, SFTPCOMINTERFACELib.SFTPAdvBool.abInherited);
                    pSite.GetUserSettings("jroe").Email = "jane.roe@example.test";
                    pSite.CreateUserEx("msmith", "Smith-Pass1", 0, "", "Mark Smith", false, false, level, SFTPCOMINTERFACELib.SFTPAdvBool.abInherited);
                    pSite.GetUserSettings("msmith").Email = "mark.smith@example.test";
                }
            }
        }

        static int Run(string[] args)
        {
            if (args.Length == 2 && args[0] == "report")
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Configuration.LoadConfiguration();
                Console.WriteLine("ReportProblem: " + EFTAdhoc.ReportProblem(args[1]));
                return 0;
            }
            if (args.Length == 2 && args[0] == "names")
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Configuration.LoadConfiguration();
                AddAddressBookUsers(SFTPCOMINTERFACELib.ServerState.AddSite(Configuration.Adhoc.SiteName, Path.GetFullPath("EFTRoot")));
                // What the page's address field becomes: the names, then the mail addresses.
                string[] names = EFTAdhoc.GetFriendlyName(args[1]);
                Console.WriteLine("GetFriendlyName: " + names[0]);
                Console.WriteLine("                 " + names[1]);
                return 0;
            }
            if (args.Length < 7 || args[0] != "send")
            {
                Console.WriteLine("usage: Adhoc.exe send <to> <from> <cc> <bcc> <subject> <body> [file ...]");
                Console.WriteLine("       Adhoc.exe report <text>");
                Console.WriteLine("       Adhoc.exe names <addresses or names>");
                return 2;
            }
            string to = args[1], from = args[2], cc = args[3], bcc = args[4], subject = args[5], body = args[6];
            string[] files = new string[args.Length - 7];
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFullPath(args[7 + i]);
            }
            // Relative paths of the configuration (templates, logs) are taken from here.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            Configuration.LoadConfiguration();
            // The stand-in server starts empty: add the configured site and turn auditing (ARM) on,
            // as its administrator would.
            SFTPCOMINTERFACELib.ServerState.AddSite(Configuration.Adhoc.SiteName, Path.GetFullPath("EFTRoot"));
            SFTPCOMINTERFACELib.ServerState.EnableARM = true;

            Registration.DataFile = Path.GetFullPath("SAT.dat");
            Registration.Initiate();
            if (Registration.IsVersionExpired())
            {
                Console.WriteLine("The trial is used up: nothing is sent.");
                return 1;
            }

            List<string> errors;
            bool valid = Configuration.ValidateConfiguration(out errors);
            Console.WriteLine("ValidateConfiguration: " + valid);
            errors.ForEach(e => Console.WriteLine("  " + e));
            if (!valid)
            {
                return 1;
            }

            EFTAdhoc.EFTAdhocValidationStatus status = EFTAdhoc.validate(to, from, cc, bcc, subject, body, false, false, files);
            Console.WriteLine("validate: " + status);
            if (status != EFTAdhoc.EFTAdhocValidationStatus.Ok)
            {
                return 1;
            }

            string user = EFTAdhoc.GenerateTemporaryAccount();
            Console.WriteLine("GenerateTemporaryAccount: " + user);
            string password = EFTAdhoc.GeneratePassword(user);
            Console.WriteLine("GeneratePassword: " + password);
            EFTAdhoc.createTemporaryUser(user, password);
            Console.WriteLine("createTemporaryUser: done");

            User tempUser = new User(Configuration.Adhoc.SiteName, user);
            tempUser.LoadGeneralSettings();
            string folder = new Site(Configuration.Adhoc.SiteName).GetPhysicalPath(tempUser.HomeFolder);
            List<EFTFileInfo> sent = new List<EFTFileInfo>();
            foreach (string file in files)
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
                sent.Add(new EFTFileInfo { Filename = Path.GetFileName(file), Size = new FileInfo(file).Length });
            }
            Console.WriteLine("copied " + files.Length + " file(s) to " + folder);

            EFTAdhoc.finalizeTemporaryUserInformation(user, to, "", "", "", to, "", "", "", "", false);
            Registration.SaveState();
            Console.WriteLine("finalizeTemporaryUserInformation: done, trial transactions left: " + Registration.RemainingTransactions);

            EFTAdhoc.sendEmailNotifications(user, password, to, from, cc, bcc, subject, body, false, false, sent);
            Console.WriteLine("sendEmailNotifications: done");

            bool logged = EFTAdhoc.logTransactionToDatabase("127.0.0.1", user, password, EFTAdhoc.GetExpirationDays(), from, to, cc, bcc, subject, body, sent);
            Console.WriteLine("logTransactionToDatabase: " + logged);
            // The stand-in server started without records: all of them are this transaction's.
            Console.WriteLine("audit records: " + SFTPCOMINTERFACELib.ServerState.AuditRecords.Count);

            if (Configuration.Adhoc.PasswordEmailOffset > 0)
            {
                // The password mail is sent on a pool thread after PasswordEmailOffset seconds; it
                // would die with this program, where the page's process lives on.
                Console.WriteLine("waiting " + (Configuration.Adhoc.PasswordEmailOffset + 5) + " s for the delayed password mail");
                Thread.Sleep((Configuration.Adhoc.PasswordEmailOffset + 5) * 1000);
            }
            return 0;
        }
    }
}
