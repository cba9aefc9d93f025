using System;

namespace OutlookAddIn.Entity
{
    /// <summary>
    /// Checks attachments as they are added to a mail being composed; dispose it when the mail is
    /// closed.
    /// </summary>
    public interface IEmailEditor : IDisposable
    {
    }
}
