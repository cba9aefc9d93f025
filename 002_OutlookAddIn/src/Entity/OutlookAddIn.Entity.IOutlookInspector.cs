/*
 * Wraps an Outlook Inspector window with its MailItem and a Close event.
 */
namespace OutlookAddIn.Entity
{
    using System;

    using Microsoft.Office.Interop.Outlook;

    public interface IOutlookInspector
    {
        Inspector Window { get; }
        MailItem MailItem { get; }
        event EventHandler Close;
    }
}
