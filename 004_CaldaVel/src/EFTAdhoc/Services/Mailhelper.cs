/*
 * Builds notification email bodies and sends them over SMTP. GetMailContentFromTemplate reads a
 * template file, or falls back to a built-in body from GetDefaultMailContent when the file is
 * missing, and fills its placeholders from MailValues through GlobalFunction.FillData. SendMessage
 * puts the body into one HTML or plain-text alternate view, optionally embeds ImageLogoFile as a
 * linked resource, splits the recipient lists, applies the configured credentials and sends.
 * SendMessageAsync runs the same send later on a thread pool thread, after a configured delay.
 * MailValues and ImageLogoFile are public fields that the caller sets before using the members
 * that read them.
 */
using System;
using System.Collections;
using System.Net.Mail;
using System.Net;
using System.IO;
using CaldaVel.EFTAdhoc.Common;
using System.Diagnostics;

namespace CaldaVel.EFTAdhoc.Services
{
    public class MailHelper
    {
        /// <summary>
        /// Placeholder-to-value map handed to FillData. It is used on both the template-file path
        /// and the default-body path.
        /// </summary>
        public Hashtable MailValues;
        /// <summary>
        /// Logo embedded in HTML mail under content id "Logo". When it is null, or the file does
        /// not exist, the mail is sent without it.
        /// </summary>
        public FileInfo ImageLogoFile;

        /// <summary>
        /// Returns a built-in body for the template type with its %...% tokens left unfilled. The
        /// line format follows Configuration.MailContent.EmailTemplateFormat, not the type:
        /// &lt;BR&gt; breaks for HTML and "\n" otherwise. A type matching none of the four branches
        /// gives "".
        /// </summary>
        public string GetDefaultMailContent(EmailNotificationTemplateTypes type)
        {
            string sMailBody = "";

            // Only the HTML setting selects the <BR> bodies. Every other format value gets the
            // "\n" bodies.
            if (Configuration.MailContent.EmailTemplateFormat == EmailTemplateTypes.HTML)
            {
                if (type == EmailNotificationTemplateTypes.UsernamePasswordTemplate)
                {
                    if (!Configuration.MailContent.RemoveImageLogoAttachment)
                    {
                        // The %IMAGE_LOGO% line appears only while the logo attachment is kept.
                        // This is the same setting SendMessage checks before embedding the linked
                        // resource.
                        sMailBody += "%IMAGE_LOGO% <BR>";
                        sMailBody += " <BR>";
                    }
                    sMailBody += "%NOTES% <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "Your credentials: <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "Username: %USERNAME%<BR>";
                    sMailBody += "Password: %PASSWORD%<BR>";
                    sMailBody += "<BR>";
                    sMailBody += "Download URL: <BR>";
                    sMailBody += "%URL% <BR>";
                    sMailBody += "<BR>";
                    sMailBody += "The login above will expire in %EXPIRY_DAYS% days.<BR>";
                    sMailBody += "<BR>";
                    sMailBody += "This message was sent using Caldavel® Secure Ad Hoc Transfer system. <BR>";
                    sMailBody += "ServerTime: %SERVER_TIME%";

                }
                // The username-only and password-only bodies each leave out the other credential,
                // so the two can be sent as separate messages.
                if (type == EmailNotificationTemplateTypes.UsernameMessageTemplate)
                {
                    if (!Configuration.MailContent.RemoveImageLogoAttachment)
                    {
                        sMailBody += "%IMAGE_LOGO%  <BR>";
                        sMailBody += " <BR>";
                    }
                    sMailBody += "%NOTES% <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "Your password will be sent in a separate email to protect your account privacy. <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "Username: %USERNAME%<BR>";
                    sMailBody += " <BR>";
                    sMailBody += "Download URL:  <BR>";
                    sMailBody += "%URL%  <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "The login above will expire in %EXPIRY_DAYS% days. <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "This message was sent using Caldavel® Secure Ad Hoc Transfer system.  <BR>";
                    sMailBody += "ServerTime: %SERVER_TIME%";
                }

                // Unlike the other bodies, this one has no blank line between %NOTES% and the next
                // sentence.
                if (type == EmailNotificationTemplateTypes.PasswordMessageTemplate)
                {
                    if (!Configuration.MailContent.RemoveImageLogoAttachment)
                    {
                        sMailBody += "%IMAGE_LOGO% <BR>";
                        sMailBody += " <BR>";
                    }
                    sMailBody += "%NOTES% <BR>";
                    sMailBody += "Your username will be sent in a separate email to protect your account privacy. <BR>";
                    sMailBody += "Password: %PASSWORD%<BR>";
                    sMailBody += " <BR>";
                    sMailBody += "Download URL: <BR>";
                    sMailBody += "%URL%  <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "The login above will expire in %EXPIRY_DAYS% days. <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "This message was sent using Caldavel® Secure Ad Hoc Transfer system.  <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "ServerTime: %SERVER_TIME%";
                }

                if (type == EmailNotificationTemplateTypes.SingleClickAuthMessageTemplate)
                {
                    if (!Configuration.MailContent.RemoveImageLogoAttachment)
                    {
                        sMailBody += "%IMAGE_LOGO% <BR>";
                        sMailBody += " <BR>";
                    }
                    sMailBody += " %NOTES% <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "Your Crendentials: <BR>";
                    sMailBody += "Username: %USERNAME%<BR>";
                    sMailBody += "Password: %PASSWORD%<BR>";
                    sMailBody += " <BR>";
                    sMailBody += "Download URL:  <BR>";
                    sMailBody += "%URL%  <BR>";
                    sMailBody += "Single-Click URL:  <BR>";
                    // The link's visible text is the %URL% value, while its target is
                    // %SINGLE_CLICK_URL%.
                    sMailBody += "<a href='%SINGLE_CLICK_URL%'>%URL%</a> <BR/>";
                    sMailBody += " <BR>";
                    sMailBody += "The login above will expire in %EXPIRY_DAYS% days. <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "This message was sent using Caldavel® Secure Ad Hoc Transfer system.  <BR>";
                    sMailBody += " <BR>";
                    sMailBody += "ServerTime: %SERVER_TIME%";
                }
            }
            else
            {
                // The plain-text bodies repeat the HTML ones line for line, with "\n" in place of
                // <BR>.
                if (type == EmailNotificationTemplateTypes.UsernamePasswordTemplate)
                {
                    if (!Configuration.MailContent.RemoveImageLogoAttachment)
                    {
                        sMailBody += "%IMAGE_LOGO% \n";
                        sMailBody += " \n";
                    }
                    sMailBody += "%NOTES% \n";
                    sMailBody += " \n";
                    sMailBody += "Your credentials: \n";
                    sMailBody += " \n";
                    sMailBody += "Username: %USERNAME%\n";
                    sMailBody += "Password: %PASSWORD%\n";
                    sMailBody += "\n";
                    sMailBody += "Download URL: \n";
                    sMailBody += "%URL% \n";
                    sMailBody += "\n";
                    sMailBody += "The login above will expire in %EXPIRY_DAYS% days.\n";
                    sMailBody += "\n";
                    sMailBody += "This message was sent using Caldavel® Secure Ad Hoc Transfer system. \n";
                    sMailBody += "ServerTime: %SERVER_TIME%";

                }
                if (type == EmailNotificationTemplateTypes.UsernameMessageTemplate)
                {
                    if (!Configuration.MailContent.RemoveImageLogoAttachment)
                    {
                        sMailBody += "%IMAGE_LOGO%  \n";
                        sMailBody += " \n";
                    }
                    sMailBody += "%NOTES% \n";
                    sMailBody += " \n";
                    sMailBody += "Your password will be sent in a separate email to protect your account privacy. \n";
                    sMailBody += " \n";
                    sMailBody += "Username: %USERNAME%\n";
                    sMailBody += " \n";
                    sMailBody += "Download URL:  \n";
                    sMailBody += "%URL%  \n";
                    sMailBody += " \n";
                    sMailBody += "The login above will expire in %EXPIRY_DAYS% days. \n";
                    sMailBody += " \n";
                    sMailBody += "This message was sent using Caldavel® Secure Ad Hoc Transfer system.  \n";
                    sMailBody += "ServerTime: %SERVER_TIME%";
                }

                if (type == EmailNotificationTemplateTypes.PasswordMessageTemplate)
                {
                    if (!Configuration.MailContent.RemoveImageLogoAttachment)
                    {
                        sMailBody += "%IMAGE_LOGO% \n";
                        sMailBody += " \n";
                    }
                    sMailBody += "%NOTES% \n";
                    sMailBody += "Your username will be sent in a separate email to protect your account privacy. \n";
                    sMailBody += "Password: %PASSWORD%\n";
                    sMailBody += " \n";
                    sMailBody += "Download URL: \n";
                    sMailBody += "%URL%  \n";
                    sMailBody += " \n";
                    sMailBody += "The login above will expire in %EXPIRY_DAYS% days. \n";
                    sMailBody += " \n";
                    sMailBody += "This message was sent using Caldavel® Secure Ad Hoc Transfer system.  \n";
                    sMailBody += " \n";
                    sMailBody += "ServerTime: %SERVER_TIME%";
                }

                if (type == EmailNotificationTemplateTypes.SingleClickAuthMessageTemplate)
                {
                    if (!Configuration.MailContent.RemoveImageLogoAttachment)
                    {
                        sMailBody += "%IMAGE_LOGO% \n";
                        sMailBody += " \n";
                    }
                    sMailBody += " %NOTES% \n";
                    sMailBody += " \n";
                    sMailBody += "Your Crendentials: \n";
                    sMailBody += "Username: %USERNAME%\n";
                    sMailBody += "Password: %PASSWORD%\n";
                    sMailBody += " \n";
                    sMailBody += "Download URL:  \n";
                    sMailBody += "%URL%  \n";
                    sMailBody += "Single-Click URL:  \n";
                    sMailBody += "<a href='%SINGLE_CLICK_URL%'>%URL%</a> \n";
                    sMailBody += " \n";
                    sMailBody += "The login above will expire in %EXPIRY_DAYS% days. \n";
                    sMailBody += " \n";
                    sMailBody += "This message was sent using Caldavel® Secure Ad Hoc Transfer system.  \n";
                    sMailBody += " \n";
                    sMailBody += "ServerTime: %SERVER_TIME%";
                }
            }

            return sMailBody;
        }

        /// <summary>
        /// Returns the filled body. If the file exists and reads successfully, its filled text is
        /// returned. If the read fails, the error is traced and the fill is skipped. If the file is
        /// missing, the name is compared with the four configured template paths and the matching
        /// default body is filled instead.
        /// </summary>
        public string GetMailContentFromTemplate(string sTemplateFileName)
        {
            string sMailText = "";
            if (File.Exists(sTemplateFileName))
            {
                // Read Template and Replace the Parameters with Values.
                string ErrorMessage = "";
                if (!GlobalFunction.TryReadFileContents(sTemplateFileName, ref sMailText, ref ErrorMessage))
                    Trace.TraceInformation(String.Format("Reading Error in the File {0}, ErrorMessage: {1} ", sTemplateFileName, ErrorMessage), LogLevelTypes.Error);
                else
                    sMailText = GlobalFunction.FillData(sMailText, MailValues);
            }
            else
            {
                // An empty name skips the "not found" trace but still goes on to the default-body
                // matching below.
                if (!string.IsNullOrEmpty(sTemplateFileName))
                    Trace.TraceInformation(String.Format("File {0} not found, The system will use the default email Templates", sTemplateFileName), LogLevelTypes.Error);

                // Matching is exact, case-sensitive string equality. The checks are independent
                // ifs, so when two settings hold the same path, the later check's body wins.
                if (sTemplateFileName == Configuration.MailContent.UsernameMessageTemplate)
                {
                    sMailText = GetDefaultMailContent(EmailNotificationTemplateTypes.UsernameMessageTemplate);

                }
                if (sTemplateFileName == Configuration.MailContent.PasswordMessageTemplate)
                {
                    sMailText = GetDefaultMailContent(EmailNotificationTemplateTypes.PasswordMessageTemplate);
                }

                if (sTemplateFileName == Configuration.MailContent.UsernamePasswordTemplate)
                {

                    sMailText = GetDefaultMailContent(EmailNotificationTemplateTypes.UsernamePasswordTemplate);

                }

                if (sTemplateFileName == Configuration.MailContent.SingleClickAuthMessageTemplate)
                {
                    sMailText = GetDefaultMailContent(EmailNotificationTemplateTypes.SingleClickAuthMessageTemplate);
                }

                // Replace Parameters.
                sMailText = GlobalFunction.FillData(sMailText, MailValues);
            }

            return sMailText;
        }

        /// <summary>
        /// Queues the send on the thread pool and returns at once. Any failure, including the
        /// ApplicationException thrown by SendMessage, is caught and traced on the pool thread and
        /// never reaches the caller.
        /// </summary>
        public void SendMessageAsync(string p_From, string p_to, string p_cc, string p_bcc, string p_subject, string p_message, bool p_SendmeCopy, bool SavetoDisk)
        {
            // QueueUserWorkItem passes a single object, so the arguments travel in a string array.
            // The two bools round-trip as "True"/"False" through ToString and bool.Parse.
            String[] emailObjects = new String[8] {p_From, p_to, p_cc, p_bcc, p_subject, p_message, p_SendmeCopy.ToString(), SavetoDisk.ToString() };
            System.Threading.ThreadPool.QueueUserWorkItem(SendMailBW_DoWork, emailObjects);
        }

        /// <summary>
        /// Runs on a pool thread and blocks it for the configured delay before sending.
        /// </summary>
        private void SendMailBW_DoWork(object arg)
        {
            String[] list = (String[])arg;
            // The delay is PasswordEmailOffset seconds converted to milliseconds. Example: an
            // offset of 30 gives Sleep(30000).
            System.Threading.Thread.Sleep(Configuration.Adhoc.PasswordEmailOffset * 1000);

            try
            {
                // The indexes must match the order of the array built in SendMessageAsync.
                SendMessage(list[0], list[1], list[2], list[3], list[4], list[5], bool.Parse(list[6]), bool.Parse(list[7]));
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(string.Format("   Failed to send Message asynchronously. Error: {0}", ex.Message), LogLevelTypes.Error);
            }
        }

        /// <summary>
        /// Sends one message synchronously, with the body taken from p_message through
        /// Convert.ToString. An SmtpException is traced and rethrown as an ApplicationException.
        /// Other exceptions, such as FormatException from MailAddress for a malformed address,
        /// propagate unchanged. The client is disposed in every case. p_to, p_cc and p_bcc are each
        /// split, so they must not be null.
        /// </summary>
        public void SendMessage(string p_From, string p_to, string p_cc, string p_bcc, string p_subject, object p_message, bool p_SendmeCopy, bool SavetoDisk)
        {
            SmtpClient objSmtp = new SmtpClient(Configuration.SMTP.Server, Configuration.SMTP.Port);

            try
            {
                Trace.TraceInformation("START -> Send Message", LogLevelTypes.Events);
                GlobalFunction.Log("START -> Send Message", LogLevelTypes.Events);
      

                // Make Body of The Mail.
                AlternateView AlternateViewMsg;
                // An HTML body can show the embedded logo by referring to it as cid:Logo.
                string LogoID = "Logo";


                if (Configuration.MailContent.EmailTemplateFormat == EmailTemplateTypes.HTML)
                {
                    // The body goes in as an alternate view rather than as Body, so the linked
                    // logo resource travels inside the same view.
                    AlternateViewMsg = AlternateView.CreateAlternateViewFromString(Convert.ToString(p_message), new System.Net.Mime.ContentType("text/html"));

                    // When the file is missing, this is only traced. The message is still sent
                    // without the logo.
                    if (!Configuration.MailContent.RemoveImageLogoAttachment && ImageLogoFile != null)
                    {
                        if (!ImageLogoFile.Exists)
                        {
                            Trace.TraceInformation(string.Format("{0} file not found. ", ImageLogoFile.FullName), LogLevelTypes.Error);
                        }
                        else
                        {
                            // Attach Linked Resources..
                            LinkedResource imageLogo = new LinkedResource(ImageLogoFile.FullName);
                            imageLogo.ContentId = LogoID;
                            imageLogo.ContentType.Name = "Logo";
                            AlternateViewMsg.LinkedResources.Add(imageLogo);
                        }
                    }
                }
                else
                {
                    AlternateViewMsg = AlternateView.CreateAlternateViewFromString(Convert.ToString(p_message), new System.Net.Mime.ContentType("text/plain"));
                }

                GlobalFunction.Log(String.Format("FROM        : [{0}] ", p_From), LogLevelTypes.Verbose);
                GlobalFunction.Log(String.Format("TO          : [{0}] ", p_to), LogLevelTypes.Verbose);
                GlobalFunction.Log(String.Format("CC          : [{0}] ", p_cc), LogLevelTypes.Verbose);
                GlobalFunction.Log(String.Format("BCC         : [{0}] ", p_bcc), LogLevelTypes.Verbose);
                GlobalFunction.Log(String.Format("SUBJECT     : [{0}] ", p_subject), LogLevelTypes.Verbose);
                GlobalFunction.Log(String.Format("MESSAGE     : [{0} characters] ", Convert.ToString(p_message).Length), LogLevelTypes.Verbose);
                GlobalFunction.Log(String.Format("SENDMECOPY  : [{0}] ", p_SendmeCopy), LogLevelTypes.Verbose);
                GlobalFunction.Log(String.Format("SAVETODISK  : [{0}] ", SavetoDisk), LogLevelTypes.Verbose);

               

                MailMessage objMail = new MailMessage();
                objMail.AlternateViews.Add(AlternateViewMsg);

                // Needed to Send Mail.
                objSmtp.UseDefaultCredentials = false;

                // SMTP Credentials.
                if (Configuration.SMTP.AuthenticateMethod != SMTPAuthenticateTypes.None)
                {
                    // The stored password goes through GlobalFunction.Decode64 before use.
                    // BasicDigest supplies the user name and password, and NTLMChallenge adds
                    // Domain. Any other method value sets no credentials.
                    if (Configuration.SMTP.AuthenticateMethod == SMTPAuthenticateTypes.BasicDigest)
                        objSmtp.Credentials = new NetworkCredential(Configuration.SMTP.SendUserName, GlobalFunction.Decode64(Configuration.SMTP.SendPassword));
                    else if (Configuration.SMTP.AuthenticateMethod == SMTPAuthenticateTypes.NTLMChallenge)
                        objSmtp.Credentials = new NetworkCredential(Configuration.SMTP.SendUserName, GlobalFunction.Decode64(Configuration.SMTP.SendPassword), Configuration.SMTP.Domain);
                }

                // The sender is trimmed before parsing. The same trimmed value is reused when a
                // copy goes to the sender.
                objMail.From = new MailAddress(p_From.Trim());

                // Make Send To.
                foreach (string sToAddress in p_to.Split(new Char[] { ';', ',' }))
                {
                    if (!string.IsNullOrEmpty(sToAddress.Trim()))
                        objMail.To.Add(sToAddress.Trim());
                }

                // Make Cc.
                foreach (string sCcAdress in p_cc.Split(new Char[] { ';', ',' }))
                {
                    if (!string.IsNullOrEmpty(sCcAdress.Trim()))
                        objMail.CC.Add(sCcAdress.Trim());
                }

                // Bcc.
                foreach (string sBccAddress in p_bcc.Split(new Char[] { ';', ',' }))
                {
                    if (!String.IsNullOrEmpty(sBccAddress.Trim()))
                        objMail.Bcc.Add(sBccAddress.Trim());
                }

                // Message Subject
                if (!string.IsNullOrEmpty(p_subject))
                    objMail.Subject = p_subject.Trim();

                // The sender's copy goes as Bcc, so other recipients do not see it.
                if (p_SendmeCopy)
                    objMail.Bcc.Add(p_From.Trim());

                // Mirrors the content-type choice made for the alternate view above.
                if (Configuration.MailContent.EmailTemplateFormat == EmailTemplateTypes.HTML)
                    objMail.IsBodyHtml = true;
                else
                    objMail.IsBodyHtml = false;

                GlobalFunction.Log(String.Format("   Sending Email to: '{0}', Cc:'{1}', Bcc:'{2}'", objMail.To.ToString(), objMail.CC.ToString(), objMail.Bcc.ToString()), LogLevelTypes.Verbose);
                Trace.TraceInformation(string.Format("   Sending Email to: '{0}', Cc:'{1}', Bcc:'{2}'", objMail.To.ToString(), objMail.CC.ToString(), objMail.Bcc.ToString()), LogLevelTypes.Info);

                // Sending Mail.
                objSmtp.Send(objMail);

               

                Trace.TraceInformation(string.Format("   Email sent successfully."), LogLevelTypes.Events);
            }
            catch (SmtpException SMTPex)
            {
                Trace.TraceInformation(string.Format("   Failed to send Message \n\n\nError: {0} \n\n\n StackTrace: {1}", SMTPex.Message, SMTPex.StackTrace), LogLevelTypes.Error);
                // The caller receives error code 10020 with the SMTP status code, and the original
                // exception as InnerException.
                throw new ApplicationException(string.Format("An Internal error has occurred. Error Code 10020. SMTP Status Code: {0}", SMTPex.StatusCode), SMTPex);
            }
            finally
            {
                // Dispose the resources.
                objSmtp.Dispose();
            }

            // Reached only when the send succeeds, because the SmtpException path throws.
            Trace.TraceInformation("END-> Send Message", LogLevelTypes.Events);
        }
    }
}
