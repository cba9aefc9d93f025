// Stand-in for Redemption (the extended MAPI library), not the real library: the session, message
// and attachment views the add-in reads, and the loader it creates sessions through.

namespace Redemption
{
    public interface RDOSession : IRDOSession
    {
    }

    public interface RDOMail
    {
        RDOAttachments Attachments { get; }
    }

    public interface RDOAttachments
    {
        int Count { get; }
        RDOAttachment this[object Index] { get; }
    }

    public interface RDOAttachment
    {
        string DisplayName { get; }
        rdoAttachmentType Type { get; }
        /// <summary>A MAPI property by its tag (the Fields default member).</summary>
        object this[object PropTag] { get; }
        void SaveAsFile(string Path);
    }

    /// <summary>
    /// Creates Redemption sessions without the registry. Redemption's native library does not exist
    /// here: the session is the in-memory host's, which logs on to its store (InMemoryRedemption.cs).
    /// </summary>
    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession()
        {
            return new InMemoryRDOSession();
        }
    }
}
