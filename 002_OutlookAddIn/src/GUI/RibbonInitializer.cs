/*
 * Pulls every dependency the ribbon needs out of the Autofac container and hands them to the
 * ribbon in one Initialize call, so the ribbon itself never touches the container. Each Resolve
 * runs once, when this method is called. Every type must already be registered, or Resolve throws
 * before Initialize is reached.
 */
using Autofac;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Settings;
using OutlookAddIn.Service;

namespace OutlookAddIn.GUI
{
    internal static class RibbonInitializer
    {
        public static void InitializeRibbon(IContainer pContainer, RibbonExtensibility pRibbon)
        {
            var application = pContainer.Resolve<Application>();
            var packageViewer = pContainer.Resolve<IPackageViewer>();
            var clientPolicy = pContainer.Resolve<IClientPolicy>();
            var serverPolicy = pContainer.Resolve<IServerPolicy>();
            var sendOptions = pContainer.Resolve<ISendOptions>();
            var addinSettings = pContainer.Resolve<IAddinSettings>();
            var addinState = pContainer.Resolve<IAddinState>();
            var httpService = pContainer.Resolve<IHttpService>();
            var entityFactory = pContainer.Resolve<IEntityFactory>();
            var ribbonInvalidator = pContainer.Resolve<IRibbonInvalidator>();
            var outlookMessageBox = pContainer.Resolve<IOutlookMessageBox>();
            var servicePointConfig = pContainer.Resolve<IServicePointConfig>();
            var messageOptions = pContainer.Resolve<Forms.IMessageOptions>();
            var aboutBox = pContainer.Resolve<Forms.IAboutBox>();

            // The arguments are passed by position, in the order in which the ribbon's Initialize
            // method declares its parameters.
            pRibbon.Initialize(application, packageViewer, clientPolicy, serverPolicy, sendOptions, addinSettings,
                addinState, httpService, entityFactory, ribbonInvalidator, outlookMessageBox, servicePointConfig,
                messageOptions, aboutBox);
        }
    }
}
