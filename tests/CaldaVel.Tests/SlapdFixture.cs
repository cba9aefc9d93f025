// Starts Debian's slapd for the directory tests: a temporary configuration and database, bound to
// 127.0.0.1 on a free port, holding one user with mail and memberOf (memberof overlay) and one group.
// Stopped by its process id.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CaldaVel.Tests
{
    public sealed class SlapdFixture : IDisposable
    {
        /// <summary>
        /// The suffix under which all entries below are created.
        /// </summary>
        public const string BaseDN = "dc=example,dc=test";
        public const string AdminDN = "cn=admin,dc=example,dc=test";
        /// <summary>
        /// Written into slapd.conf as rootpw and used by ldapadd to bind as the root DN.
        /// </summary>
        public const string AdminPassword = "secret";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "caldavel-slapd-" + Guid.NewGuid().ToString("N"));
        private readonly Process _slapd;

        public int Port { get; private set; }

        public SlapdFixture()
        {
            // The database folder must exist before slapd starts, since the configuration points
            // at it.
            Directory.CreateDirectory(Path.Combine(_folder, "db"));
            // Binding port 0 lets the system pick a free port; it is released at once so slapd can
            // take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string config = Path.Combine(_folder, "slapd.conf");
            // The schemas supply inetOrgPerson and groupOfNames, and the memberof overlay adds
            // memberOf to users listed as group members; the trailing empty string ends the file
            // with a newline.
            File.WriteAllText(config, string.Join("\n",
                "include /etc/ldap/schema/core.schema",
                "include /etc/ldap/schema/cosine.schema",
                "include /etc/ldap/schema/inetorgperson.schema",
                "modulepath /usr/lib/ldap",
                "moduleload back_mdb",
                "moduleload memberof",
                "database mdb",
                "suffix \"" + BaseDN + "\"",
                "rootdn \"" + AdminDN + "\"",
                "rootpw " + AdminPassword,
                "directory " + Path.Combine(_folder, "db"),
                "overlay memberof", ""));
            // -d keeps slapd in the foreground, so the started process is slapd itself.
            _slapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd",
                "-d 0 -f " + config + " -h ldap://127.0.0.1:" + Port + "/") { UseShellExecute = false });
            // Data can only be loaded once slapd is accepting connections.
            WaitForPort();

            string ldif = Path.Combine(_folder, "data.ldif");
            // The base entry comes first since the others sit under it, and the user precedes the
            // group that lists it; blank lines separate the entries.
            File.WriteAllText(ldif, string.Join("\n",
                "dn: " + BaseDN, "objectClass: dcObject", "objectClass: organization", "o: example", "dc: example", "",
                "dn: uid=jdoe," + BaseDN, "objectClass: inetOrgPerson", "uid: jdoe", "cn: John Doe", "sn: Doe", "mail: jdoe@example.test", "",
                "dn: CN=Senders," + BaseDN, "objectClass: groupOfNames", "cn: Senders", "member: uid=jdoe," + BaseDN, ""));
            Process add = Process.Start(new ProcessStartInfo("ldapadd",
                "-x -H ldap://127.0.0.1:" + Port + "/ -D " + AdminDN + " -w " + AdminPassword + " -f " + ldif) { UseShellExecute = false, RedirectStandardOutput = true });
            // Output is read to the end before waiting, so a full pipe cannot block ldapadd.
            add.StandardOutput.ReadToEnd();
            add.WaitForExit();
            if (add.ExitCode != 0) throw new InvalidOperationException("ldapadd failed with exit code " + add.ExitCode);
        }

        private void WaitForPort()
        {
            // Up to 100 attempts 100 ms apart, about ten seconds in all.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // A successful connection is closed at once; only the fact that it connected
                    // matters.
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("slapd did not start on port " + Port);
        }

        public void Dispose()
        {
            // The process is killed and awaited before its database folder is deleted.
            _slapd.Kill();
            _slapd.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }
}
