using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI;
using OutlookHost;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("OutlookAddIn.Tests.UiThreadTestFramework", "OutlookAddIn.Tests")]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OutlookAddIn.Tests
{
    /// <summary>
    /// Before any test the one UI thread of the process starts (HOME, with Mono's registry and key
    /// store, is the test's own: test.runsettings). Mono's WinForms synchronization
    /// contexts all hand their work to the thread that made the first of them, which must therefore
    /// be this thread, pumping messages for the whole run. Tests run one at a time: the add-in's
    /// statics are per process.
    /// </summary>
    public sealed class UiThreadTestFramework : XunitTestFramework
    {
        public UiThreadTestFramework(IMessageSink pMessageSink) : base(pMessageSink)
        {
            var started = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Context = new WindowsFormsSynchronizationContext();
                var watcher = new System.Windows.Forms.Timer { Interval = 50 };
                watcher.Tick += (s, e) =>
                {
                    try { Tick?.Invoke(); }
                    catch (Exception) { } // a form that closed meanwhile is answered
                };
                watcher.Start();
                started.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            started.Wait();
        }

        public static SynchronizationContext Context { get; private set; }

        /// <summary>Runs on the UI thread every 50 ms, inside modal dialogs' loops too.</summary>
        public static event Action Tick;
    }

    /// <summary>
    /// The add-in started by the Outlook host stand-in on a UI thread that pumps messages, with a
    /// Workspaces server in-process on 127.0.0.1 and the add-in's settings saved in Mono's registry
    /// under an isolated HOME. The add-in's own dialogs are answered from DialogAnswers, a file
    /// dialog it opens gets the files queued in FilesToChoose.
    /// </summary>
    public sealed class HostHarness : IDisposable
    {
        public const string USER = "alice";
        public const string PASSWORD = "secret";
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(60);

        private readonly SynchronizationContext _ui;
        private readonly string _prefix;
        private readonly List<string> _messageBoxes = new List<string>();
        private readonly long _logStart;

        /// <param name="pSettings">Changes to the server's settings (User, Password, Versions, WorkspacesOAIConfig).</param>
        /// <param name="pHttps">The server speaks https with a self-signed certificate (InstallCertificate).</param>
        public HostHarness(Action<JObject> pSettings = null, bool pHttps = false)
        {
            Folder = Path.Combine(Path.GetTempPath(), "OutlookAddIn.Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            int port = FreePort();
            string scheme = pHttps ? "https" : "http";
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(OutlookAddIn.Assembly.AssemblyPath, "settings.json")));
            settings["WorkspacesOAIConfig"]["BaseUrl"] = $"{scheme}://127.0.0.1:{port}/";
            pSettings?.Invoke(settings);
            _prefix = $"{scheme}://127.0.0.1:{port}/";
            if (pHttps) InstallCertificate(port);
            StartServer(settings);

            // A fresh add-in: no cached policy, settings or packages from an earlier one.
            string config = Path.Combine(OutlookAddIn.Assembly.AssemblyPath, "config");
            if (Directory.Exists(config)) Directory.Delete(config, true);
            Program.SaveSettings(scheme + "://127.0.0.1", port, USER, PASSWORD);
            // Packages of this test's add-in only: an earlier one may still be finishing its own.
            var addinSettings = new OutlookAddIn.Settings.AddinSettings();
            addinSettings.LoadAllSettings();
            addinSettings.FileStorePath = Path.Combine(Folder, "store");
            addinSettings.SaveRegistryDestinedSettings();
            ThisAddIn.ApplicationExiting.Reset();
            _logStart = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;

            _ui = UiThreadTestFramework.Context;
            UiThreadTestFramework.Tick += AnswerDialogs;
            try
            {
                Ui(() =>
                {
                    Host = new Host();
                    Host.Start();
                });
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Where the add-in keeps its packages (FileStorePath\Packages).</summary>
        public string PackagesFolder
        {
            get { return Path.Combine(Folder, "store", "Packages"); }
        }

        /// <summary>The add-in's log (Logger.Load's default folder).</summary>
        public static string LogPath
        {
            get { return Path.Combine(OutlookAddIn.Assembly.AssemblyPath, "logs", OutlookAddIn.Log.Logger.LogFileName); }
        }

        public string Folder { get; private set; }
        public WorkspacesServer.Server Server { get; private set; }
        public Host Host { get; private set; }

        /// <summary>
        /// The texts of the message boxes the add-in showed (OutlookMessageBox) since the harness
        /// started; each is answered from MessageBoxAnswers.
        /// </summary>
        public string[] MessageBoxes
        {
            get { lock (_messageBoxes) return _messageBoxes.ToArray(); }
        }

        /// <summary>What the add-in logged since the harness started.</summary>
        public string Log
        {
            get
            {
                using (var reader = new StreamReader(new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    reader.BaseStream.Seek(_logStart, SeekOrigin.Begin);
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>How the next message boxes are answered; an empty queue answers Cancel.</summary>
        public Queue<DialogResult> MessageBoxAnswers { get; } = new Queue<DialogResult>();

        /// <summary>Captions of the add-in's own dialogs (Yes/No/Cancel questions) so far.</summary>
        public List<string> Dialogs { get; } = new List<string>();

        /// <summary>How the next of those dialogs are answered; an empty queue cancels them.</summary>
        public Queue<DialogResult> DialogAnswers { get; } = new Queue<DialogResult>();

        /// <summary>What the next file dialogs the add-in opens return; an empty queue cancels them.</summary>
        public Queue<string[]> FilesToChoose { get; } = new Queue<string[]>();

        /// <summary>The add-in's state object, as its ribbon holds it.</summary>
        public IAddinState State
        {
            get { return (IAddinState)typeof(RibbonExtensibility).GetField("_addinState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Ribbon); }
        }

        /// <summary>Runs on the UI thread, as Outlook's own calls into the add-in do.</summary>
        public T Ui<T>(Func<T> pFunc)
        {
            T result = default(T);
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                _ui.Post(s =>
                {
                    try { result = pFunc(); }
                    catch (Exception e) { failure = e; }
                    done.Set();
                }, null);
                Assert.True(done.Wait(TIMEOUT), "the UI thread did not answer");
            }

            if (failure != null) throw failure;
            return result;
        }

        public void Ui(Action pAction)
        {
            Ui(() => { pAction(); return 0; });
        }

        /// <summary>Polls (on the UI thread) until the condition holds; fails the test after the timeout.</summary>
        public void WaitFor(Func<bool> pCondition, string pWhat)
        {
            DateTime end = DateTime.UtcNow + TIMEOUT;
            while (!Ui(pCondition))
            {
                if (DateTime.UtcNow >= end) Assert.Fail("timed out waiting until " + pWhat + "; the add-in logged:\n" + Log); // read only then: the log may be elsewhere
                Thread.Sleep(100);
            }
        }

        /// <summary>Connected, and the server's policy loaded.</summary>
        public void WaitUntilEnabled()
        {
            WaitFor(() => State.IsConnected() && !State.IsDisabled(), "the add-in is connected and has the server's policy");
        }

        /// <summary>A file of pSize bytes in the harness folder.</summary>
        public string CreateFile(string pName, int pSize)
        {
            string path = Path.Combine(Folder, pName);
            var bytes = new byte[pSize];
            new Random(pSize).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public void Dispose()
        {
            UiThreadTestFramework.Tick -= AnswerDialogs;
            Ui(() => Host?.Dispose());

            Server.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Outlook closes and starts again on the same mail store: the add-in shuts down (its
        /// ItemSend handler goes with it), pWhileStopped runs, then a new add-in starts. The
        /// explorer stays open.
        /// </summary>
        public void RestartAddIn(Action pWhileStopped)
        {
            Ui(() => Host.AddIn.OnShutdown());
            typeof(Microsoft.Office.Interop.Outlook.InMemoryApplication).GetField("ItemSend", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Host.Application, null);
            pWhileStopped();
            ThisAddIn.ApplicationExiting.Reset();
            Ui(() =>
            {
                Host = new Host(Host.Application);
                Host.Start();
            });
        }

        /// <summary>The server starts again on the same port with other settings, its workspaces gone.</summary>
        public void RestartServer(Action<JObject> pSettings)
        {
            Server.Dispose();
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(Folder, "settings.json")));
            pSettings(settings);
            StartServer(settings);
        }

        private void StartServer(JObject pSettings)
        {
            File.WriteAllText(Path.Combine(Folder, "settings.json"), pSettings.ToString());
            Server = new WorkspacesServer.Server(_prefix, Path.Combine(Folder, "settings.json"), Path.Combine(Folder, "server"));
            Server.Start();
        }

        /// <summary>
        /// Mono's HttpListener serves https on a port with the certificate and private key it finds
        /// in ~/.config/.mono/httplistener/{port}.cer and {port}.pvk: one self-signed certificate
        /// for 127.0.0.1, made by openssl once per test run, which the machine does not trust.
        /// </summary>
        private static void InstallCertificate(int pPort)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            string certificate = Path.Combine(folder, "self-signed.cer"), key = Path.Combine(folder, "self-signed.pem");
            lock (typeof(HostHarness))
            {
                if (!_certificateMade)
                {
                    Directory.CreateDirectory(folder);
                    Openssl($"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout \"{key}\" -outform DER -out \"{certificate}\"");
                    Openssl($"rsa -in \"{key}\" -outform PVK -pvk-none -out \"{Path.ChangeExtension(key, ".pvk")}\"");
                    _certificateMade = true;
                }
            }

            File.Copy(certificate, Path.Combine(folder, pPort + ".cer"), true);
            File.Copy(Path.ChangeExtension(key, ".pvk"), Path.Combine(folder, pPort + ".pvk"), true);
        }

        private static bool _certificateMade;

        private static void Openssl(string pArguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo("openssl", pArguments) { UseShellExecute = false, RedirectStandardError = true };
            using (var openssl = System.Diagnostics.Process.Start(start))
            {
                string errors = openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                Assert.True(openssl.ExitCode == 0, "openssl " + pArguments + ": " + errors);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Modal dialogs run their own message loop on this thread, where this timer keeps ticking.
        /// </summary>
        private void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is OutlookAddIn.GUI.Forms.AbstractMessageBox)
                {
                    lock (Dialogs) Dialogs.Add(form.Text);
                    form.DialogResult = DialogAnswers.Count > 0 ? DialogAnswers.Dequeue() : DialogResult.Cancel;
                }
                else if (form.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
                {
                    lock (_messageBoxes) _messageBoxes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.DialogResult = MessageBoxAnswers.Count > 0 ? MessageBoxAnswers.Dequeue() : DialogResult.Cancel;
                }
                else if (form.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm")
                {
                    var dialog = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    string[] files = FilesToChoose.Count > 0 ? FilesToChoose.Dequeue() : null;
                    if (files == null)
                    {
                        form.DialogResult = DialogResult.Cancel;
                        continue;
                    }

                    // As if typed into the dialog's file name box, then Open pressed.
                    var fileName = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                    fileName.Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
                    typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { this, EventArgs.Empty });
                }
            }
        }
    }
}
