/*
 * Builds the add-in's entities from Outlook COM objects: an email, an editor or a send-using
 * account from a MailItem, and an inspector wrapper from an Inspector. It also builds a package
 * from an email, folder, settings and viewer, and creates the arrays of outbox and sent-item
 * monitors, each taking an IWaitableTimer and a processor.
 */
namespace OutlookAddIn.Entity
{
    using Autofac;
    using Autofac.Core;
    using Autofac.Builder;
    using Autofac.Features.Metadata;

    using Log;

    using Microsoft.Office.Interop.Outlook;

    using OutlookAddIn.GUI.UserControls;
    using OutlookAddIn.Monitors;
    using OutlookAddIn.Processors;
    using OutlookAddIn.Settings;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Xml.Serialization;

    public interface IEntityFactory
    {
        /// <summary>
        /// Its arguments have the same array types that CreateOutboxMonitors and
        /// CreateSentItemMonitors return.
        /// </summary>
        IMonitorValidator CreateMonitorValidator(IOutboxMonitor[] pOutboxMonitors, ISentItemMonitor[] pSentItemMonitors);
        IPackage CreatePackage(IEmail pEmail, System.IO.DirectoryInfo pPackageFolder, IPackageSettings pPackageSettings, IPackageViewer pPackageViewer);
        IEmail CreateEmail(MailItem pMailItem);
        IEmailEditor CreateEmailEditor(MailItem pMailItem, bool pInlineResponse);
        ISendUsingAccount CreateSendUsingAccount(MailItem pMailItem);
        IOutlookInspector CreateOutlookInspector(Inspector pInspector);
        ISentItemMonitor[] CreateSentItemMonitors(IWaitableTimer pWaitableTimer, ISentItemProcessor pSentItemProcessor);
        IOutboxMonitor[] CreateOutboxMonitors(IPreprocessor pPreprocessor, IWaitableTimer pWaitableTimer);
    }
}
