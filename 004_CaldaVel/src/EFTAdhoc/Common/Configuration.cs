/*
 * Holds the adhoc application's settings as static fields grouped in nested structs, fills them
 * from name/value settings, and checks them before use, alongside a set of shared helpers.
 * Validation reads only the static fields, so LoadConfiguration has to run first or the required
 * settings report as missing. Validation gathers every problem into one list, may create the log
 * directory, and finally asks the EFT service to try a connection. GlobalFunction supplies file
 * logging driven by Adhoc.UseLogFiles, LogLevel and LogPath, pattern checks for URLs and emails,
 * random strings from a cryptographic source, base64 conversion, parsing of "name (key:value)"
 * strings and keyword substitution in templates. All of this state is static and shared across the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CaldaVel.EFTAdhoc.Common
{
    #region Configuration
    /// <summary>
    /// Adhoc Configuration
    /// </summary>
    public struct Configuration
    {
        #region Configuration  Function
        /// <summary>
        /// Validate all mandatory fields from SAT Configuration
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool ValidateConfiguration(out List<string> errorMessage)
        {
            // Every check below appends its own message and none returns early, so the caller
            // receives all problems at once; the list reaches the caller through the out parameter
            // even when it stays empty.
            errorMessage = new List<string>();

            // These fields are read from the static settings; before LoadConfiguration fills them,
            // the strings are still null and fail these checks.
            if (string.IsNullOrEmpty(EFTServerRemoteAdministration.Server))
            {
                errorMessage.Add("The EFTServerRemoteAdministration.Server setting cannot be null or empty.");
            }
            // Zero is also what LoadConfiguration stores when the port key is absent, so this
            // check catches a missing setting as well as an explicit 0.
            if (EFTServerRemoteAdministration.Port == 0)
            {
                errorMessage.Add("The EFTServerRemoteAdministration.Port setting cannot be 0.");
            }
            if (string.IsNullOrEmpty(EFTServerRemoteAdministration.AdminUsername))
            {
                errorMessage.Add("The EFTServerRemoteAdministration.AdminUsername setting cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(EFTServerRemoteAdministration.AdminPassword))
            {
                errorMessage.Add("The EFTServerRemoteAdministration.AdminPassword setting cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(Adhoc.FileServerHostURL))
            {
                errorMessage.Add("The Adhoc.FileServerHostURL setting cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(Adhoc.SiteName))
            {
                errorMessage.Add("The Adhoc.SiteName setting cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(Adhoc.SettingsLevel))
            {
                errorMessage.Add("The Adhoc.SettingsLevel setting cannot be null or empty.");
            }
            // The format check runs only when a value exists, so an empty address yields one
            // message rather than two.
            if (string.IsNullOrEmpty(Adhoc.SystemEmail))
            {
                errorMessage.Add("The Adhoc.SystemEmail setting cannot be null or empty.");
            }
            else
            {
                if (!GlobalFunction.IsEmail(Adhoc.SystemEmail))
                {
                    errorMessage.Add("The Adhoc.SystemEmail setting is not a valid email address.");
                }
            }
            if (string.IsNullOrEmpty(MailContent.URLPattern))
            {
                errorMessage.Add("The MailContent.URLPattern setting cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(SMTP.Server))
            {
                errorMessage.Add("The SMTP.Server setting cannot be null or empty.");
            }
            if (SMTP.Port == 0)
            {
                errorMessage.Add("The SMTP.Port setting cannot be 0.");
            }
            // -1 is the lowest accepted value, so -1 and every value from 0 upward pass, while -2
            // is reported.
            if (Adhoc.Expirydays < -1)
            {
                errorMessage.Add("The Adhoc.Expirydays setting cannot be less than -1.");
            }
            // Lengths of 10 and above pass; an absent key loads as 0, which is reported here.
            if (Adhoc.TempUserNameLength < 10)
            {
                errorMessage.Add("The Adhoc.TempUserNameLength setting cannot be less than 10.");
            }
            // The log path matters only when file logging is on. A missing directory is created
            // now, so validation can change the file system, and a failure to create it is
            // reported with its exception message instead of being thrown.
            if (Adhoc.UseLogFiles)
            {
                if (!string.IsNullOrEmpty(Adhoc.LogPath))
                {
                    if (!System.IO.Directory.Exists(Adhoc.LogPath))
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(Adhoc.LogPath);
                        }
                        catch(Exception ex)
                        {
                            errorMessage.Add(string.Format("The Adhoc.LogPath cannot be created in {0}. Exception.Message {1}",Adhoc.LogPath,ex.Message));
                        }
                    }
                }
                else
                {
                    errorMessage.Add("The Adhoc.LogPath cannot be null or empty when Adhoc.UseLogFiles is true.");
                }
            }
            // With filtering on, both domain lists must be present, but an empty string passes
            // because only null is tested.
            if (Adhoc.EnableEmailFiltering)
            {
                if (Adhoc.WhiteListDestinationDomain == null)
                {
                    errorMessage.Add("The Adhoc.WhiteListDestinationDomain setting cannot be null when Adhoc.EnableEmailFiltering is true.");
                }
                if (Adhoc.BlackListDestinationDomain == null)
                {
                    errorMessage.Add("The Adhoc.BlackListDestinationDomain setting cannot be null when Adhoc.EnableEmailFiltering is true.");
                }
            }

            // A logo file name is required unless the logo attachment is turned off.
            if (!MailContent.RemoveImageLogoAttachment && string.IsNullOrEmpty(MailContent.ImageLogoFileName))
            {
                errorMessage.Add("The MailContent.ImageLogoFileName setting cannot be null or empty when MailContent.RemoveImageLogoAttachment is false.");
            }
            // BasicDigest needs a user name and a password; NTLMChallenge, checked next, also
            // needs a domain. No credentials are checked for any other method.
            if (SMTP.AuthenticateMethod == Common.SMTPAuthenticateTypes.BasicDigest)
            {
                if (string.IsNullOrEmpty(SMTP.SendUserName))
                {
                    errorMessage.Add("The SMTP.SendUserName setting cannot be null or empty. when SMTP.AuthenticateMethod is BasicDigest");

                }
                if (string.IsNullOrEmpty(SMTP.SendPassword))
                {
                    errorMessage.Add("The SMTP.SendPassword setting cannot be null or empty. when SMTP.AuthenticateMethod is BasicDigest");
                }
            }

            if (SMTP.AuthenticateMethod == Common.SMTPAuthenticateTypes.NTLMChallenge)
            {
                if (string.IsNullOrEmpty(SMTP.SendUserName))
                {
                    errorMessage.Add("The SMTP.SendUserName setting cannot be null or empty. when SMTP.AuthenticateMethod is NTLMChallenge");

                }
                if (string.IsNullOrEmpty(SMTP.SendPassword))
                {
                    errorMessage.Add("The SMTP.SendPassword setting cannot be null or empty. when SMTP.AuthenticateMethod is NTLMChallenge");
                }
                if (string.IsNullOrEmpty(SMTP.Domain))
                {
                    errorMessage.Add("The SMTP.Domain setting cannot be null or empty. when SMTP.AuthenticateMethod is NTLMChallenge");
                }
            }

            // Active Directory settings are checked only when the From field is filled from the
            // directory. Path and authentication method matter only when the connection setting is
            // enabled, while the query attributes and scope are required in every case in this
            // mode.
            if (ActiveDirectoryExtensions.SetFromFieldWithEmail)
            {
                if (ActiveDirectoryExtensions.ConnectionSettingEnabled)
                {
                    if (string.IsNullOrEmpty(ActiveDirectoryExtensions.ConnectionSetting.Path))
                    {
                        errorMessage.Add("The ActiveDirectoryExtensions.ConnectionSetting.Path setting cannot be null or empty");
                    }

                    if (string.IsNullOrEmpty(ActiveDirectoryExtensions.ConnectionSetting.AuthenticationMethod))
                    {
                        errorMessage.Add("The ActiveDirectoryExtensions.ConnectionSetting.AuthenticationMethod setting cannot be null or empty");
                    }
              
                }
              
                if (string.IsNullOrEmpty(ActiveDirectoryExtensions.QuerySetting.Attributes))
                {
                    errorMessage.Add("The ActiveDirectoryExtensions.QuerySetting.Attributes setting cannot be null or empty");
                }
                
                if (string.IsNullOrEmpty(ActiveDirectoryExtensions.QuerySetting.Scope))
                {
                    errorMessage.Add("The ActiveDirectoryExtensions.QuerySetting.Scope setting cannot be null or empty");
                }
                
            }

            // The connection attempt runs even when earlier checks failed. It receives the same
            // list by reference so it can append its own errors before the count is taken.
            CaldaVel.EFTAdhoc.Services.EFTAdhoc.TryConnect(ref errorMessage);
          
            // The result is simply whether any message was collected, from either the field checks
            // or the connection attempt.
            if (errorMessage.Count > 0)
            {
                return false;
            }

            return true;

        }
     
        /// <summary>
        /// Validate Permission Mask
        /// </summary>
        /// <param name="s"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryParsePermissionMask(string s, out string result)
        {
            // The all-zero default is what result holds whenever false is returned.
            result = "00000000000";

            // The mask must be exactly 11 characters, each of them 'x', 'X' or '-'. A null s
            // throws here, so LoadConfiguration passes an empty string in place of null.
            if (11 != s.Length) return false;

            // Any other character rejects the whole mask and leaves result at its default.
            foreach (char c in s)
            {
                switch (c)
                {
                    case 'X': 
                    case 'x':
                        break;
                    case '-':
                        break;
                    default: return false;
                }
            }
            // Each x or X becomes 1 and each '-' becomes 0; for example, "xX-x-------" becomes
            // "11010000000".
            s = s.Replace('x', '1');
            s = s.Replace('X', '1');
            result = s.Replace('-', '0');

            return true;


        }

        /// <summary>
        /// Load SAT Configuration from the application's configuration file (appSettings)
        /// </summary>
        public static void LoadConfiguration()
        {
            // Reads from the application's appSettings section; the overload below does all the
            // parsing.
            LoadConfiguration(System.Configuration.ConfigurationManager.AppSettings);
        }

        /// <summary>
        /// Load SAT Configuration from settings whose keys are the field names, e.g. "Adhoc.SiteName".
        /// A missing number or bool reads as 0 or false, which ValidateConfiguration reports.
        /// Passwords stay base64 encoded, as the code decodes them where they are used.
        /// </summary>
        /// <param name="settings"></param>
        public static void LoadConfiguration(System.Collections.Specialized.NameValueCollection settings)
        {
            // Strings are copied as found, so an absent key leaves the field null;
            // ValidateConfiguration reports the required ones.
            EFTServerRemoteAdministration.Server = settings["EFTServerRemoteAdministration.Server"];
            // Convert.ToInt32 returns 0 for a null value but throws FormatException for
            // non-numeric text and OverflowException beyond the int range, so a bad value stops
            // loading at this point.
            EFTServerRemoteAdministration.Port = Convert.ToInt32(settings["EFTServerRemoteAdministration.Port"]);
            EFTServerRemoteAdministration.AdminUsername = settings["EFTServerRemoteAdministration.AdminUsername"];
            EFTServerRemoteAdministration.UseImpersonation = Convert.ToBoolean(settings["EFTServerRemoteAdministration.UseImpersonation"]);
            EFTServerRemoteAdministration.AdminPassword = settings["EFTServerRemoteAdministration.AdminPassword"];

            Adhoc.SiteName = settings["Adhoc.SiteName"];
            Adhoc.SettingsLevel = settings["Adhoc.SettingsLevel"];
            // Convert.ToInt16 limits these values to -32768 through 32767; text outside that range
            // throws OverflowException.
            Adhoc.Expirydays = Convert.ToInt16(settings["Adhoc.Expirydays"]);
            Adhoc.TempUserNameLength = Convert.ToInt16(settings["Adhoc.TempUserNameLength"]);
            // Convert.ToBoolean accepts only "True" or "False", in any letter case, and reads null
            // as false; any other text throws FormatException.
            Adhoc.UseLogFiles = Convert.ToBoolean(settings["Adhoc.UseLogFiles"]);
            Adhoc.LogPath = settings["Adhoc.LogPath"];
            // Enum names are matched ignoring case. An unknown name throws from Enum.Parse, which
            // stops the rest of the load.
            Adhoc.LogLevel = ParseEnum<LogLevelTypes>(settings["Adhoc.LogLevel"]);
            Adhoc.FileServerHostURL = settings["Adhoc.FileServerHostURL"];
            Adhoc.EnableEmailFiltering = Convert.ToBoolean(settings["Adhoc.EnableEmailFiltering"]);
            // The domain lists are stored as single strings and are not split at load time.
            Adhoc.WhiteListDestinationDomain = settings["Adhoc.WhiteListDestinationDomain"];
            Adhoc.BlackListDestinationDomain = settings["Adhoc.BlackListDestinationDomain"];
            Adhoc.EmailBehavior = ParseEnum<EmailBehaviorTypes>(settings["Adhoc.EmailBehavior"]);
            Adhoc.PasswordEmailOffset = Convert.ToInt32(settings["Adhoc.PasswordEmailOffset"]);
            Adhoc.SystemEmail = settings["Adhoc.SystemEmail"];
            Adhoc.AdminsitratorEmail = settings["Adhoc.AdminsitratorEmail"];
            // Masks are stored as "xX-" and used as "10" (see TryParsePermissionMask).
            TryParsePermissionMask(settings["Adhoc.DefaultPermissionMask"] ?? "", out Adhoc.DefaultPermissionMask);
            // The return value is ignored here and for the default mask above, so an invalid or
            // absent mask leaves the all-zero form "00000000000".
            TryParsePermissionMask(settings["Adhoc.UploadPermissionMask"] ?? "", out Adhoc.UploadPermissionMask);
            Adhoc.PermissionOperator = ParseEnum<CaldaVel.EFTServices.PermissionOperatorTypes>(settings["Adhoc.PermissionOperator"]);
            Adhoc.LockFromField = Convert.ToBoolean(settings["Adhoc.LockFromField"]);
            Adhoc.UseSmartEmailTextBoxes = Convert.ToBoolean(settings["Adhoc.UseSmartEmailTextBoxes"]);
            Adhoc.SmartEmailUsersSites = settings["Adhoc.SmartEmailUsersSites"];
            Adhoc.CacheDurationnEFTUsersMins = Convert.ToInt32(settings["Adhoc.CacheDurationnEFTUsersMins"]);

            // An empty or missing template format falls back to default(EmailTemplateTypes)
            // through ParseEnum.
            MailContent.EmailTemplateFormat = ParseEnum<EmailTemplateTypes>(settings["MailContent.EmailTemplateFormat"]);
            MailContent.UsernamePasswordTemplate = settings["MailContent.UsernamePasswordTemplate"];
            MailContent.SingleClickAuthMessageTemplate = settings["MailContent.SingleClickAuthMessageTemplate"];
            MailContent.UsernameMessageTemplate = settings["MailContent.UsernameMessageTemplate"];
            MailContent.PasswordMessageTemplate = settings["MailContent.PasswordMessageTemplate"];
            MailContent.UploadNotificationTemplate = settings["MailContent.UploadNotificationTemplate"];
            MailContent.ErrorReportTemplate = settings["MailContent.ErrorReportTemplate"];
            MailContent.UsernamePasswordTemplateTextPlain = settings["MailContent.UsernamePasswordTemplateTextPlain"];
            MailContent.SingleClickAuthMessageTemplateTextPlain = settings["MailContent.SingleClickAuthMessageTemplateTextPlain"];
            MailContent.UsernameMessageTemplateTextPlain = settings["MailContent.UsernameMessageTemplateTextPlain"];
            MailContent.PasswordMessageTemplateTextPlain = settings["MailContent.PasswordMessageTemplateTextPlain"];
            MailContent.UploadNotificationTemplateTextPlain = settings["MailContent.UploadNotificationTemplateTextPlain"];
            MailContent.ErrorReportTemplateTextPlain = settings["MailContent.ErrorReportTemplateTextPlain"];
            MailContent.ImageLogoFileName = settings["MailContent.ImageLogoFileName"];
            MailContent.ImageLogoPath = settings["MailContent.ImageLogoPath"];
            MailContent.RemoveImageLogoAttachment = Convert.ToBoolean(settings["MailContent.RemoveImageLogoAttachment"]);
            MailContent.URLPattern = settings["MailContent.URLPattern"];

            SMTP.Server = settings["SMTP.Server"];
            SMTP.Port = Convert.ToInt32(settings["SMTP.Port"]);
            // The method chosen here decides which of the following credential fields
            // ValidateConfiguration requires.
            SMTP.AuthenticateMethod = ParseEnum<SMTPAuthenticateTypes>(settings["SMTP.AuthenticateMethod"]);
            SMTP.SendUserName = settings["SMTP.SendUserName"];
            SMTP.SendPassword = settings["SMTP.SendPassword"];
            SMTP.Domain = settings["SMTP.Domain"];

            // These three flags decide which Active Directory fields ValidateConfiguration checks.
            ActiveDirectoryExtensions.SetFromFieldWithEmail = Convert.ToBoolean(settings["ActiveDirectoryExtensions.SetFromFieldWithEmail"]);
            ActiveDirectoryExtensions.ValidateEmailAddressesFromAD = Convert.ToBoolean(settings["ActiveDirectoryExtensions.ValidateEmailAddressesFromAD"]);
            ActiveDirectoryExtensions.ConnectionSettingEnabled = Convert.ToBoolean(settings["ActiveDirectoryExtensions.ConnectionSettingEnabled"]);
            ActiveDirectoryExtensions.ConnectionSetting.Path = settings["ActiveDirectoryExtensions.ConnectionSetting.Path"];
            ActiveDirectoryExtensions.ConnectionSetting.AuthenticationMethod = settings["ActiveDirectoryExtensions.ConnectionSetting.AuthenticationMethod"];
            ActiveDirectoryExtensions.ConnectionSetting.DomainAdminUser = settings["ActiveDirectoryExtensions.ConnectionSetting.DomainAdminUser"];
            ActiveDirectoryExtensions.ConnectionSetting.DomainAdminPass = settings["ActiveDirectoryExtensions.ConnectionSetting.DomainAdminPass"];
            ActiveDirectoryExtensions.QuerySetting.Attributes = settings["ActiveDirectoryExtensions.QuerySetting.Attributes"];
            ActiveDirectoryExtensions.QuerySetting.SearchFilter = settings["ActiveDirectoryExtensions.QuerySetting.SearchFilter"];
            ActiveDirectoryExtensions.QuerySetting.SenderEmailDisplayAttribute = settings["ActiveDirectoryExtensions.QuerySetting.SenderEmailDisplayAttribute"];
            ActiveDirectoryExtensions.QuerySetting.Scope = settings["ActiveDirectoryExtensions.QuerySetting.Scope"];
        }

        /// <summary>
        /// Enums are set by name; a missing value leaves the first member
        /// </summary>
        private static T ParseEnum<T>(string value)
        {
            // This check runs before Enum.Parse, which would throw on a null or empty string.
            if (string.IsNullOrEmpty(value)) return default(T);
            // The true argument makes name matching case-insensitive. Numeric text is also
            // accepted by Enum.Parse and is converted even when no member has that value.
            return (T)Enum.Parse(typeof(T), value, true);
        }
        #endregion

        #region Configuration Variables
        /// <summary>
        /// SAT - Active Directory Extens
        /// </summary>
        public struct ActiveDirectoryExtensions
        {
            /// <summary>
            /// When true, ValidateConfiguration requires the query attributes and scope.
            /// </summary>
            public static bool SetFromFieldWithEmail;
            public static bool ValidateEmailAddressesFromAD;
            /// <summary>
            /// When true, along with SetFromFieldWithEmail, the connection path and authentication
            /// method become required as well.
            /// </summary>
            public static bool ConnectionSettingEnabled;
            /// <summary>
            /// Active Directory Connection Setting
            /// </summary>
            public struct ConnectionSetting
            {
                public static string Path;
                public static string AuthenticationMethod;
                public static string DomainAdminUser;
                public static string DomainAdminPass;
            }
            /// <summary>
            /// Active Directory Query String Setting
            /// </summary>
            public struct QuerySetting
            {
                public static string Attributes;
                public static string SearchFilter;
                public static string SenderEmailDisplayAttribute;
                public static string Scope;
                
            }
        }
        /// <summary>
        /// SAT Adhoc Configuration
        /// </summary>
        public struct Adhoc
        {
            /// <summary>
            /// SiteName, SettingsLevel and FileServerHostURL must be non-empty to pass validation.
            /// </summary>
            public static string SiteName;
            public static string SettingsLevel;
            /// <summary>
            /// Validated as -1 or more.
            /// </summary>
            public static short Expirydays;
            /// <summary>
            /// Validated as 10 or more.
            /// </summary>
            public static short TempUserNameLength;
            [Obsolete("Now SAT put Files directly into EFT Server without going through IIS")]        
            public static string TempFolder;
            /// <summary>
            /// Read by GlobalFunction.Log on every call, together with LogLevel and LogPath.
            /// </summary>
            public static bool UseLogFiles;
            public static string LogPath;
            /// <summary>
            /// Compared numerically with each message level in GlobalFunction.Log.
            /// </summary>
            public static LogLevelTypes LogLevel;
            public static string FileServerHostURL;
            
            /// <summary>
            /// When true, both domain list strings must be non-null.
            /// </summary>
            public static bool EnableEmailFiltering;
            public static string WhiteListDestinationDomain;
            public static string BlackListDestinationDomain;
            public static EmailBehaviorTypes EmailBehavior;
            public static int PasswordEmailOffset;
            /// <summary>
            /// Modified to Email Address to support Authenticated SMTP
            /// </summary>
            public static string SystemEmail;
            public static string AdminsitratorEmail;
            /// <summary>
            /// Holds the 11-character form of 0s and 1s produced by TryParsePermissionMask, not the
            /// x and - form found in the settings.
            /// </summary>
            public static string DefaultPermissionMask;
            public static string UploadPermissionMask;
            public static CaldaVel.EFTServices.PermissionOperatorTypes PermissionOperator;
            public static bool LockFromField;
            /// <summary>
            /// SAT 7.3 - If TRUE, then User Detail fields EmailAddress,EmailFrom,EmailCc will be SmartTextBoxes
            /// </summary>
            public static bool UseSmartEmailTextBoxes;
            /// <summary>
            /// SAT 7.3 XML Parameter， Specified eft user group or site
            /// </summary>
            public static string SmartEmailUsersSites;
            /// <summary>
            /// SAT 7.3 time duration(min) for caching eft userslist
            /// </summary>
            public static int CacheDurationnEFTUsersMins;
           
         
        }
        /// <summary>
        /// EFT Server Admin Configuration
        /// </summary>
        public struct EFTServerRemoteAdministration
        {
            public static string Server;
            /// <summary>
            /// Must be non-zero to pass validation.
            /// </summary>
            public static int Port;
            /// <summary>
            /// Modified to support EFT on multisite - This username requires sitr creation permission
            /// </summary>
            public static string AdminUsername;
            public static bool UseImpersonation;
            public static string AdminPassword;            
            
        }
      
        /// <summary>
        /// SAT Mail Content
        /// </summary>
        public struct MailContent
        {
            
            public static EmailTemplateTypes EmailTemplateFormat;
            
            //HTML EMAIL
            public static string UsernamePasswordTemplate;
            public static string SingleClickAuthMessageTemplate;
            public static string UsernameMessageTemplate;
            public static string PasswordMessageTemplate;
            public static string UploadNotificationTemplate;
            public static string ErrorReportTemplate;

            
            //TEXT EMAIL (Plain Text)
            public static string UsernamePasswordTemplateTextPlain;
            public static string SingleClickAuthMessageTemplateTextPlain;
            public static string UsernameMessageTemplateTextPlain;
            public static string PasswordMessageTemplateTextPlain;
            public static string UploadNotificationTemplateTextPlain;
            public static string ErrorReportTemplateTextPlain;

            /// <summary>
            /// Required unless RemoveImageLogoAttachment is true.
            /// </summary>
            public static string ImageLogoFileName;
            public static string ImageLogoPath;
            public static bool RemoveImageLogoAttachment;
            /// <summary>
            /// Validation requires this value in every case.
            /// </summary>
            public static string URLPattern;
           
        }
        /// <summary>
        /// SAT SMTP
        /// </summary>
        public struct SMTP
        {
            public static string Server;
            public static int Port;
            /// <summary>
            /// BasicDigest and NTLMChallenge make the following credential fields required;
            /// NTLMChallenge also needs Domain.
            /// </summary>
            public static SMTPAuthenticateTypes AuthenticateMethod;
            public static string SendUserName;
            public static string SendPassword;
            public static string Domain;
        }
        #endregion
    }
    /// <summary>
    /// Global SAT Function
    /// </summary>
    public class GlobalFunction
    {
        /// <summary>
        /// Serializes log writes across threads in this process, so lines from concurrent calls do
        /// not interleave in the file.
        /// </summary>
        private static object Writelock = new object();
        /// <summary>
        /// One shared cryptographic generator feeds every random choice made in this class.
        /// </summary>
        private static System.Security.Cryptography.RandomNumberGenerator RandomEngine = new System.Security.Cryptography.RNGCryptoServiceProvider();
        /// <summary>
        /// Returns a double from 0 inclusive up to 1 exclusive; both password generators use it to
        /// pick indexes.
        /// </summary>
        private static double NextRandomDouble()
        {
            byte[] randomBytes = new byte[8];
            RandomEngine.GetBytes(randomBytes);
            // The 8 bytes form an unsigned 64-bit value. Shifting right by 11 keeps the top 53
            // bits, which is the precision of a double, and dividing by 2^53 maps them into [0,
            // 1): all ones gives (2^53 - 1) / 2^53, just below 1, and all zeros gives 0.
            return (BitConverter.ToUInt64(randomBytes, 0) >> 11) / (double)(1UL << 53);
        }
        /// <summary>
        /// Doubles each single quote for use inside a quoted SQL literal, so it's becomes it''s; a
        /// null input throws.
        /// </summary>
        public static string escapeDatabaseString(string strInput)
        {
            return strInput.Replace("'", "''");
        }
        /// <summary>
        /// Trys to read a file from disk, throws error if exception occurs
        /// </summary>
        /// <param name="FullPath">File to read</param>
        /// <param name="strContents">String to return contents in</param>
        /// <param name="ErrInfo">String to return error info in</param>
        /// <returns>True on success, False on failure</returns>
        public static bool TryReadFileContents(string FullPath, ref string strContents, ref string ErrInfo)
        {
            // Returns true with the whole file text in strContents, or false with the exception
            // message in ErrInfo. On failure, strContents keeps whatever the caller passed in.
            System.IO.StreamReader sr = null;
            
            try
            {
                //Read the entire file into a string
                
                sr = new System.IO.StreamReader(FullPath);

                strContents = sr.ReadToEnd();
               
                sr.Close();
                
                return true;
            }
            catch (Exception Ex)
            {
                //Error reading file
                ErrInfo = Ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Write Log
        /// </summary>
        /// <param name="strVal"></param>
        /// <param name="iLevel"></param>
        public static void Log(string strVal, LogLevelTypes iLevel)
        {
            // Nothing is written unless file logging is on and the message level's numeric value
            // does not exceed the configured LogLevel; with the configured level at 2, for
            // example, messages at levels 0 through 2 are written.
            if (Configuration.Adhoc.UseLogFiles && (int)Configuration.Adhoc.LogLevel >= (int)iLevel)
            {
                // The lock covers directory creation, file creation and the append, so only one
                // thread in the process works on the file at a time.
                lock (Writelock)
                {
                    string Logline = null;
                    
                    //Try to open log
                    //if log does not exist, create it
                    //write application error
                    //close log file
                    
                    
                    //Check if the log directory exists, if not then create it
                    if (!System.IO.Directory.Exists(Configuration.Adhoc.LogPath))
                    {
                        // The directory is created on demand, so logging still works if it has
                        // been removed since validation.
                        System.IO.Directory.CreateDirectory(Configuration.Adhoc.LogPath);
                    }

                    //Get the log file name
                    string LogName = Configuration.Adhoc.LogPath;
                    // There is one file per day, named from the day, month and year without zero
                    // padding and joined by underscores. The prefix is lower case when the path
                    // ends in a backslash and upper case otherwise.
                    if (LogName.EndsWith(@"\"))
                    {
                        LogName = LogName + "sat_" + DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + ".log";
                    }
                    else
                    {
                        LogName = System.IO.Path.Combine(LogName, "SAT_" + DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + ".log");
                    }

                    //If the log file does not exist then create it
                    if (!System.IO.File.Exists(LogName))
                    {
                        // Create returns an open stream, which is closed at once so that
                        // AppendText can open the file next.
                        System.IO.File.Create(LogName).Close();
                    }

                    //Open the log file for writing
                    System.IO.StreamWriter LogFile = System.IO.File.AppendText(LogName);
                    // Each line starts with the short date and the long time, in the current
                    // culture's formats, inside square brackets.
                    Logline = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "] ";
                    
                    // The tag names the message level; a level outside these five gets no tag,
                    // which leaves just the timestamp and the text.
                    switch (iLevel)
                    {
                        case Common.LogLevelTypes.Error:
                            Logline = Logline + "ERROR: ";
                            break;
                        case Common.LogLevelTypes.Events:
                            Logline = Logline + "EVENT: ";
                            break;
                        case Common.LogLevelTypes.Info:
                            Logline = Logline + "INFO: ";
                            break;
                        case Common.LogLevelTypes.Verbose:
                            Logline = Logline + "VERBOSE: ";
                            break;
                        case Common.LogLevelTypes.Internal:
                            Logline = Logline + "INTERNAL: ";
                            break;
                        default:
                            break;
                    }
                    Logline = Logline + strVal;

                    LogFile.WriteLine(Logline);
                    LogFile.Flush();

                    //Close log file
                    LogFile.Close();

                }
            }
        }

        

        /// <summary>
        /// Returns whether the whole string matches: an optional http or https prefix, optional
        /// user info, a dotted IPv4-like address or a domain ending in 2 to 6 letters, an optional
        /// port of up to four digits, and an optional path.
        /// </summary>
        public static bool IsURL(string url)
        {
            string strRegex = "^(https?://)"
                             + "?(([0-9a-z_!~*'().&=+$%-]+: )?[0-9a-z_!~*'().&=+$%-]+@)?" //user@     
                             + @"(([0-9]{1,3}\.){3}[0-9]{1,3}" // IP
                             + "|" // 允许IP和DOMAIN（域名） 
                             + @"([0-9a-z_!~*'()-]+\.)*" // 域名- www. 
                             + @"([0-9a-z][0-9a-z-]{0,61})?[0-9a-z]\." // 二级域名 
                             + "[a-z]{2,6})"  // first level domain- .com or .museum 
                             + "(:[0-9]{1,4})?" // 端口- :80 
                             + "((/?)|" // a slash isn't required if there is no file name 
                             + "(/[0-9a-z_!~*'().;?:@&=+$,%#-]+)+/?)$";
            // No IgnoreCase option is given, so letters must be lowercase to match;
            // "example.com/a" matches and "EXAMPLE.COM" does not.
            System.Text.RegularExpressions.Regex objExp = new System.Text.RegularExpressions.Regex(strRegex);
            if (objExp.IsMatch(url))
                return true;
            else
                return false;
        }

        public static bool IsEmail(string email)
        {
            // The address is trimmed before matching, so surrounding spaces are accepted; a null
            // argument throws on Trim.
            email = email.Trim();
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" //IP支持 
                               + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" + ".)+))" //域名支持 
                               + @"([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";                      //主域名支持 
            System.Text.RegularExpressions.Regex objExp = new System.Text.RegularExpressions.Regex(strRegex);
            if (objExp.IsMatch(email))
                return true;
            else
                return false;
        }
        
        
        /// <summary>
        /// Deletes files that are in the temporary work directory IIS Home Folder
        /// </summary>
        /// <param name="TempFolder"></param>
        public static void DeleteTempFolders(string TempFolder)
        {
            // Only subfolders are removed, each one recursively with its contents. Files directly
            // in TempFolder stay, and a folder that does not exist is left alone.
            if (System.IO.Directory.Exists(TempFolder))
            {
                //Delete Temp User Folders
                foreach (string tfolder in System.IO.Directory.GetDirectories(TempFolder))
                {
                    try
                    {
                        System.IO.Directory.Delete(tfolder, true);
                    }
                    catch (Exception ex)
                    {
                        // A folder that cannot be deleted is traced and skipped, so the remaining
                        // folders are still attempted.
                        System.Diagnostics.Trace.TraceInformation(string.Format("Could not remove temporary directory {0}, Error:{1}", tfolder, ex.Message), CaldaVel.EFTAdhoc.Common.LogLevelTypes.Error);
                    }
                }

            }
        }
        /// <summary>
        /// Random Password Not Support Level Password Checker
        /// </summary>
        /// <param name="intPassLength"></param>
        /// <param name="bPassword"></param>
        /// <returns></returns>
        [Obsolete()]
        public static string rndPasswd(int intPassLength,bool bPassword)
        {
            // Builds a string of intPassLength characters that starts with an uppercase letter.
            // Each later character comes about one time in ten from the digit set, with
            // punctuation added when bPassword is true, and otherwise from the uppercase letters.
            // Any exception returns null.
            string strReturn = null;
            string strUppercase = null;
            string strNumbers = null;
            int intUppercaseLength = 0;
            int intNumbersLength = 0;
            char chrNext;
            string strRand = null;
                       
            try
            {
                strUppercase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                strNumbers = "0123456789";
                if (bPassword)
                {
                    //Also add some special chars for passwords
                    strNumbers = strNumbers + "-_!&*";
                }
                intUppercaseLength = strUppercase.Length;
                intNumbersLength = strNumbers.Length;

                // The index is floor(r*26), which ranges from 0 to 25.
                strRand = strUppercase[Convert.ToInt32(Math.Floor(NextRandomDouble() * intUppercaseLength))].ToString();
                // One character is added per pass, and the loop stops when the length equals
                // intPassLength exactly.
                while ((strRand.Length != intPassLength))
                {
                    // Floor(r * 10) exceeds 8 only when it equals 9, which means r is at least
                    // 0.9, so roughly 10% of characters come from strNumbers.
                    if (Math.Floor((NextRandomDouble() * 10)) > 8)
                    {
                        chrNext = strNumbers[Convert.ToInt32(Math.Floor(NextRandomDouble() * intNumbersLength))];
                    }
                    else
                    {
                        chrNext = strUppercase[Convert.ToInt32(Math.Floor(NextRandomDouble() * intUppercaseLength))];
                    }

                    strRand = strRand + chrNext.ToString();
                }
                strReturn = strRand;
            }
            catch
            {
                //default password already been set
            }

            return strReturn;
        }
        /// <summary>
        /// Password Level Checker
        /// </summary>
        /// <param name="intPassLength"></param>
        /// <param name="nMinUpper"></param>
        /// <param name="nMinLower"></param>
        /// <param name="nMinNumber"></param>
        /// <param name="nMinSpecial"></param>
        /// <param name="bIsPassword"></param>
        /// <returns></returns>
        public static string rndPasswd(int intPassLength, int nMinUpper, int nMinLower, int nMinNumber, int nMinSpecial, bool bIsPassword)
        {
            // Builds a random string of intPassLength characters that holds at least the requested
            // number of uppercase, lowercase, digit and special characters. A group with a minimum
            // of 0 is left out of the candidate set entirely, so it never appears.
            string strUppercase, strLowercase, strNumbers, strSpecial;
            int nUpperLength, nLowerLength, nNumberLength, nSpecialLength;
            string strSource = "";

            strUppercase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            strLowercase = "abcdefghijklmnopqrstuvwxyz";
            strNumbers = "0123456789";
            strSpecial = "@#$%^()+=";

            if (bIsPassword)
            {
                //Also add some special chars for passwords
                strSpecial = strSpecial + "-_!&*";
            }

            // Groups are joined in a fixed order (upper, lower, digits, special), so each group
            // owns a contiguous range of indexes in strMergedSource.
            string strMergedSource = "";
            if (nMinUpper > 0)
            {
                strMergedSource += strUppercase;
                nUpperLength = strUppercase.Length;
            }
            else
            {
                nUpperLength = 0;
            }

            if (nMinLower > 0)
            {
                strMergedSource += strLowercase;
                nLowerLength = strLowercase.Length;
            }
            else
            {
                nLowerLength = 0;
            }

            if (nMinNumber > 0)
            {
                strMergedSource += strNumbers;
                nNumberLength = strNumbers.Length;
            }
            else
            {
                nNumberLength = 0;
            }
            if (nMinSpecial > 0)
            {
                strMergedSource += strSpecial;
                nSpecialLength = strSpecial.Length;
            }

            // The offsets mark where each range ends. With minimums of 1 for uppercase and 1 for
            // digits only, the merged source is A to Z followed by 0 to 9, length 36, with
            // nUpperLength 26, nLowerOffset 26 and nNumberOffset 36; the special range runs from
            // nNumberOffset to the end.
            int nMergedLength = strMergedSource.Length;
            int nLowerOffset = nUpperLength + nLowerLength;
            int nNumberOffset = nUpperLength + nLowerLength + nNumberLength;

            int nSource;
            // Starting at -1 lets the first draw be any index.
            int nPrevSource = -1;
            nSource = -1;

            // If every minimum is 0, the merged source is empty and the lookup throws. It also
            // never ends if intPassLength is below the sum of the minimums, once the length
            // already reaches intPassLength.
            while (strSource.Length < intPassLength)
            {
                nSource = nPrevSource;
                // Redraws until the index differs from the last accepted one. Every character in
                // the merged source is distinct, so no character appears twice in a row.
                while (nSource == nPrevSource)
                {
                    // The index is floor(r*n) and ranges from 0 to n-1.
                    nSource = (int)(NextRandomDouble() * nMergedLength);
                }

                bool Ok = false;

                // While any minimum remains, an index is accepted only if it lies in a group that
                // is still owed characters, and accepting it lowers that group's count; once all
                // counts reach 0, any index is accepted. In the example above, index 30 gives '4'
                // and clears the digit minimum, and index 32 is then rejected because only an
                // uppercase letter is still owed.
                if (nMinUpper > 0 && nSource < nUpperLength)
                {
                    Ok = true; nMinUpper--; 
                }
                else if (nMinLower > 0 && nSource >= nUpperLength && nSource < nLowerOffset)
                {
                    Ok = true; nMinLower--;
                }
                else if (nMinNumber > 0 && nSource >= nLowerOffset && nSource < nNumberOffset)
                {
                    Ok = true; nMinNumber--;
                }
                else if (nMinSpecial > 0 && nSource >= nNumberOffset)
                {
                    Ok = true; nMinSpecial--;
                }
                else if (nMinUpper == 0 && nMinLower == 0 && nMinNumber == 0 && nMinSpecial == 0)
                {
                    Ok = true;
                }

     
                // A rejected draw adds nothing and leaves nPrevSource unchanged, so the loop
                // simply draws again.
                if (Ok)
                {
                    char ch = strMergedSource[nSource];
                    strSource += ch.ToString();
                    nPrevSource = nSource;
                }

            }

            return strSource;
        }

        public static string Encode64(string s)
        {
            // Uses ASCII, so any character outside 0 to 127 is encoded as '?'.
            byte[] toEncodeAsBytes = System.Text.Encoding.ASCII.GetBytes(s);
            return System.Convert.ToBase64String(toEncodeAsBytes);
        }
        public static string Decode64(string s)
        {
            // FromBase64String throws FormatException on invalid input, and any decoded byte above
            // 127 becomes '?'.
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(s);
            return System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
        }
        public static bool TryDecode64(string s, out string result)
        {
            // Only the length is tested here. An empty string returns true with an empty result,
            // and any string whose length is a multiple of 4 reaches FromBase64String, which
            // throws on non-base64 characters.
            if (0 == s.Length % 4)
            {
                byte[] encodedDataAsBytes = System.Convert.FromBase64String(s);
                result = System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
                return true;
            }
            else
            {
                // Any other length returns false, with result set to the empty string.
                result ="";
                return false;
            }
        }
        /// <summary>
        /// Parser FullName String
        /// </summary>
        /// <param name="FName"></param>
        /// <param name="sParam"></param>
        /// <returns></returns>
        public static string ExtractValueFromFullName(string FName, string sParam)
        {
            // Returns the text between the first occurrence of sParam and the next ')'; for "Bob
            // (id:42)" and "id:" the result is "42".
            int nStartsAt = FName.IndexOf(sParam);
            int nEndsAt;
            string strResult;
            // If sParam is absent, the result is the empty string.
            if (nStartsAt > -1)
            {
                nStartsAt = nStartsAt + sParam.Length;
                // nEndsAt is counted from the start of the value. If no ')' follows, it is -1 and
                // Substring throws ArgumentOutOfRangeException.
                nEndsAt = FName.Substring(nStartsAt).IndexOf(")");
                strResult = FName.Substring(nStartsAt).Substring(0, nEndsAt);
            }
            else
            {
                strResult = "";
            }

            return strResult;
        }
        /// <summary>
        /// Parser FullName String
        /// </summary>
        /// <param name="FName"></param>
        /// <param name="sParam"></param>
        /// <param name="NewValue"></param>
        /// <returns></returns>
        public static string InsertValueToFullName(string FName, string sParam, string NewValue)
        {
            // Only the first occurrence of sParam is changed; if sParam is absent, FName comes
            // back unchanged.
            int nStartsAt = FName.IndexOf(sParam);
            int nEndsAt;
            string strResult;
            if (nStartsAt > -1)
            {
                nStartsAt = nStartsAt + sParam.Length;
                nEndsAt = FName.Substring(nStartsAt).IndexOf(")");
                // Keeps everything up to and including sParam.
                strResult = FName.Substring(0, nStartsAt);
                // strResult.Length equals the start of the value, so adding nEndsAt points at the
                // closing ")". With NewValue "7", "Bob (id:42)" becomes "Bob (id:7)".
                strResult = strResult + NewValue + FName.Substring(nEndsAt + strResult.Length);
            }
            else
            {
                strResult = FName;
            }

            return strResult;
        }
        /// <summary>
        /// Replaces keywords with values, inner keywords are not replaced, keyword are case insensitive
        /// </summary>
        /// <param name="Template">Template to replace keywords in</param>
        /// <param name="KeyTable">Keywords and words to replace them with</param>
        /// <returns>Filled in template</returns>
        public static string FillData(string Template, System.Collections.Hashtable KeyTable)
        {
            // Treats each key of KeyTable as a case-insensitive regular expression over the
            // template and replaces every match with that key's value.
            string strFilledIn = Template;

            System.Text.RegularExpressions.RegexOptions objRegexOptions = System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            System.Collections.IDictionaryEnumerator objEnumerator = KeyTable.GetEnumerator();
            while (objEnumerator.MoveNext())
            {
                // Keys are regex patterns, not plain text, so characters such as '.', '[' or '('
                // in a key keep their regex meaning. Hashtable enumeration has no set order, so
                // the replacements run in no fixed sequence.
                System.Text.RegularExpressions.Regex objRegex = new System.Text.RegularExpressions.Regex(objEnumerator.Key.ToString(), objRegexOptions);
                // Doubling each '$' stops the value from being read as a substitution such as $1,
                // so the value "a$1" is inserted literally as "a$1". A null value throws on
                // ToString.
                strFilledIn = objRegex.Replace(strFilledIn, objEnumerator.Value.ToString().Replace("$", "$$"));
            }

            return strFilledIn;
        }
      
    }
    #endregion
}
