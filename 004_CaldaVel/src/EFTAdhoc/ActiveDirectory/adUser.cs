/*
 * Looks up a user's directory entry and reads attribute values from it, with helpers for group
 * membership built on top. GetUserProperties fills the inherited SearchFilter template's
 * %USER.LOGIN% and %USER.DOMAIN% tokens, and %USER.SID% for Windows identities. It then runs the
 * inherited FindOne and restores the template afterwards. Every other lookup in the class goes
 * through it. The string overloads wrap a login name in a GenericIdentity so they share the same
 * path. Group checks read the "memberOf" values and compare the requested name with either the
 * whole DN or its leading CN value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using System.Security.Principal;
using CaldaVel.EFTAdhoc.Common;

namespace CaldaVel.EFTAdhoc.ActiveDirectory
{
    /// <summary>
    /// Relies on SearchFilter, FindOne and LoadConfiguration from adConfiguration.
    /// GetUserProperties changes SearchFilter on this instance for the length of each search.
    /// </summary>
    public class adUser : adConfiguration
    {
        public List<string> GetUserProperties(IIdentity UserIdentity, string Property)
        {
            List<string> propertiesFound = new List<string>();

            if (UserIdentity.Name != "")
            {
                GlobalFunction.Log("    GetUserProperties -> [" + UserIdentity.Name + "]", LogLevelTypes.Info);

                // Both parts are escaped before substitution. A name containing '*' or '(' becomes
                // \2a or \28 and so cannot widen or break the filter.
                string newFilter = SearchFilter.Replace("%USER.LOGIN%", EscapeLdapFilterValue(RemoveDomainFromUsername(UserIdentity.Name))).Replace("%USER.DOMAIN%", EscapeLdapFilterValue(RemoveUsernameFromDomain(UserIdentity.Name)));
                GlobalFunction.Log("    NewFilterUsername =  [" + newFilter + "]", LogLevelTypes.Verbose);

                GlobalFunction.Log("Checking for Windows Identity", LogLevelTypes.Verbose);
                // Only a WindowsIdentity carries a SID. For a GenericIdentity, such as the ones
                // the string overloads create, any %USER.SID% token stays in the filter unchanged.
                WindowsIdentity windowsIdentity = UserIdentity as WindowsIdentity;
                if (windowsIdentity != null)
                {
                    GlobalFunction.Log("User SID: " + windowsIdentity.User.ToString(), LogLevelTypes.Verbose);
                    newFilter = newFilter.Replace("%USER.SID%", windowsIdentity.User.ToString());
                }
                else
                {
                    GlobalFunction.Log("Windows Identity not available", LogLevelTypes.Verbose);                    
                }


                // SearchFilter holds the filled filter during the search and the template is
                // restored afterwards, so later calls on the same instance start from the tokens.
                string templateFilter = SearchFilter;
                SearchFilter = newFilter;                
                SearchResult oSearchResult;
                try { oSearchResult = FindOne(); }
                finally { SearchFilter = templateFilter; }

                // FindOne returning null means no entry matched, and the list stays empty.
                if (oSearchResult != null)
                {
                    // A multi-valued attribute such as memberOf yields one list entry per value,
                    // converted with ToString.
                    for (int i = 0; i < oSearchResult.Properties[Property].Count; i++)
                    {
                        propertiesFound.Add(oSearchResult.Properties[Property][i].ToString());
                    }
                }
            }

            return propertiesFound;
        }

        /// <summary>
        /// Replaces the LDAP filter special characters (backslash, '*', '(', ')' and NUL) with a
        /// backslash and two hex digits, and copies every other character unchanged. Example: "a*b"
        /// becomes "a\2ab". Each character is handled once, so a backslash the method itself adds
        /// is never escaped again.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Wraps the login name in a GenericIdentity, so no SID is substituted on this path.
        /// </summary>
        public List<string> GetUserProperties(string loginName, string Property)
        {
            IIdentity oTmpIdentity = new GenericIdentity(loginName);
            return GetUserProperties(oTmpIdentity, Property);
        }

        /// <summary>
        /// Returns only the first value, or "" when the name is empty or the attribute has no
        /// value. Suited to single-valued attributes.
        /// </summary>
        public string GetUserProperty(IIdentity UserIdentity, string Property)
        {
            if (UserIdentity.Name != "")
            {
                string sUserName = RemoveDomainFromUsername(UserIdentity.Name);
                List<string> oPropertyValues = GetUserProperties(UserIdentity, Property);
                if (oPropertyValues.Count > 0)
                {
                    return oPropertyValues[0].ToString();
                }
                return "";
            }
            else
            {
                return "";
            }
        }

        public string GetUserProperty(string loginName, string Property)
        {
            IIdentity oTmpIdentity = new GenericIdentity(loginName);
            return GetUserProperty(oTmpIdentity, Property);
        }

        /// <summary>
        /// Trims both inputs and strips any domain prefix from the user. It then checks each
        /// memberOf value, returning true on the first match and false when there are no values or
        /// none match.
        /// </summary>
        public bool IsUserMemberOfGroup(string strLoggedInUser, string groupName)
        {
            groupName = groupName.Trim();
            strLoggedInUser = strLoggedInUser.Trim();
            strLoggedInUser = RemoveDomainFromUsername(strLoggedInUser);
            List<string> groups = new List<string>();

            GlobalFunction.Log("START -> IsUserMemberOfGroup from AD", LogLevelTypes.Events);
            GlobalFunction.Log("    [" + strLoggedInUser + "] User logged in ", LogLevelTypes.Info);
            GlobalFunction.Log("    [" + groupName + "] groupName ", LogLevelTypes.Info);

            groups = GetUserProperties(strLoggedInUser, "memberOf");

            if (groups.Count > 0)
            {
                foreach (string group in groups)
                {
                    // Matches the full DN or the first RDN's CN value exactly, so the group "Sales"
                    // does not match "CN=SalesAdmins,...".
                    string groupCn = group.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) ? group.Split(',')[0].Substring(3) : group;
                    // A value without the "CN=" prefix is compared only as a whole. Example:
                    // "CN=Sales,OU=Groups,DC=x" yields the CN "Sales" through
                    // Split(',')[0].Substring(3). Both comparisons ignore case.
                    if (string.Equals(group, groupName, StringComparison.OrdinalIgnoreCase) || string.Equals(groupCn, groupName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns short group names. A value containing "CN=" keeps its first comma-separated part
        /// with "CN=" removed, so "CN=Sales,OU=Groups" becomes "Sales". Other values are kept as
        /// they are.
        /// </summary>
        public List<string> GetUserMemberOfGroup(string strLoggedInUser)
        {
            List<string> groups = new List<string>();
            foreach (string group in GetUserProperties(strLoggedInUser, "memberOf"))
            {
                if (group.Contains("CN="))
                {
                    groups.Add(group.Split(',')[0].Replace("CN=", ""));
                }
                else
                {
                    groups.Add(group);
                }
            }

            return groups;
        }

        public string RemoveDomainFromUsername(string usernameWithDomain)
        {
            int pos = usernameWithDomain.IndexOf("\\");
            if (pos > 0)
            {
                usernameWithDomain = usernameWithDomain.Remove(0, pos + 1);
            }
            return usernameWithDomain;
        }

        /// <summary>
        /// Keeps the text before the first backslash. A bare login with no backslash is returned
        /// whole, so "user1" fills both the login and the domain token.
        /// </summary>
        public string RemoveUsernameFromDomain(string usernameWithDomain)
        {
            int pos = usernameWithDomain.IndexOf("\\");
            if (pos > 0)
            {
                usernameWithDomain = usernameWithDomain.Remove(pos);
            }
            return usernameWithDomain;
        }

        /// <summary>
        /// Builds a separate adUser and calls LoadConfiguration on it, so the checks use that newly
        /// loaded configuration rather than this instance's state. Each group name causes its own
        /// directory search. The method stops at the first match and returns false for an empty
        /// array.
        /// </summary>
        public bool IsUserMemberOf(string UserName, string[] GroupNames)
        {
            adUser oadUser = new adUser();
            oadUser.LoadConfiguration();
            for (int i = 0; i < GroupNames.Length; i++)
            {
                if (oadUser.IsUserMemberOfGroup(UserName, GroupNames[i].Trim()))
                    return true;
            }

            return false;
        }
    }
}
