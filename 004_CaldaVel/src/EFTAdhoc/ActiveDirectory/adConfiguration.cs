/*
 * Turns the directory settings into one directory lookup. LoadConfiguration copies the values from
 * Configuration.ActiveDirectoryExtensions into the public properties, and FindOne builds a
 * connection and a searcher from those properties and returns the first match. LoadConfiguration,
 * or setting the properties directly, has to come before FindOne, because FindOne reads only the
 * properties.
 */
using System;
using System.DirectoryServices;
using CaldaVel.EFTAdhoc.Common;

namespace CaldaVel.EFTAdhoc.ActiveDirectory
{
    /// <summary>
    /// Directory connection and query settings, taken from Configuration.ActiveDirectoryExtensions
    /// by LoadConfiguration, and the search that runs them.
    /// </summary>
    public class adConfiguration
    {
        public bool ConnectionSettingEnabled { get; set; }
        public string Path { get; set; }
        public string AuthenticationMethod { get; set; }
        public string DomainAdminUser { get; set; }
        public string DomainAdminPass { get; set; }
        public string Attributes { get; set; }
        public string SearchFilter { get; set; }
        public string SenderEmailDisplayAttribute { get; set; }
        public string Scope { get; set; }

        /// <summary>
        /// Copies the values as they are at the time of the call, so later changes to Configuration
        /// are not seen until this runs again.
        /// </summary>
        public void LoadConfiguration()
        {
            ConnectionSettingEnabled = Configuration.ActiveDirectoryExtensions.ConnectionSettingEnabled;
            Path = Configuration.ActiveDirectoryExtensions.ConnectionSetting.Path;
            AuthenticationMethod = Configuration.ActiveDirectoryExtensions.ConnectionSetting.AuthenticationMethod;
            DomainAdminUser = Configuration.ActiveDirectoryExtensions.ConnectionSetting.DomainAdminUser;
            DomainAdminPass = Configuration.ActiveDirectoryExtensions.ConnectionSetting.DomainAdminPass;
            Attributes = Configuration.ActiveDirectoryExtensions.QuerySetting.Attributes;
            SearchFilter = Configuration.ActiveDirectoryExtensions.QuerySetting.SearchFilter;
            SenderEmailDisplayAttribute = Configuration.ActiveDirectoryExtensions.QuerySetting.SenderEmailDisplayAttribute;
            Scope = Configuration.ActiveDirectoryExtensions.QuerySetting.Scope;
        }

        /// <summary>
        /// Runs SearchFilter from Path, with the admin credentials when the connection settings are
        /// enabled. Attributes is a comma-separated list of the properties to load (all when empty);
        /// AuthenticationMethod and Scope name an AuthenticationTypes and a SearchScope value.
        /// </summary>
        protected SearchResult FindOne()
        {
            DirectoryEntry root;
            if (ConnectionSettingEnabled)
            {
                // Enum.Parse ignores case and accepts comma-separated flag names such as "Secure,
                // Sealed". An unknown name throws before any entry is created.
                AuthenticationTypes authentication = String.IsNullOrEmpty(AuthenticationMethod) ? AuthenticationTypes.Secure : (AuthenticationTypes)Enum.Parse(typeof(AuthenticationTypes), AuthenticationMethod, true);
                root = new DirectoryEntry(Path, DomainAdminUser, DomainAdminPass, authentication);
            }
            else
            {
                root = new DirectoryEntry(Path);
            }
            // Both the entry and the searcher are disposed on return, and also when Enum.Parse on
            // Scope throws.
            using (root)
            using (DirectorySearcher searcher = new DirectorySearcher(root, SearchFilter))
            {
                if (!String.IsNullOrEmpty(Attributes))
                {
                    // Example: "mail; displayName," loads only mail and displayName, because empty
                    // entries are dropped and spaces are trimmed.
                    foreach (string attribute in Attributes.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        searcher.PropertiesToLoad.Add(attribute.Trim());
                    }
                }
                if (!String.IsNullOrEmpty(Scope))
                {
                    // An unknown name throws. When Scope is empty, the searcher keeps its default,
                    // Subtree.
                    searcher.SearchScope = (SearchScope)Enum.Parse(typeof(SearchScope), Scope, true);
                }
                // Null when nothing matches the filter.
                return searcher.FindOne();
            }
        }
    }
}
