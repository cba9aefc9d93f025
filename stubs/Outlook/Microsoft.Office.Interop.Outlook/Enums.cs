// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), not the real interop
// assembly: the enumerations the add-in uses, with only the members it uses, each with the value
// the real object model gives it. The in-memory host (InMemory*.cs) also uses a few more: the IMAP
// account type, the unblocked attachment level, SMTP and distribution-list entries and plain users.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderDrafts = 16
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlBodyFormat
    {
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public enum OlExchangeConnectionMode
    {
        olNoExchange = 0,
        olCachedConnectedHeaders = 500,
        olCachedConnectedDrizzle = 600,
        olCachedConnectedFull = 700,
        olOnline = 800
    }

    public enum OlAccountType
    {
        olExchange = 0,
        olImap = 1,
        olPop3 = 2
    }

    public enum OlPermission
    {
        olUnrestricted = 0,
        olDoNotForward = 1,
        olPermissionTemplate = 2
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olEmbeddeditem = 5,
        olOLE = 6
    }

    public enum OlAttachmentBlockLevel
    {
        olAttachmentBlockLevelNone = 0,
        olAttachmentBlockLevelOpen = 1
    }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeDistributionListAddressEntry = 1,
        olExchangeRemoteUserAddressEntry = 5,
        olSmtpAddressEntry = 30
    }

    public enum OlDisplayType
    {
        olUser = 0,
        olDistList = 1,
        olPrivateDistList = 5
    }
}
