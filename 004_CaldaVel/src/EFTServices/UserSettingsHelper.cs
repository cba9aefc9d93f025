/*
 * Returns a new, empty list of users for any site name and setting; neither argument is read.
 */
using System.Collections.Generic;
using System.Web;
using CaldaVel.EFTAdhoc;
using CaldaVel.EFTAdhoc.Common;
using CaldaVel.EFTAdhoc.Services;

using Trace = System.Diagnostics.Trace;

namespace CaldaVel.EFTServices
{
    public static class UserSettingsHelper
    {
        public static List<User> GetUsers(string SiteName, string UserSetting)
        {
            return new List<User>();
        }
    }
    
}
