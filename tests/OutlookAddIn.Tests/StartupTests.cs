using System.IO;
using Xunit;

namespace OutlookAddIn.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// Settings, policy, send options and the log configuration are all found under the
        /// add-in's folder, whichever form its code base URI takes.
        /// </summary>
        [Fact]
        public void AssemblyPathIsTheAddInsFolder()
        {
            Assert.True(Path.IsPathRooted(Assembly.AssemblyPath), Assembly.AssemblyPath);
            Assert.True(File.Exists(Path.Combine(Assembly.AssemblyPath, "OutlookAddIn.dll")), Assembly.AssemblyPath);
        }
    }
}
