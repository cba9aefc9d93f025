/*
 * Builds the add-in's entity objects, combining the long-lived services it receives once in its
 * constructor with the per-call arguments each Create method takes. It passes itself into the
 * email, editor, inspector and sent-item monitor objects it creates, so those objects can build
 * further entities through the same factory. The monitor methods create one monitor per folder
 * that the folder manager reports for the sent-mail or outbox type, and all of those monitors
 * share the caller's timer. Each inspector gets its own new security manager, property accessor
 * and ribbon invalidator.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using System.IO;

using OutlookAddIn.Settings;
using OutlookAddIn.GUI;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Monitors;
using OutlookAddIn.Processors;
using OutlookAddIn.Service;

namespace OutlookAddIn.Entity
{
    public class EntityFactory : IEntityFactory
    {
        private readonly Outlook.Application _application;
        private readonly IOutlookMessageBox _outlookMessageBox;
        private readonly IAddinSettings _addinSettings;
        private readonly IAddinState _addinState;
        private readonly IExchangeState _exchangeState;
        private readonly IServerPolicy _serverPolicy;
        private readonly IClientPolicy _clientPolicy;
        private readonly IFolderManager _folderManager;
        private readonly IPackageStore _packageStore;
        private readonly IDeliveryDate _deliveryDate;
        private readonly IHttpService _httpService;
        private readonly IAttachments _attachments;
        private readonly IProperties _properties;
        private readonly IRecipients _recipients;
        private readonly ISender _sender;
        private readonly IBody _body;

        /// <summary>
        /// Only stores references; no argument is checked for null, so a missing service surfaces
        /// later, when a created entity uses it.
        /// </summary>
        public EntityFactory(Outlook.Application pApplication, IOutlookMessageBox pOutlookMessageBox, IAddinSettings pAddinSettings, IAddinState pAddinState, IExchangeState pExchangeState, IServerPolicy pServerPolicy, IClientPolicy pClientPolicy, IFolderManager pFolderManager, IPackageStore pPackageStore, IDeliveryDate pDeliveryDate, IHttpService pHttpService, IAttachments pAttachments, IProperties pProperties, IRecipients pRecipients, ISender pSender, IBody pBody)
        {
            _application = pApplication;
            _outlookMessageBox = pOutlookMessageBox;
            _addinSettings = pAddinSettings;
            _addinState = pAddinState;
            _exchangeState = pExchangeState;
            _serverPolicy = pServerPolicy;
            _clientPolicy = pClientPolicy;
            _folderManager = pFolderManager;
            _packageStore = pPackageStore;
            _deliveryDate = pDeliveryDate;
            _httpService = pHttpService;
            _attachments = pAttachments;
            _properties = pProperties;
            _recipients = pRecipients;
            _sender = pSender;
            _body = pBody;
        }

        public IMonitorValidator CreateMonitorValidator(IOutboxMonitor[] pOutboxMonitors, ISentItemMonitor[] pSentItemMonitors)
        {
            return new MonitorValidator(_application, pOutboxMonitors, pSentItemMonitors);
        }

        /// <summary>
        /// Package folder, settings and viewer vary per call, while package store, client policy
        /// and folder manager are the factory's shared instances.
        /// </summary>
        public IPackage CreatePackage(IEmail pEmail, DirectoryInfo pPackageFolder, IPackageSettings pPackageSettings, IPackageViewer pPackageViewer)
        {
            return new Package(pEmail, pPackageFolder, pPackageSettings, _packageStore, _clientPolicy, _folderManager, pPackageViewer);
        }

        public IEmail CreateEmail(Outlook.MailItem pMailItem)
        {
            var email = new Email(_application, this, _deliveryDate, _attachments, _properties, _recipients, _sender, _body);
            // SetMailItem must follow construction because the Email constructor takes only
            // services, so the returned object is bound to the mail item here.
            email.SetMailItem(pMailItem);
            return email;
        }

        public IEmailEditor CreateEmailEditor(Outlook.MailItem pMailItem, bool pInlineResponse)
        {
            // The editor receives this factory, so it can create further entities for the same
            // item; pInlineResponse is passed through unchanged.
            return new EmailEditor(_application, pMailItem, _addinSettings, _addinState, _outlookMessageBox, this, pInlineResponse);
        }

        public ISendUsingAccount CreateSendUsingAccount(Outlook.MailItem pMailItem)
        {
            return new SendUsingAccount(pMailItem, _application);
        }

        public IOutlookInspector CreateOutlookInspector(Outlook.Inspector pInspector)
        {
            var ribbonInvalidator = new RibbonInvalidator();
            var propertyAccessor = new PropertyAccessor();
            // The security manager shares the property accessor built just above, and both are new
            // for every inspector, so one window's accessor is never reused for another.
            var securityManager = new SecurityManager(_application, propertyAccessor, _addinSettings, _outlookMessageBox);
            return new OutlookInspector(pInspector, ribbonInvalidator, this, securityManager);
        }

        public ISentItemMonitor[] CreateSentItemMonitors(IWaitableTimer pWaitableTimer, ISentItemProcessor pSentItemProcessor)
        {
            // An empty folder array yields an empty monitor array; every monitor shares the same
            // timer, sent-item processor and package store.
            var sentItemFolders = _folderManager.GetAllFoldersOfType(Outlook.OlDefaultFolders.olFolderSentMail);
            var sentItemMonitors = new ISentItemMonitor[sentItemFolders.Length];

            for (int i = 0; i < sentItemFolders.Length; i++)
            {
                sentItemMonitors[i] = new SentItemMonitor(sentItemFolders[i], _packageStore, this, pWaitableTimer, pSentItemProcessor);
            }

            return sentItemMonitors;
        }

        public IOutboxMonitor[] CreateOutboxMonitors(IPreprocessor pPreprocessor, IWaitableTimer pWaitableTimer)
        {
            // One outbox monitor per outbox folder, so two outboxes give a two-element array; each
            // monitor gets the shared preprocessor, Exchange state, server policy and timer.
            var outboxFolders = _folderManager.GetAllFoldersOfType(Outlook.OlDefaultFolders.olFolderOutbox);
            var outboxMonitors = new IOutboxMonitor[outboxFolders.Length];

            for (int i = 0; i < outboxFolders.Length; i++)
            {
                outboxMonitors[i] = new OutboxMonitor(outboxFolders[i], pPreprocessor, _exchangeState, _serverPolicy, pWaitableTimer);
            }

            return outboxMonitors;
        }
    }
}
