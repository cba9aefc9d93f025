/*
 * Describes a user's site, description and home folder, and reports whether the home folder is
 * usable without contacting the server.
 */
using System;
using SFTPCOMINTERFACELib;//.NET,Interop.SFTPCOMINTERFACELib
using sys = System;
using gs = CaldaVel;
using gf = CaldaVel.EFTAdhoc.Common;
using gfs = CaldaVel.EFTServices;


namespace CaldaVel.EFTServices
{
    /// <summary>
    /// Validate user settings and user data
    /// </summary>
    public class ClientSettings : gfs.Base
    {
        public string SiteName { get; set; }
        public string Description { get; set; }
        public string HomeFolder { get; set; }

        public TypesValidationUserSetting Status
        {
            get
            {
                // Checks run in order and stop at the first failure: null or "" gives
                // HomeFolderEmpty, "data/in" gives HomeFolderInvalidFormat, and "/data/in" gives
                // Valid.
                if (string.IsNullOrEmpty(HomeFolder))
                {
                    return TypesValidationUserSetting.HomeFolderEmpty;
                }
                if (!HomeFolder.StartsWith("/"))
                {
                    return TypesValidationUserSetting.HomeFolderInvalidFormat;
                }

                return TypesValidationUserSetting.Valid;
            }
        }

        public enum TypesValidationUserSetting
        {
            Valid,
            HomeFolderInvalidFormat,
            HomeFolderEmpty
        }
    }
}
