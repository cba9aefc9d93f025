using System.Resources;
using log4net;

namespace DBUtility
{
    /// <summary>
    /// The DBUtilityOption enumeration, used to reference the command line options that are passed to this utility.
    /// </summary>
    public enum DBUtilityOption
    {
        /// <summary>
        /// Each name maps to a resource key "Option_" plus the name, so renaming a member changes
        /// which command-line text is looked up.
        /// </summary>
        Preview,
        PreviewWithExecution,
        Install,
        Upgrade,
        InstallerDir,
        InstallationDir,
        AppDataDir,
        DatabaseType,
        ScriptsDir,
        BackupDir,
        ConnectionString,
        PlugInsDir,
        LicenseCode,
        CreateU2K,
        Language
    }
}
