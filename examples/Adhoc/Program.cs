using System;
using System.Collections.Generic;
using System.IO;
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
            if (args.Length == 2 && args[0] == "report")
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Configuration.LoadConfiguration();
                Console.WriteLine("ReportProblem: " + EFTAdhoc.ReportProblem(args[1]));
                return 0;
            }
            if (args.Length < 7 || args[0] != "send")
            {
                Console.WriteLine("usage: Adhoc.exe send <to> <from> <cc> <bcc> <subject> <body> [file ...]");
                Console.WriteLine("       Adhoc.exe report <text>");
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
            // The stand-in server starts empty: add the configured site, as its administrator would.
            SFTPCOMINTERFACELib.ServerState.AddSite(Configuration.Adhoc.SiteName, Path.GetFullPath("EFTRoot"));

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
            return 0;
        }
    }
}
