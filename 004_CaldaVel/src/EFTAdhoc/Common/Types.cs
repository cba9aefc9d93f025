using System;

namespace CaldaVel.EFTAdhoc.Common
{
    /// <summary>
    /// A message is logged when the configured level is at least the message's level.
    /// </summary>
    public enum LogLevelTypes
    {
        Error,
        Events,
        Info,
        Verbose,
        Internal
    }

    public enum EmailBehaviorTypes
    {
        UsernameAndPasswordInOneEmailToRecipient,
        UsernameAndPasswordInSeperateEmailsToRecipient,
        UsernameToRecipientAndPasswordToSender,
        UsernameAndPasswordInSeperateEmailsToSender,
        SingleClickAuthentication
    }

    public enum SMTPAuthenticateTypes
    {
        None,
        BasicDigest,
        NTLMChallenge
    }

    public enum EmailNotificationTemplateTypes
    {
        UsernamePasswordTemplate,
        UsernameMessageTemplate,
        PasswordMessageTemplate,
        SingleClickAuthMessageTemplate
    }

    /// <summary>
    /// The format of the mail templates and of the mails sent.
    /// </summary>
    public enum EmailTemplateTypes
    {
        HTML,
        TextPlain
    }
}
