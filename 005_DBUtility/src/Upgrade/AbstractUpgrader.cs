/*
 * Base class for upgraders that move a database from one version to another. The constructor
 * parses both version strings into DatabaseVersion objects once. Subclasses provide Upgrade and
 * VerifyStateForUpgrade.
 */
namespace DBUtility.Upgrade {
    internal abstract class AbstractUpgrader : IUpgrader {
        protected AbstractUpgrader(string pUpgradesFrom, string pUpgradesTo, string pDescription) {
            UpgradesFrom = new DatabaseVersion(pUpgradesFrom);
            UpgradesTo = new DatabaseVersion(pUpgradesTo);
            Description = pDescription;
        }

        public DatabaseVersion UpgradesFrom { get; private set; }
        public DatabaseVersion UpgradesTo { get; private set; }
        public string Description { get; private set; }
        public IUpgradeEnvironment UpgradeEnvironment { get; set; }

        public abstract void Upgrade(IUpgradeEnvironment pUpgradeEnvironment);
        public abstract bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment);

        public override string ToString() {
            // The null-conditional calls let a null version print as empty instead of throwing;
            // the output is the from version, " -> ", the to version, " - ", then the description.
            return string.Empty + UpgradesFrom?.ToString() + " -> " + UpgradesTo?.ToString() + " - " + Description;
        }
    }
}
