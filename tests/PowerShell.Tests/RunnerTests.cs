/*
 * Runs PowerShell scripts through Runner.RunScript, with a context object over a native variable
 * store backed by a plain dictionary. Every test gets a fresh Runner, store and log; Run passes
 * them to RunScript with a timeout that defaults to 30 seconds. Tests read the dictionary and the
 * prefixed log lines back to see what the script did, and Dispose closes the runner after each
 * test.
 */
using System;
using System.Collections.Generic;
using PowerShellRunner;
using ServerHost;
using Xunit;

namespace PowerShell.Tests
{
    /// <summary>
    /// Scripts run with a native variable store wrapped in ContextVariablesWrapper, as the server joins them.
    /// </summary>
    public class RunnerTests : IDisposable
    {
        private readonly Runner _runner = new Runner();
        /// <summary>
        /// The single entry gives scripts a variable to read, and SetVariable calls show up in this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _store = new Dictionary<string, string> { { "user", "bob" } };
        private readonly ListLogWriter _log = new ListLogWriter();
        private readonly PowerShellRunner.IContextVariables _variables;

        /// <summary>
        /// The constructor is unsafe because the native store is created here.
        /// </summary>
        public unsafe RunnerTests()
        {
            _variables = new ContextVariablesWrapper(NativeServer.CreateVariables(_store));
        }

        public void Dispose()
        {
            _runner.Close();
        }

        private void Run(string script, double seconds = 30)
        {
            _runner.RunScript(script, _variables, TimeSpan.FromSeconds(seconds), _log);
        }

        [Fact]
        public void RunScript_ReadsAndSetsContextVariables()
        {
            // Write-Warning output reaches the log as the one and only warning line.
            Run("$u = $EFT_CONTEXT.GetVariable('user'); Write-Warning \"hello $u\"; $EFT_CONTEXT.SetVariable('greeting', \"hi $u\")");
            Assert.Equal("hi bob", _store["greeting"]);
            Assert.Equal(new[] { "WARNING: hello bob" }, _log.Lines);
        }

        [Fact]
        public void RunScript_ThrowingScriptRaisesItsMessage()
        {
            var e = Assert.Throws<PowerShellException>(() => Run("throw 'boom'"));
            Assert.Equal("boom", e.Message);
        }

        [Fact]
        public void RunScript_TimeoutStopsScriptAndPoolRunsNext()
        {
            // A one-second limit against a 20-second sleep forces the timeout.
            var e = Assert.Throws<PowerShellException>(() => Run("Start-Sleep 20", 1));
            Assert.Equal("timeout", e.Message);
            // The same runner still runs a script and sets a variable, so the timed-out script no
            // longer holds it.
            Run("$EFT_CONTEXT.SetVariable('after', 'yes')");
            Assert.Equal("yes", _store["after"]);
        }

        [Fact]
        public void RunScript_MissingVariableErrorReachesLogger()
        {
            // A missing variable does not throw out of RunScript; it is reported to the log as an
            // error.
            Run("$EFT_CONTEXT.GetVariable('nobody')");
            Assert.Contains(_log.Lines, l => l.StartsWith("ERROR: ") && l.Contains("context variable 'nobody' not found"));
        }

        private class ListLogWriter : ILogWriter
        {
            public readonly List<string> Lines = new List<string>();
            public void Debug(string msg) { Lines.Add("DEBUG: " + msg); }
            public void Error(string msg) { Lines.Add("ERROR: " + msg); }
            public void Info(string msg) { Lines.Add("INFO: " + msg); }
            public void Verbose(string msg) { Lines.Add("VERBOSE: " + msg); }
            public void Warning(string msg) { Lines.Add("WARNING: " + msg); }
            public void Exception(string msg) { Lines.Add("EXCEPTION: " + msg); }
        }
    }
}
