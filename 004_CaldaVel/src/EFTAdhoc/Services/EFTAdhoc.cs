/*
 * Drives the lifecycle of temporary EFT accounts used to send files ad hoc. Names and passwords
 * can come from GenerateTemporaryAccount and GeneratePassword. createTemporaryUser makes the
 * account at state 0. finalizeTemporaryUserInformation fills in its details and permissions and
 * moves it to state 1. sendEmailNotifications mails the credentials or a single-click link and
 * moves it to state 2. The state is a "(STATE=n)" marker inside the user's full name, and
 * ValidateAccountState accepts only a step of exactly one. Around this sit address validation,
 * destination-domain filtering, audit logging and recipient lookup against a cached user list;
 * account creation, finalizing, mailing and audit logging each run under the shared COMLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static CaldaVel.EFTAdhoc.Common.Configuration;
using CaldaVel.EFTAdhoc.Common;
using CaldaVel.EFTServices;
using System.Security.Principal;
using System.Web.Security;

namespace CaldaVel.EFTAdhoc.Services 
{
    /// <summary>
    /// Static holder with no per-instance state: settings come from Adhoc and MailContent, account
    /// data lives on the EFT server, and the only field is the lock.
    /// </summary>
    public static class EFTAdhoc
    {
        #region variables
         /// <summary>
         /// Lock shared by every method here that takes one. Monitor locks are reentrant, so a
         /// thread holding it can call another locking method without deadlocking. For example,
         /// GetFriendlyName reaches isValidEmailAddress through LoadEFTUsers and
         /// GetUsersforSmartEmails. Because the field is public, code outside this class can lock
         /// on the same object and join the same serialization.
         /// </summary>
         public static object COMLock = new object();
        #endregion variables

        #region enumerations
        /// <summary>
        /// Return type of validate. The explicit numbers keep each code stable if members are
        /// reordered. validate returns only Ok, the two empty-field errors, Error_FilesNull, the
        /// four invalid-address errors and the To, Cc and Bcc restricted-domain errors. It never
        /// returns Error_ImageLogoPathEmpty, Error_FromContainsRestrictedDomains or the two space
        /// errors.
        /// </summary>
        public enum EFTAdhocValidationStatus
        {
            Ok = 0,
            Error_FromIsEmpty = 1,
            Error_ToIsEmpty = 2,
            Error_FilesNull = 3,
            Error_ImageLogoPathEmpty = 4,
            Error_FromIsInvalid = 5,
            Error_ToIsInvalid = 6,
            Error_CcIsInvalid = 7,
            Error_BccIsInvalid = 8,
            Error_FromContainsRestrictedDomains = 9,
            Error_ToContainsRestrictedDomains = 10,
            Error_CcContainsRestrictedDomains = 11,
            Error_BccContainsRestrictedDomains = 12,
            Error_NotEnoughSpaceonTemp = 13,
            Error_NotEnoughSpaceonFileServer = 14
        }

        #endregion enumerations

      #region Public Methods
        
        /// <summary>
        /// Returns the EFT Host, without UNC processing.
        /// </summary>
        /// <returns></returns>
        public static string GetEFTHost()
        {
            // Hands back the configured file server host string exactly as stored in Adhoc.
            return Adhoc.FileServerHostURL;
        }

        /// <summary>
        /// Validates the message fields.
        /// </summary>
        /// <returns>The validation status.</returns>
        public static EFTAdhocValidationStatus validate(string To, string From, string Cc, string Bcc, string Subject, string Body, bool AllowUploads, bool SendMeCopy, string[] arTemporaryUploadedFiles)
        {
            //validate "TO", "FROM" is not empty

            if (String.IsNullOrEmpty(To))
                return EFTAdhocValidationStatus.Error_ToIsEmpty;

            // Checks run in a fixed order and the first failure wins. Example: To "x" with From ""
            // returns Error_FromIsEmpty, because emptiness is checked before To's format.
            if (String.IsNullOrEmpty(From))
                return EFTAdhocValidationStatus.Error_FromIsEmpty;

            // A null or zero-length file array fails only when AllowUploads is false. With uploads
            // allowed, the message may go out with no files at all.
            if (arTemporaryUploadedFiles == null || arTemporaryUploadedFiles.Length == 0)
            {
                if (!AllowUploads)
                    return EFTAdhocValidationStatus.Error_FilesNull;
            }

            //Validate to is an email address
            if (!isValidEmailAddress(To))
                return EFTAdhocValidationStatus.Error_ToIsInvalid;

            // The domain filter is applied to To, Cc and Bcc; From is checked for format only.
            if (!isValidEmailDomain(To))
                return EFTAdhocValidationStatus.Error_ToContainsRestrictedDomains;

            if (!isValidEmailAddress(From))
                return EFTAdhocValidationStatus.Error_FromIsInvalid;

            // Cc and Bcc are optional. Both helper checks return true for null or empty input, so
            // a blank Cc passes its format and domain checks.
            if (!isValidEmailAddress(Cc))
                return EFTAdhocValidationStatus.Error_CcIsInvalid;

            if (!isValidEmailDomain(Cc))
                return EFTAdhocValidationStatus.Error_CcContainsRestrictedDomains;

            if (!isValidEmailAddress(Bcc))
                return EFTAdhocValidationStatus.Error_BccIsInvalid;

            if (!isValidEmailDomain(Bcc))
                return EFTAdhocValidationStatus.Error_BccContainsRestrictedDomains;

            return EFTAdhocValidationStatus.Ok;
        }

        /// <summary>
        /// Mails the given text from Adhoc.SystemEmail to the administrator address, using the
        /// error report template that matches EmailTemplateFormat. It returns true whenever it gets
        /// to the end. An exception from the mail helper propagates to the caller rather than
        /// turning into false.
        /// </summary>
        public static bool ReportProblem(String data)
        {
            lock (COMLock)
            {
                MailHelper mailHelper = new MailHelper();
                mailHelper.MailValues = new Hashtable();
                // Both values are added before GetMailContentFromTemplate is called. The report
                // text is stored as given, with no HTML encoding, even when the HTML template is
                // chosen.
                mailHelper.MailValues.Add("\\%DATA\\%", data);
                // The server time is turned into text by Convert.ToString, so it follows the
                // current culture's date format.
                mailHelper.MailValues.Add("\\%SERVER_TIME\\%", Convert.ToString(DateTime.Now));
                GlobalFunction.Log("START -> ReportProblem", LogLevelTypes.Events);
                //Let the GUI know how we did...
                String MessageContent;
                if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.EmailTemplateFormat == Common.EmailTemplateTypes.HTML)
                {
                    MessageContent = mailHelper.GetMailContentFromTemplate(MailContent.ErrorReportTemplate);
                }
                else
                {
                    MessageContent = mailHelper.GetMailContentFromTemplate(MailContent.ErrorReportTemplateTextPlain);
                }
                // Fixed subject, no Cc or Bcc, and both trailing flags false.
                mailHelper.SendMessage(Adhoc.SystemEmail, Adhoc.AdminsitratorEmail, "", "", "SAT Error Report system", MessageContent, false, false);
                bool Result = true;
                GlobalFunction.Log("END -> ReportProblem", LogLevelTypes.Events);
                return Result;
            }
        }

        /// <summary>
        /// Final stage of the account lifecycle. It checks that the account is at state 1 and that
        /// the password is correct, builds the mail values, and sends one or two messages chosen by
        /// Adhoc.EmailBehavior and the template format. It then records state 2.
        /// TemporaryUploadedFiles must not be null, since it is enumerated without a check. A
        /// failure before the state change leaves the account at state 1, so a retry passes
        /// validation again.
        /// </summary>
        public static void sendEmailNotifications(String TemporaryUserName, String TemporaryPassword, String To, String From, String Cc, String Bcc, String Subject, String Body, bool AllowUploads, bool SendMeCopy, List<EFTFileInfo> TemporaryUploadedFiles)
        {
            lock (COMLock)
            {
                // The guard below demands a non-empty password because ValidateAccountState skips
                // the password test for an empty one. With NewState 2, the stored state must be
                // exactly 1, which is the value finalizeTemporaryUserInformation writes.
                GlobalFunction.Log("START -> Send Email", LogLevelTypes.Events);

                //Validate that the temporary user account state is correct
                if (!String.IsNullOrEmpty(TemporaryPassword) && ValidateAccountState(TemporaryUserName, TemporaryPassword, 2))
                {
                   
                    // When the From field is locked and AD validation is on, From must equal the
                    // configured sender attribute of the current thread principal. Any mismatch
                    // throws before a single message is sent. A null attribute also counts as a
                    // mismatch, since From is non-empty at this point.
                    if (FromFieldIsLocked() && Common.Configuration.ActiveDirectoryExtensions.ValidateEmailAddressesFromAD)
                    {
                        ActiveDirectory.adUser myUser = new ActiveDirectory.adUser();
                        myUser.LoadConfiguration();
                        if (From != myUser.GetUserProperty(System.Threading.Thread.CurrentPrincipal.Identity, myUser.SenderEmailDisplayAttribute))
                            throw new ApplicationException("E-mail field validation failed. Missing or non-matching values.");
                    }

                    //Formats file names using provided input,Skin, and prepares for email replacements...
                    String strFiles = "";
                    // Every file name gets a separator after it. For a.txt and b.pdf, the HTML
                    // form is "a.txt<BR>b.pdf<BR>" and the plain form is each name followed by a
                    // newline. An empty list leaves strFiles as "".
                    foreach (EFTFileInfo tempFile in TemporaryUploadedFiles)
                    {

                        if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.EmailTemplateFormat == Common.EmailTemplateTypes.HTML)
                        {
                            strFiles += tempFile.Filename + "<BR>";
                        }
                        else
                        {
                            strFiles += tempFile.Filename + "\n";
                        }
                    }

                    //Start Mail Helper, Format it, Encode it and SEND it accordign to MAIL_BEHAVIOR setting
                    MailHelper mailHelper = new MailHelper();
                    // Hashtable.Add throws ArgumentException on a duplicate key, so every branch
                    // below adds each key exactly once. All keys are in place before the first
                    // template is rendered.
                    mailHelper.MailValues = new Hashtable();

                    if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.EmailTemplateFormat == Common.EmailTemplateTypes.HTML)
                    {
                        // Encoding runs before the newline replacement, so the inserted <BR> tags
                        // survive while markup typed into the body is escaped. Example: "a<b"
                        // followed by a newline and "c" becomes "a&lt;b<BR>c".
                        mailHelper.MailValues.Add("\\%NOTES\\%", System.Web.HttpUtility.HtmlEncode(Body).Replace("\n", "<BR>"));
                        mailHelper.MailValues.Add("\\%SUBJECT\\%", System.Web.HttpUtility.HtmlEncode(Subject));
                    }
                    else
                    {
                        mailHelper.MailValues.Add("\\%NOTES\\%", Body);
                        mailHelper.MailValues.Add("\\%SUBJECT\\%", Subject);
                    }
                    // An empty string means the upload list had no entries, and the fixed note is
                    // used in its place.
                    if (strFiles == "")
                    {
                        mailHelper.MailValues.Add("\\%FILE_LIST\\%", " (No files were sent)");
                    }
                    else
                    {
                        mailHelper.MailValues.Add("\\%FILE_LIST\\%", strFiles);
                    }
                    //uid to troubleshoot multiple e-mails
                    Random randomNumberGenerator = new Random(Environment.TickCount);
                    
                    string URL = CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern;
                    
                    if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern.Contains("https://") && CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern.EndsWith(":443"))
                    {
                        URL = CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern.Substring(0, CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern.Length - 4);
                    }
                    else if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern.Contains("http://") && CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern.EndsWith(":80"))
                    {
                        URL = CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern.Substring(0, CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern.Length - 3);
                    }
                    // Next(0, 1000) yields 0 to 999. The generator is seeded from
                    // Environment.TickCount, so two sends that read the same tick get the same
                    // EID.
                    mailHelper.MailValues.Add("\\%EID\\%", randomNumberGenerator.Next(0, 1000));
                    mailHelper.MailValues.Add("\\%URL\\%", URL);
                    // The parameter is the user name, a colon and the password, passed through
                    // GlobalFunction.Encode64 and then URL-encoded. The link is the port-trimmed
                    // URL followed by "/?wtcQID=" and that value. It is added for every behavior,
                    // not only single click.
                    String singleClickURLParameter = System.Web.HttpUtility.UrlEncode(CaldaVel.EFTAdhoc.Common.GlobalFunction.Encode64(TemporaryUserName + ":" + TemporaryPassword));
                    mailHelper.MailValues.Add("\\%SINGLE_CLICK_URL\\%", (URL + "/?wtcQID=" + singleClickURLParameter));
                    mailHelper.MailValues.Add("\\%USERNAME\\%", TemporaryUserName);
                    // In HTML mode the password is HTML-encoded, so characters such as < or & show
                    // literally. The user name goes in unencoded in both modes.
                    if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.EmailTemplateFormat == Common.EmailTemplateTypes.HTML)
                    {
                        mailHelper.MailValues.Add("\\%PASSWORD\\%", System.Web.HttpUtility.HtmlEncode(TemporaryPassword));
                    }
                    else
                    {
                        mailHelper.MailValues.Add("\\%PASSWORD\\%", TemporaryPassword);
                    }
                    // The logo placeholder becomes an inline image reference to content id Logo
                    // only for HTML mail with RemoveImageLogoAttachment off. In every other case
                    // it is empty.
                    if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.EmailTemplateFormat == Common.EmailTemplateTypes.HTML)
                    {
                        if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.RemoveImageLogoAttachment)
                        {
                            mailHelper.MailValues.Add("\\%IMAGE_LOGO\\%", "");
                        }
                        else
                        {
                            mailHelper.MailValues.Add("\\%IMAGE_LOGO\\%", "<img src='cid:Logo'>");
                        }
                    }
                    else
                    {
                        mailHelper.MailValues.Add("\\%IMAGE_LOGO\\%", "");
                    }
                    // Stored as the short from configuration, so a negative setting such as -1
                    // appears in the mail as that number.
                    mailHelper.MailValues.Add("\\%EXPIRY_DAYS\\%", Adhoc.Expirydays);
                    mailHelper.MailValues.Add("\\%FROM\\%", From);
                    mailHelper.MailValues.Add("\\%SERVER_TIME\\%", Convert.ToString(DateTime.Now));
                    mailHelper.MailValues.Add("\\%TO_USER_EMAIL\\%", To);
                    // Path and file name are joined by plain concatenation, so ImageLogoPath must
                    // end with a directory separator. The FileInfo is set in every mode, including
                    // plain text and the removed-logo case.
                    mailHelper.ImageLogoFile = new System.IO.FileInfo(MailContent.ImageLogoPath + MailContent.ImageLogoFileName);
                    string mailbody;

                    // Each behavior picks one or two templates. Messages for the recipient go from
                    // From to To with Cc and Bcc. Password messages for the sender come from
                    // Adhoc.SystemEmail to From with no Cc or Bcc. A second message goes through
                    // SendMessage when PasswordEmailOffset is 0 and through SendMessageAsync
                    // otherwise. An unlisted behavior falls back to the combined username and
                    // password template.
                    if (CaldaVel.EFTAdhoc.Common.Configuration.MailContent.EmailTemplateFormat == Common.EmailTemplateTypes.HTML)
                    {
                        switch (Adhoc.EmailBehavior)
                        {
                            //username and password in same message to recipient only
                            case EmailBehaviorTypes.UsernameAndPasswordInOneEmailToRecipient:
                                {
                                    // One message carries both the user name and the password.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernamePasswordTemplate);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                            //username and password in seper message to recipient only
                            case EmailBehaviorTypes.UsernameAndPasswordInSeperateEmailsToRecipient:
                                {
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernameMessageTemplate);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.PasswordMessageTemplate);

                                    // Same sender, recipients and subject as the first message;
                                    // only the body differs.
                                    if (Adhoc.PasswordEmailOffset == 0)
                                        mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    else
                                        mailHelper.SendMessageAsync(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);

                                    break;
                                }
                            //username and password seperately to sender 
                            case EmailBehaviorTypes.UsernameAndPasswordInSeperateEmailsToSender:
                                {
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernameMessageTemplate);
                                    // The username message to the sender is sent from the system
                                    // address and still carries Cc and Bcc. The password message
                                    // below goes to the sender alone.
                                    mailHelper.SendMessage(Adhoc.SystemEmail, From, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.PasswordMessageTemplate);

                                    if (Adhoc.PasswordEmailOffset == 0)
                                        mailHelper.SendMessage(Adhoc.SystemEmail, From, "", "", Subject, mailbody, SendMeCopy, false);
                                    else
                                        mailHelper.SendMessageAsync(Adhoc.SystemEmail, From, "", "", Subject, mailbody, SendMeCopy, false);

                                    break;
                                }
                            //username to recipient and password to sender 
                            case EmailBehaviorTypes.UsernameToRecipientAndPasswordToSender:
                                {
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernameMessageTemplate);
                                    // The user name reaches the recipients, while the password
                                    // below goes only to the sender, from the system address.
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.PasswordMessageTemplate);

                                    if (Adhoc.PasswordEmailOffset == 0)
                                        mailHelper.SendMessage(Adhoc.SystemEmail, From, "", "", Subject, mailbody, SendMeCopy, false);
                                    else
                                        mailHelper.SendMessageAsync(Adhoc.SystemEmail, From, "", "", Subject, mailbody, SendMeCopy, false);

                                    break;
                                }
                            //single click authentication
                            case EmailBehaviorTypes.SingleClickAuthentication:
                                {
                                    // One message only, built from the single-click template.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.SingleClickAuthMessageTemplate);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                            default:
                                {
                                    // Reached for any EmailBehavior value not listed above.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernamePasswordTemplate);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                        }
                    }
                    else //TEXT PLAIN
                    {
                        // Matches the HTML switch case for case; only the TextPlain templates
                        // differ.
                        switch (Adhoc.EmailBehavior)
                        {
                            //username and password in same message to recipient only
                            case EmailBehaviorTypes.UsernameAndPasswordInOneEmailToRecipient:
                                {
                                    // Combined plain-text message to the recipients.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernamePasswordTemplateTextPlain);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                            //username and password in seper message to recipient only
                            case EmailBehaviorTypes.UsernameAndPasswordInSeperateEmailsToRecipient:
                                {
                                    // Username message first; the password message below goes to
                                    // the same recipients, synchronously or asynchronously
                                    // depending on the offset.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernameMessageTemplateTextPlain);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.PasswordMessageTemplateTextPlain);

                                    if (Adhoc.PasswordEmailOffset == 0)
                                        mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    else
                                        mailHelper.SendMessageAsync(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                            //username and password seperately to sender 
                            case EmailBehaviorTypes.UsernameAndPasswordInSeperateEmailsToSender:
                                {
                                    // Both plain-text messages go from the system address to the
                                    // sender; only the first carries Cc and Bcc.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernameMessageTemplateTextPlain);
                                    mailHelper.SendMessage(Adhoc.SystemEmail, From, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.PasswordMessageTemplateTextPlain);

                                    if (Adhoc.PasswordEmailOffset == 0)
                                        mailHelper.SendMessage(Adhoc.SystemEmail, From, "", "", Subject, mailbody, SendMeCopy, false);
                                    else
                                        mailHelper.SendMessageAsync(Adhoc.SystemEmail, From, "", "", Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                            //username to recipient and password to sender 
                            case EmailBehaviorTypes.UsernameToRecipientAndPasswordToSender:
                                {
                                    // Username to the recipients, password to the sender from the
                                    // system address.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernameMessageTemplateTextPlain);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.PasswordMessageTemplateTextPlain);

                                    if (Adhoc.PasswordEmailOffset == 0)
                                        mailHelper.SendMessage(Adhoc.SystemEmail, From, "", "", Subject, mailbody, SendMeCopy, false);
                                    else
                                        mailHelper.SendMessageAsync(Adhoc.SystemEmail, From, "", "", Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                            //single click authentication
                            case EmailBehaviorTypes.SingleClickAuthentication:
                                {
                                    // Single plain-text message, built from the single-click
                                    // template.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.SingleClickAuthMessageTemplateTextPlain);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                            default:
                                {
                                    // Fallback for unlisted behaviors, using the combined
                                    // plain-text template.
                                    mailbody = mailHelper.GetMailContentFromTemplate(MailContent.UsernamePasswordTemplateTextPlain);
                                    mailHelper.SendMessage(From, To, Cc, Bcc, Subject, mailbody, SendMeCopy, false);
                                    break;
                                }
                        }
                    }

                    //Now that emails have gone out, modify account state so it can be deleted
                    ChangeAccountState(TemporaryUserName, TemporaryPassword, 2, false);

                    // Logged after the account moved to state 2. A repeat call for the same
                    // account now fails validation, because 2 to 2 is not an advance.
                    GlobalFunction.Log(String.Format("   Email sent successfully."), LogLevelTypes.Info);
                }
                else
                {
                    GlobalFunction.Log("Account user state is invalid", LogLevelTypes.Error);
                    // Raised for an empty password or any failed account check. The specific
                    // reason appears only in ValidateAccountState's log entries; the caller gets
                    // code 10030.
                    throw new ApplicationException("An Internal error has occurred. Error Code 10030");
                }
            }
            // Sits after the lock block, so it is skipped whenever an exception leaves the method.
            GlobalFunction.Log("END-> Send Email", LogLevelTypes.Events);
        }

        /// <summary>
        /// Returns the configured expiry days unchanged, including negative values.
        /// </summary>
        public static short GetExpirationDays()
        {
            return Adhoc.Expirydays;
        }

        /// <summary>
        /// Returns true only when SetFromFieldWithEmail and Adhoc.LockFromField are both on. With
        /// the first one off, LockFromField is not consulted.
        /// </summary>
        public static bool FromFieldIsLocked()
        {
            if (!Common.Configuration.ActiveDirectoryExtensions.SetFromFieldWithEmail)
                return false;

            return Adhoc.LockFromField;
        }

        /// <summary>
        /// Sets the new password through a Site object for the configured site. The state marker is
        /// not read or changed.
        /// </summary>
        public static void ChangeUserPassword(String TemporaryUserName, String NewTemporaryPassword)
        {
            Site currSite = new Site(Adhoc.SiteName);
            currSite.ChangeUserPassword(TemporaryUserName, NewTemporaryPassword);
        }

        /// <summary>
        /// Grants the temporary user directory listing, upload, append and folder creation on its
        /// home folder, with download off. The user's general settings must load first, because the
        /// home folder comes from them. A load failure is logged and rethrown as code 10016, a
        /// permission failure as code 10015.
        /// </summary>
        public static void PrepareAccountforTempUpload(string TemporaryUserName)
        {
            lock (COMLock)
            {
                Site _site = new Site(Adhoc.SiteName);

                //Get Current user object
                User tempUser = new User(Adhoc.SiteName, TemporaryUserName);
                try //to load general setting of the user
                {
                    GlobalFunction.Log(String.Format("      Getting a reference to the user '{0}' on site '{1}'...", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Verbose);
                    // Until this call, tempUser.HomeFolder is not read from the server.
                    tempUser.LoadGeneralSettings();
                }
                catch (Exception ex)
                {
                    GlobalFunction.Log(String.Format("      Could not get a reference to the user {0} on site {1}, Error:{2}", TemporaryUserName, Adhoc.SiteName, ex.Message), LogLevelTypes.Error);
                    throw new ApplicationException("An Internal error has occurred. Error Code 10016", ex);
                }
                GlobalFunction.Log(String.Format("      Successfully get reference to the user '{0}' on site '{1}'.", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Info);

                PermissionSet permCurrUser = new PermissionSet();
                permCurrUser.Folder = tempUser.HomeFolder;
                permCurrUser.Client = TemporaryUserName;

                //Inherit and modify based on Global permission settings...
                permCurrUser.DirList = true;
                // Download stays off here. finalizeTemporaryUserInformation later sets every flag
                // again from the configured masks.
                permCurrUser.FileDownload = false;
                GlobalFunction.Log(String.Format("      Setting file upload and append permissions for temporary EFT user '{0}'...", TemporaryUserName), LogLevelTypes.Verbose);
                permCurrUser.FileUpload = true;
                permCurrUser.FileAppend = true; // MUST BE TRUE OR THE OPENSSH SERVER WILL NOT LET YOU UPLOAD
                permCurrUser.DirCreate = true;

                //Set Permissions
                try
                {
                    // Wraps any failure as code 10015, with the original exception kept as the
                    // inner exception.
                    _site.SetPermissions(permCurrUser, true);
                }
                catch (Exception ex)
                {
                    GlobalFunction.Log(String.Format("      Failed to set permissions for user {0} on site {1}\n\n\n Error: {2} StackTrace: {3}", TemporaryUserName, 
                                                     Adhoc.SiteName, ex.Message, ex.StackTrace), LogLevelTypes.Error);
                    throw new ApplicationException("An Internal error has occurred. Error Code 10015", ex);
                }
                GlobalFunction.Log(String.Format("      Successfully set file upload and directory listing permissions for temporary EFT user '{0}'.", TemporaryUserName), LogLevelTypes.Info);
            }
        }
       
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns true only when all of these hold: the site exists, the password is empty or
        /// valid, the user exists, and the stored "(STATE=" value is exactly one less than
        /// NewState. Examples: stored 1 and new 2 gives true. Stored 0 and new 2 is rejected as a
        /// skipped step. Stored 2 and new 2 is rejected as not greater. A missing site returns
        /// false with only the start and end log lines.
        /// </summary>
        private static bool ValidateAccountState(String TemporaryUserName, String TemporaryPassword, int NewState)
        {
            bool Result = false;

            GlobalFunction.Log("START-> ValidateAccountState", LogLevelTypes.Events);

            //Getting refeence to the server object
            Server _server = new Server();

            //Getting a reference to the given site
            GlobalFunction.Log(String.Format("   Searching for Site '{0}' ", Adhoc.SiteName), LogLevelTypes.Verbose);

            //Get specific site and validate password for temporary user account
            if (_server.SiteExist(Adhoc.SiteName))
            {
                GlobalFunction.Log(String.Format("   '{0}' Site Name Found on EFT Server...", Adhoc.SiteName), LogLevelTypes.Verbose);

                Site _site = new Site(Adhoc.SiteName);
                GlobalFunction.Log(String.Format("   Validating Password for [{0}] account...", TemporaryUserName), LogLevelTypes.Info);
                // An empty password skips ValidatePassword. finalizeTemporaryUserInformation
                // relies on this by passing "", while sendEmailNotifications refuses empty
                // passwords before calling.
                if (String.IsNullOrEmpty(TemporaryPassword) || _site.ValidatePassword(TemporaryUserName, TemporaryPassword))
                {
                    GlobalFunction.Log(String.Format("   Searching for Account '{0}' on {1} ", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Verbose);

                    User myUser = new User(Adhoc.SiteName, TemporaryUserName);
                    if (myUser.Exist())
                    {
                        GlobalFunction.Log(String.Format("   User account '{0}' found on {1} ", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Info);

                        //Load general settings so we can read the USER FULL NAME
                        myUser.LoadGeneralSettings();

                        int AccountOldState = 0;
                        // TryParse writes 0 when the extracted text is missing or not a number, so
                        // a full name without a marker reads as state 0. For such a user, NewState
                        // 1 is accepted.
                        Int32.TryParse(GlobalFunction.ExtractValueFromFullName(myUser.FullName, "(STATE="), out AccountOldState);

                        GlobalFunction.Log(String.Format("   OldState=[{0}]; NewState=[{1}]  ", AccountOldState.ToString(), NewState.ToString()), LogLevelTypes.Verbose);
                        if (AccountOldState < NewState)
                        {
                            // Only a step of exactly one is accepted.
                            if ((AccountOldState + 1) == NewState)
                            {
                                Result = true;
                            }
                            else
                            {
                                GlobalFunction.Log(String.Format("   New State is not the next logical state than old State", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Error);
                            }
                        }
                        else
                        {
                            GlobalFunction.Log(String.Format("   New state must be greater than old state.  ", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Error);
                        }
                    }
                    else
                    {
                        GlobalFunction.Log(String.Format("   User account '{0}' NOT found on {1} ", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Error);
                    }
                }
                else
                {
                    GlobalFunction.Log(String.Format("   Password provided is not valid for User account '{0}' ", TemporaryUserName), LogLevelTypes.Error);
                }
            }
            GlobalFunction.Log("END-> ValidateAccountState", LogLevelTypes.Events);
            return Result;
        }

        /// <summary>
        /// Writes NewState into the "(STATE=" marker of the user's full name and saves it. With
        /// PerformValidation false, ValidateAccountState is skipped and the password is not used at
        /// all. Both callers in this class pass false after validating on their own. It returns
        /// false when validation fails or the user does not exist.
        /// </summary>
        private static bool ChangeAccountState(String TemporaryUserName, String TemporaryPassword, int NewState, Boolean PerformValidation)
        {
            bool Result = false;
            GlobalFunction.Log("START-> ChangeAccountState", LogLevelTypes.Events);
            if (PerformValidation == false || ValidateAccountState(TemporaryUserName, TemporaryPassword, NewState))
            {
                GlobalFunction.Log(String.Format("   Searching for Account '{0}' on {1} ", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Verbose);

                //Get User and set Account state
                User myUser = new User(Adhoc.SiteName, TemporaryUserName);
                if (myUser.Exist())
                {
                    GlobalFunction.Log(String.Format("   User account '{0}' found on {1} ", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Info);

                    //Load general settings so we can change the USER FULL NAME
                    myUser.LoadGeneralSettings();

                    GlobalFunction.Log(String.Format("   Changing user account [{0}] state {1}", TemporaryUserName, NewState.ToString()), LogLevelTypes.Verbose);

                    // LoadGeneralSettings must run first, so that FullName holds the stored value
                    // that InsertValueToFullName edits. SaveGeneralSettings then writes it back.
                    myUser.FullName = GlobalFunction.InsertValueToFullName(myUser.FullName, "(STATE=", NewState.ToString());
                    myUser.SaveGeneralSettings();
                    GlobalFunction.Log(String.Format("   '{0}' User account state changed to [{1}]", TemporaryUserName, NewState.ToString()), LogLevelTypes.Verbose);
                    Result = true;
                }
                else
                {
                    GlobalFunction.Log(String.Format("   User account '{0}' NOT found on {1} ", TemporaryUserName, Adhoc.SiteName), LogLevelTypes.Error);
                }
            }
            GlobalFunction.Log("END-> ChangeAccountState", LogLevelTypes.Events);
            return Result;
        }

        /// <summary>
        /// Builds a user name with GlobalFunction.rndPasswd, passing TempUserNameLength and a
        /// quarter of it by integer division. A length of 12 gives 3; a length of 10 gives 2. The
        /// lock serializes calls to the generator.
        /// </summary>
        public static String GenerateTemporaryAccount()
        {
            lock (COMLock)
            {
                return CaldaVel.EFTAdhoc.Common.GlobalFunction.rndPasswd(Adhoc.TempUserNameLength, Adhoc.TempUserNameLength / 4, 0, 0, 0, false);
            }
        }

        /// <summary>
        /// Asks the site to create a complex password for the user under the configured settings
        /// level. When the site does not exist, it returns an empty string without error, and the
        /// "created" log line is still written. Any exception is logged with its stack trace and
        /// rethrown as code 10024.
        /// </summary>
        public static String GeneratePassword(String TemporaryUserName)
        {
            String generatedPassword = "";
            try
            {
                lock (COMLock)
                {
                    //Complete ComplexPassword creation for Site
                    GlobalFunction.Log(String.Format("      Creating Complex Password for user '{0}' on site '{1}' ...", TemporaryUserName, Adhoc.SiteName), 
                                       LogLevelTypes.Verbose);
                    Server _server = new Server();
                    if (_server.SiteExist(Adhoc.SiteName))
                    { 
                        Site _site = new Site(Adhoc.SiteName);
                        
                        // Grab password from EFT's built-in complex password system.
                        generatedPassword = _site.CreateComplexPassword(TemporaryUserName, Adhoc.SettingsLevel);
                    }
                    GlobalFunction.Log(String.Format("      Complex Password for user '{0}' created .", TemporaryUserName), LogLevelTypes.Info);
                }
            }
            catch (Exception ex)
            {
                GlobalFunction.Log(String.Format("      The Complex Password for user '{0}' can not be created on site {1} Error: {2} \n\n\n StackTrace: {3}", 
                                   TemporaryUserName, Adhoc.SiteName, ex.Message, ex.StackTrace), LogLevelTypes.Error);
                throw new ApplicationException("An Internal error has occurred. Error Code 10024", ex);
            }
            return generatedPassword;
        }

        //Create temporary user based on the values specified on the configuration file using setting template
        public static void createTemporaryUser(String TemporaryUserName, String TemporaryPassword)
        {
            // Creates the user on the configured site from the settings-level template. The
            // account gets a one-day expiry, "(STATE=0)" as its full name, an enabled regular
            // password and a home folder set as root. If the site does not exist, nothing is
            // created and no error is raised. finalizeTemporaryUserInformation accepts only a
            // state-0 account, so it is the next step.
            lock (COMLock)
            {
                GlobalFunction.Log("START-> Create Temporary User", LogLevelTypes.Events);
                //Getting reference to the Server OBJECT
                GlobalFunction.Log(String.Format("   Creating EFT Temporary User for Setting level {0} on EFT Server...", Adhoc.SettingsLevel.ToString()), LogLevelTypes.Info);

                //Getting refeence to the server object
                Server _server = new Server();

                //Getting a reference to the given site
                if (_server.SiteExist(Adhoc.SiteName))
                {//get a reference to the current site

                    Site _site = new Site(Adhoc.SiteName);

                    //Get a reference to the user template
                    UserTemplate settingLevelTemplate = new UserTemplate(Adhoc.SiteName, Adhoc.SettingsLevel);
                    // Load must run before HasHomeFolder and HomeFolder are read below.
                    settingLevelTemplate.Load();

                    //Create User based on template
                    User newTempUser = new User(Adhoc.SiteName, TemporaryUserName);
                    //set user to use the specified settings level...
                    newTempUser.UserSettingTemplate = Adhoc.SettingsLevel;

                    //Set expiration date in case the setting template specifies no expiration date
                    DateTime tmpExpDate = DateTime.Today.AddDays(1);
                    // Expiry is marked not inherited and switched on.
                    // finalizeTemporaryUserInformation replaces the date when Adhoc.Expirydays is
                    // 0 or more; otherwise tomorrow's date stays.
                    newTempUser.Expire.Inherited = false;
                    newTempUser.Expire.Value = true;
                    newTempUser.ExpirationDate = tmpExpDate;

                    //Set users status state to 0 meaning temporarily created...
                    newTempUser.FullName = "(STATE=0)";

                    //Set home directory for this temporary user
                    if (settingLevelTemplate.HasHomeFolder == true)
                    {
                        // The template folder and user name are joined with no separator, so the
                        // template's HomeFolder must end with "/", as TryConnect's "/<level>/"
                        // does. The fallback builds the same shape: level SAT and user ab12 give
                        // "/SAT/ab12".
                        newTempUser.HomeFolder = settingLevelTemplate.HomeFolder + TemporaryUserName;
                    }
                    else
                    {
                        newTempUser.HomeFolder = "/" + Adhoc.SettingsLevel.ToString() + "/" + TemporaryUserName;
                    }
                    newTempUser.HasHomeFolder.Value = true;
                    newTempUser.AutoAssignFolder = true;//setting for EFT.

                    //set user enable status
                    newTempUser.Enable.Value = true;

                    //set user password
                    newTempUser.Password = TemporaryPassword;
                    newTempUser.Passwordtype = PasswordType.Regular;

                    try
                    {
                        GlobalFunction.Log(String.Format("      Setting home directory...", TemporaryUserName), LogLevelTypes.Verbose);
                        // A failure here is rethrown as code 10017 before SaveGeneralSettings, so
                        // that call is not reached.
                        newTempUser.IsHomeFolderRoot.SetValue(true, false);
                        GlobalFunction.Log(String.Format("      Successfully set home directory.", TemporaryUserName), LogLevelTypes.Info);
                    }
                    catch (Exception ex)
                    {
                        GlobalFunction.Log(String.Format("      Could not set user home directory as root folder for user {0} on site {1}, Error:{2}", 
                                           TemporaryUserName, Adhoc.SiteName, ex.Message), LogLevelTypes.Error);
                        throw new ApplicationException("An Internal error has occurred. Error Code 10017", ex);
                    }

                    //specify General settings to be saved on the EFT server for this temp account
                    newTempUser.SaveGeneralSettings();
                }
                GlobalFunction.Log("END-> Create Temporary User", LogLevelTypes.Events);
            }
        }

        /// <summary>
        /// Second stage. It requires the account at state 0, checked with an empty password so the
        /// password test is skipped. It then sets expiry, enables the account, stores contact
        /// fields and a full name with marker, name and URL, and saves. Last, it applies
        /// permissions from the configured masks and moves the state to 1. Inner failures raise
        /// 10018, but the outer handler catches them, so callers receive 10019 with 10018 as the
        /// inner exception. A bad state raises 10031.
        /// </summary>
        public static void finalizeTemporaryUserInformation(String username, String FullName,
                                                            String Description, String Phone, String Fax, String Email,
                                                            String Custom1, String Custom2, String Custom3, String Comments, Boolean AllowUploads)
        {
            lock (COMLock)
            {

                char[] charsToTrim = { ';', ' ' };
                Email = Email.Trim(charsToTrim);

                GlobalFunction.Log("START-> Finalize Temporary User Information", LogLevelTypes.Events);

                GlobalFunction.Log("   Finalizing Temporary User Information...", LogLevelTypes.Info);

                if (ValidateAccountState(username, "", 1))
                {
                    
                    User myUser = new User(Adhoc.SiteName, username);
                    //load general settings for the user
                    myUser.LoadGeneralSettings();

                    try
                    {
                        //set expiration date

                        if (Adhoc.Expirydays > -1)
                        {
                            // A value of -1 or lower skips this block and keeps the one-day expiry
                            // from creation. Expirydays 7 sets today plus 7 days; 0 sets today's
                            // date.
                            DateTime tmpExpDate = DateTime.Today.AddDays(Adhoc.Expirydays);

                            try
                            {
                                GlobalFunction.Log(String.Format("      Setting expiry date for user '{0}' on site '{1}'...", username, Adhoc.SiteName), LogLevelTypes.Verbose);

                                myUser.Expire.Value = true;
                                myUser.ExpirationDate = tmpExpDate;

                                GlobalFunction.Log(String.Format("      Successfully set expiry date for user '{0}' on site '{1}'.", username, Adhoc.SiteName), LogLevelTypes.Info);
                            }
                            catch (Exception ex)
                            {
                                GlobalFunction.Log(String.Format("      Failed to set expiry date for user '{0}' on site '{1}', Error:{2}", 
                                                   username, Adhoc.SiteName, ex.Message), LogLevelTypes.Error);
                                throw new ApplicationException("An Internal error has occurred. Error Code 10018", ex);
                            }


                            GlobalFunction.Log(String.Format("   Successfully created temporary user for Setting level '{0}' on EFT Server created. ", Adhoc.SettingsLevel.ToString()), LogLevelTypes.Info);
                        }

                        //Turn account back on...
                        //save user email and turn account back on...
                        try
                        {
                            GlobalFunction.Log(String.Format("      Setting Email for user '{0}' on site '{1}'...", username, Adhoc.SiteName), LogLevelTypes.Verbose);

                            myUser.Enable.Value = true;
                            myUser.Email = Email;

                            // The full name becomes the state marker set to 1, then the given
                            // FullName, then "(URL=" with the configured pattern and a closing
                            // parenthesis. This already records state 1, and ChangeAccountState
                            // below writes 1 again after the permissions succeed.
                            myUser.FullName = GlobalFunction.InsertValueToFullName(myUser.FullName, "(STATE=", "1") + FullName + "(URL=" + CaldaVel.EFTAdhoc.Common.Configuration.MailContent.URLPattern + ")";
            
                            myUser.Description = Description;
                            myUser.Phone = Phone;
                            myUser.Fax = Fax;

                            myUser.CustomField1 = Custom1;
                            myUser.CustomField2 = Custom2;
                            myUser.CustomField3 = Custom3;
                            myUser.Comments = Comments;

                            GlobalFunction.Log(String.Format("      Successfully set Email for user '{0}' on site '{1}'.", username, Adhoc.SiteName), LogLevelTypes.Info);

                        }
                        catch (Exception ex)
                        {
                            GlobalFunction.Log(String.Format("      Failed to set Email for user '{0}' on site '{1}', Error:{2}", username, Adhoc.SiteName, ex.Message), LogLevelTypes.Error);
                            throw new ApplicationException("An Internal error has occurred. Error Code 10018", ex);
                        }


                        GlobalFunction.Log(String.Format("   Successfully created temporary user for Setting level '{0}'. ", Adhoc.SettingsLevel.ToString()), LogLevelTypes.Info);

                        //save user settings
                        myUser.SaveGeneralSettings();

                        //now set folder permissions accordingly to allow the user to see list the folder, upload and download
                        PermissionSet permCurrUser = new PermissionSet();
                        // Permissions target the user's home folder as loaded from the server
                        // above.
                        permCurrUser.Client = myUser.UserName;
                        permCurrUser.Folder = myUser.HomeFolder;

                        #region set user permissions

                        //Permissions set
                        if (!AllowUploads)
                        {
                            // Without uploads, each flag comes from DefaultPermissionMask alone.
                            // DirShowInList is forced on in both branches.
                            permCurrUser.FileUpload = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.FileUpload);
                            permCurrUser.FileDownload = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.FileDownload);
                            permCurrUser.FileRename = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.FileRename);
                            permCurrUser.FileDelete = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.FileDelete);
                            permCurrUser.FileAppend = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.FileAppend);
                            permCurrUser.DirCreate = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.DirCreate);
                            permCurrUser.DirDelete = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.DirDelete);
                            permCurrUser.DirList = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.DirList);
                            permCurrUser.DirShowHidden = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.DirShowHidden);
                            permCurrUser.DirShowInList = true;
                            permCurrUser.DirShowReadOnly = Site.isOn(ref Adhoc.DefaultPermissionMask, PermissionsTypes.DirShowReadOnly);
                        }
                        else
                        {
                            // With uploads, Site.isOn computes each flag from
                            // DefaultPermissionMask, UploadPermissionMask and
                            // Adhoc.PermissionOperator together. The masks are passed by ref
                            // because those parameters are declared ref.
                            permCurrUser.FileUpload = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.FileUpload);
                            permCurrUser.FileDownload = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.FileDownload);
                            permCurrUser.FileRename = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.FileRename);
                            permCurrUser.FileDelete = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.FileDelete);
                            permCurrUser.FileAppend = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.FileAppend);
                            permCurrUser.DirCreate = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.DirCreate);
                            permCurrUser.DirDelete = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.DirDelete);
                            permCurrUser.DirList = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.DirList);
                            permCurrUser.DirShowHidden = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.DirShowHidden);
                            permCurrUser.DirShowInList = true;
                            permCurrUser.DirShowReadOnly = Site.isOn(ref Adhoc.DefaultPermissionMask, ref Adhoc.UploadPermissionMask, Adhoc.PermissionOperator, PermissionsTypes.DirShowReadOnly);
                        }
                        #endregion set user permissions
                        //set the permissions for the user specified
                        Site _site = new Site(Adhoc.SiteName);
                        _site.SetPermissions(permCurrUser, false);

                        // Called once per finalize that gets this far, inside the try, so an
                        // exception here also surfaces as code 10019.
                        Registration.DecreaseTotalTransaction(false);

                        //Do not perform validation in this function, the account has already been validated.
                        ChangeAccountState(username, "", 1, false);
                    }
                    catch (Exception ex)
                    {
                        //log error on file
                        GlobalFunction.Log(String.Format("   Failed to reset permissions for a user {0} on site {1}, error:{2}", username, Adhoc.SiteName, ex.Message), LogLevelTypes.Error);
                        throw new ApplicationException("An Internal error has occurred. Error Code 10019", ex);
                    }
                }
                else
                {
                    GlobalFunction.Log("Account user state is invalid", LogLevelTypes.Error);
                    // Raised when the account is missing or not at state 0; finalizing the same
                    // account twice lands here.
                    throw new ApplicationException("An Internal error has occurred. Error Code 10031");
                }

                GlobalFunction.Log("  Successfully finalized temporary User Information", LogLevelTypes.Info);
                GlobalFunction.Log("END-> Finalize Temporary User Information", LogLevelTypes.Events);
            }
        }

        /// <summary>
        /// Writes one audit transaction, plus its file and recipient rows, when the server reports
        /// ARM enabled. Every row is keyed by one upper-case GUID string. With ARM off, nothing is
        /// written and the method returns true. Any exception is logged and makes the method return
        /// false instead of propagating.
        /// </summary>
        public static bool logTransactionToDatabase(String RemoteIPAddress, String strUserName, String strPassword, int intExpiryDays, String strFrom, String strTo, String strCC, String strBcc, String strSubject, String strBody, List<EFTFileInfo> colFiles)
        {
            lock (COMLock)
            {
                bool Result = false;
                Server _server = new Server();
                if (_server.IsARMEnabled == true)
                {
                    //log to datbase
                    try
                    {
                        Guid myGUID = Guid.NewGuid();
                        string msguid = myGUID.ToString().ToUpper();
                        // Free-text fields pass through escapeDatabaseString before the call. Site
                        // name, expiry days and remote address are passed as given.
                        _server.AuditSATTransaction(msguid,
                                                     GlobalFunction.escapeDatabaseString(strFrom),
                                                     GlobalFunction.escapeDatabaseString(strSubject), GlobalFunction.escapeDatabaseString(strBody),
                                                     GlobalFunction.escapeDatabaseString(strUserName),
                                                     GlobalFunction.escapeDatabaseString(""), Adhoc.SiteName, intExpiryDays, RemoteIPAddress, "");



                        // A null or empty file list adds no file rows.
                        if (colFiles != null)
                        {
                            if (colFiles.Count > 0)
                            {
                                foreach (EFTFileInfo tempFile in colFiles)
                                {
                                    _server.AuditSATFile(msguid, GlobalFunction.escapeDatabaseString(tempFile.Filename), tempFile.Size);
                                }
                            }

                        }

                        foreach (string _strTo in strTo.Split(new char[] { ';', ',' }))
                        {
                            if (_strTo != "")
                            {
                                _server.AuditSATEmail(msguid, GlobalFunction.escapeDatabaseString(_strTo), (int)RecipientTypes.To);
                            }
                        }

                        foreach (string _strCC in strCC.Split(new char[] { ';', ',' }))
                        {
                            if (_strCC != "")
                            {
                                _server.AuditSATEmail(msguid, GlobalFunction.escapeDatabaseString(_strCC), (int)RecipientTypes.CC);
                            }
                        }

                        foreach (string _strBcc in strBcc.Split(new char[] { ';', ',' }))
                        {
                            if (_strBcc != "")
                            {
                                _server.AuditSATEmail(msguid, GlobalFunction.escapeDatabaseString(_strBcc), (int)RecipientTypes.Bcc);
                            }
                        }

                        Result = true;
                    }
                    catch (Exception ex)
                    {
                        GlobalFunction.Log(String.Format("Exception trying to log to database:Error:  {0} \n", ex.Message), LogLevelTypes.Error);
                    }                
                }
                else
                {
                    Result = true;
                }
                return Result;
            }
        }
        
        public static bool isValidEmailDomain(String email)
        {
            lock (COMLock)
            {
                if (!String.IsNullOrEmpty(email))
                {
                    String[] arEmailAddresses = email.Trim().Split(new char[] { ',', ';' });
                    for (int i = 0; i < arEmailAddresses.Length; i++)
                    {
                        string tmpEmail = arEmailAddresses[i];
                        if (Adhoc.EnableEmailFiltering)
                        {
                            if (!isValidDestinationDomain(tmpEmail))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    return true;//all emails are in allowed domains...
                }
                return true;//empty
            }
        }

        /// <summary>
        /// Returns true for null or empty input. Otherwise every piece split on ',' or ';' must
        /// pass GlobalFunction.IsEmail. Only the whole string is trimmed, so spaced or trailing
        /// separators hand pieces with spaces, or empty pieces, to IsEmail as they are.
        /// </summary>
        public static bool isValidEmailAddress(String email)
        {
            lock (COMLock)
            {
                if (!String.IsNullOrEmpty(email))
                {
                    String[] arEmailAddresses = email.Trim().Split(new char[] { ',', ';' });
                    for (int i = 0; i < arEmailAddresses.Length; i++)
                    {
                        if (!GlobalFunction.IsEmail(arEmailAddresses[i]))
                        {
                            return false;
                        }
                    }
                    return true;//  all emails are valid email formats...
                }
                return true;//empty
            }
        }

        /// <summary>
        /// Decides one address against the white and black destination lists, each separated by ','
        /// or ';'. A white list of "*" or blank counts as open. Open white list and empty black
        /// list: allowed. Open white list and a black list: blocked when the address contains an
        /// entry. Specific white list and black list "*": only listed domains and their subdomains
        /// pass. Specific white list and any other black list: allowed.
        /// </summary>
        private static bool isValidDestinationDomain(String emailAddress)
        {
            String whiteList = Adhoc.WhiteListDestinationDomain;
            String blackList = Adhoc.BlackListDestinationDomain;

            if ((whiteList.Trim() == "*" || whiteList.Trim() == ""))
            {
                if (blackList.Trim() == "")
                {
                    return true;
                }
            }

            if ((whiteList.Trim() == "*" || whiteList.Trim() == ""))
            {
                foreach (String s in blackList.Split(new char[] { ',', ';' }))
                {
                    if (emailAddress.Contains(s.Trim()))
                    {
                        return false;
                    }
                }
            }
            else if (blackList.Trim() == "*")
            {
                string domain = emailAddress.Substring(emailAddress.LastIndexOf('@') + 1).Trim();
                foreach (String s in whiteList.Split(new char[] { ',', ';' }))
                {
                    string allowed = s.Trim().TrimStart('@');
                    if (allowed != "" && (domain.Equals(allowed, StringComparison.OrdinalIgnoreCase) || domain.EndsWith("." + allowed, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
            return true;
        }


        //GET FRIENDLY NAME FROM EMAIL or EMAIL FROM FRIENDLY NAME using the settings provided.
        public static String[] GetFriendlyName(string data)
        {
            lock (COMLock)
            {
                String[] arrResult = new String[2];
                string[] arRecipients = data.Replace(",", ";").Split(new char[] { ';' });

                String _email = "", _name = "";
                foreach (string strRecipient in arRecipients)
                {
                    if (GlobalFunction.IsEmail(strRecipient))
                    {
                        //This is email continue...
                        _email = _email + strRecipient + ";";
                        _name = _name + convertEmailtoName(strRecipient) + ";";
                    }
                    else
                    {
                        //This is name look up email..
                        _name = _name + checkName(strRecipient) + ";";
                        // checkName runs twice per item, and every smart lookup calls
                        // LoadEFTUsers, which the cache keeps cheap after the first load.
                        _email = _email + convertNametoEmail(checkName(strRecipient)) + ";";
                    }
                }
                //Remove last ";"
                if (_email.EndsWith(";")) _email = _email.Substring(0, _email.Length - 1);
                // Only one trailing ';' is removed from each list, and both lists got one entry
                // per item, so their item counts stay equal.
                if (_name.EndsWith(";")) _name = _name.Substring(0, _name.Length - 1);

                arrResult[0] = _name;
                arrResult[1] = _email;

                return arrResult;
            }
        }

        /// <summary>
        /// With smart text boxes on, it trims the item, drops parentheses and returns "(Full Name)"
        /// of the first cached user whose full name contains the text, ignoring case. With no match
        /// it returns the cleaned text; with the setting off, the input comes back untouched.
        /// Example: "(ann" becomes "ann", matches user "Ann Lee" and returns "(Ann Lee)". Replace
        /// removes every '(' once the text starts with one.
        /// </summary>
        private static String checkName(String name)
        {
            if (Adhoc.UseSmartEmailTextBoxes)
            {
                List<EFTUSERINFO> results = LoadEFTUsers();
                String tmpName = "";
                name = name.Trim();
                if (!String.IsNullOrEmpty(name))
                {
                    //remove parenthesis 
                    if (name.StartsWith("(")) name = name.Replace("(", "");
                    if (name.EndsWith(")")) name = name.Replace(")", "");

                    if (!String.IsNullOrEmpty(name))
                    {
                        //search for name in list of users
                        foreach (EFTUSERINFO userInfo in results)
                        {
                            if (userInfo.FullName.ToUpper().Contains(name.ToUpper().Trim()))
                            {
                                //user FOUND
                                tmpName = "(" + userInfo.FullName + ")";
                                break;
                            }
                        }
                        // Replacing the whole string with tmpName simply yields tmpName.
                        if (!String.IsNullOrEmpty(tmpName)) name = name.Replace(name, tmpName);
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Finds the first cached user whose Email equals the trimmed address, ignoring case, and
        /// returns "(Full Name)". With no match, or with smart text boxes off, the address comes
        /// back as given.
        /// </summary>
        private static String convertEmailtoName(String email)
        {

            if (Adhoc.UseSmartEmailTextBoxes)
            {
                List<EFTUSERINFO> results = LoadEFTUsers();
                
                String name = "";
                foreach (EFTUSERINFO userInfo in results)
                {
                    if (userInfo.Email.Equals(email.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        //user FOUND
                        name = "(" + userInfo.FullName + ")";
                        break;
                    }
                }
                if (!String.IsNullOrEmpty(name))
                    email = email.Replace(email, name);
            }

            return email;
        }

        /// <summary>
        /// Returns the Email of the first cached user whose trimmed full name occurs inside the
        /// trimmed input, case-sensitively, so "(Ann Lee)" from checkName finds "Ann Lee". Users
        /// built by GetUsersforSmartEmails always have a non-empty full name, so the test never
        /// matches on an empty one. With no match or the setting off, the input is returned and
        /// ends up in the address list.
        /// </summary>
        private static String convertNametoEmail(String name)
        {
            if (Adhoc.UseSmartEmailTextBoxes)
            {
                List<EFTUSERINFO> results = LoadEFTUsers();
                
                String email = "";

                foreach (EFTUSERINFO userInfo in results)
                {
                    if (name.Trim().Contains(userInfo.FullName.Trim()))
                    {
                        //user FOUND
                        email = userInfo.Email;
                        break;
                    }
                }
                if (!String.IsNullOrEmpty(email)) name = email;
            }
            return name;
        }

        /// <summary>
        /// Returns the list from the "EFTUsers" cache entry. If the entry is absent, it builds the
        /// list with GetUsersforSmartEmails and stores it for CacheDurationnEFTUsersMins minutes.
        /// The first call after expiry pays for the full server scan. An empty result is stored
        /// too, so the scan is not repeated until the entry is gone.
        /// </summary>
        private static List<EFTUSERINFO> LoadEFTUsers()
        {
            List<EFTUSERINFO> results = new List<EFTUSERINFO>();

            if (Cache.Current["EFTUsers"] != null)
            {
                results = (List<EFTUSERINFO>)Cache.Current["EFTUsers"].GetData();
            }
            else
            {
                //Add this to cache with the configured expiration, then we will refresh automatically...
                results = GetUsersforSmartEmails();
                Cache.Current.Add("EFTUsers", new CacheItem(TimeSpan.FromMinutes(Adhoc.CacheDurationnEFTUsersMins), results));
            }

            return results;

        }


        /// <summary>
        /// Checks the configured site and settings-level template and creates the template and its
        /// home folder when missing. Problems are reported by appending messages to errorMessage
        /// rather than by throwing. The list must already exist; the method adds to it and never
        /// replaces it.
        /// </summary>
        public static void TryConnect(ref List<String> errorMessage)
        {
            try
            {
                GlobalFunction.Log(String.Format("  Testing connection with EFT Server..."), LogLevelTypes.Events);

                GlobalFunction.Log(String.Format("      Retrieving Site ..."), LogLevelTypes.Verbose);
                //Getting a reference to the current site
                Site myEFTSite = new Site(Adhoc.SiteName);
                if (myEFTSite.Exist())
                {
                    GlobalFunction.Log(String.Format("      Retrieving settings level..."), LogLevelTypes.Verbose);
                    UserTemplate myTemplate = new UserTemplate(Adhoc.SiteName, Adhoc.SettingsLevel);
                    if (myTemplate.Exist())
                    {
                        GlobalFunction.Log(String.Format("      Successfully retrieved settings level."), LogLevelTypes.Info);
                    }
                    else
                    {
                        GlobalFunction.Log(String.Format("      User Settings Template not found,  a new User Settings Template  will be created."), LogLevelTypes.Info);
                        myTemplate.HasHomeFolder = true;
                        myTemplate.IsEnable = true;
                        // "/<level>/" ends with '/', which createTemporaryUser relies on when it
                        // appends the user name.
                        myTemplate.HomeFolder = "/" + Adhoc.SettingsLevel.ToString() + "/";
                        myTemplate.Description = " Setting Template used for SAT";
                        myTemplate.AllowChangePassword = false;

                        //save user settings
                        myTemplate.SaveGeneralSettings();

                        //Create Physical template if it doesn't already exist
                        if (!myEFTSite.doesFolderExist(myTemplate.HomeFolder))
                        {
                            myEFTSite.CreatePhysicalFolder(myTemplate.HomeFolder);
                        }

                        GlobalFunction.Log(String.Format("      User Settings Template created in ["+ myTemplate.HomeFolder +"]"), LogLevelTypes.Info);
                    }
                }
                else
                {
                    GlobalFunction.Log(String.Format("      EFT Site '{0}' doesn't exist in EFT Server.", Adhoc.SiteName), LogLevelTypes.Info);
                    // A missing site is logged at Info level and reported through the list; no
                    // template check follows.
                    errorMessage.Add(String.Format("EFT Site '{0}' doesn't exist in EFT Server.", Adhoc.SiteName));
                }
            }
            catch (ApplicationException ex)
            {
                // Both handlers keep only the message text, so callers get no stack trace or
                // exception type.
                errorMessage.Add(ex.Message);
            }
            catch (Exception ex)
            {
                errorMessage.Add(ex.Message);
            }
        }

        //get users from different sites and settings level templates
        public static List<EFTUSERINFO> GetUsersforSmartEmails()
        {
            // Builds the lookup list from Adhoc.SmartEmailUsersSites, a ','-separated list of
            // "site:level" pairs; each pair must contain ':', or indexing [1] throws. The pair
            // equal to Adhoc.SiteName and Adhoc.SettingsLevel, where createTemporaryUser places
            // accounts, is skipped. The site is compared case-sensitively and the level ignoring
            // case. With smart text boxes off, the list is empty.
            List<EFTUSERINFO> users = new List<EFTUSERINFO>();
            GlobalFunction.Log(String.Format("  Getting Users from EFT Server..."), LogLevelTypes.Events);
            if (Adhoc.UseSmartEmailTextBoxes)
            {
                foreach (String strSiteTemplate in Adhoc.SmartEmailUsersSites.Split(new char[] { ',' }))
                {
                    string currSiteName = strSiteTemplate.Split(new char[] { ':' })[0].Trim();
                    string currSettingsLevel = strSiteTemplate.Split(new char[] { ':' })[1].Trim();

                    if (currSiteName != Adhoc.SiteName || (!Adhoc.SettingsLevel.Equals(currSettingsLevel, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        UserTemplate _template = new UserTemplate(currSiteName, currSettingsLevel);
                        // Every user under the template is loaded one by one, so the cost grows
                        // with the user count; LoadEFTUsers caches the result for that reason.
                        List<String> arrTemporaryUsers = _template.GetUserNames();
                        if (arrTemporaryUsers.Count > 0)
                        {
                            foreach (String tmpUser in arrTemporaryUsers)
                            {
                                //get all users on that site for that settings level
                                User _user = new User(currSiteName, tmpUser);
                                _user.LoadGeneralSettings();
                                
                                // Users without an email or full name, or whose email fails
                                // isValidEmailAddress, are left out. That call takes COMLock,
                                // which works even when the caller already holds it.
                                if (!String.IsNullOrEmpty(_user.Email) && !String.IsNullOrEmpty(_user.FullName) && isValidEmailAddress(_user.Email))
                                {
                                    EFTUSERINFO theUser = default(EFTUSERINFO);
                                    theUser.strUserName = _user.UserName;
                                    theUser.strHomeFolder = _user.HomeFolder;
                                    theUser.FullName = _user.FullName;
                                    theUser.Email = _user.Email;
                                    users.Add(theUser);
                                }
                            }
                        }
                    }
                }
            }
            return users;

        }

        /// <summary>
        /// With ASP.NET role management off, every identity passes. With it on, the result is
        /// Roles.IsUserInRole called with the identity's Name.
        /// </summary>
        public static bool AuthenticateUser(IIdentity currentUser)
        {
            bool Result = false;
            if (Roles.Enabled)
            {
                Result = Roles.IsUserInRole(currentUser.Name);
            }
            else
            {
                Result = true;
            }
            return Result;
        }   

        
        #endregion Private Methods
    }
}
