/*
 * Creates the per-account sent item and outbox folder monitors through the entity factory and owns
 * their lifetime. The same timer and processors are passed to both factory calls. After
 * construction, callers check ProperlyInitialized, which asks a freshly built validator whether
 * the monitor counts match the configured accounts. If they don't, HandleImproperInitialization
 * records the failure in the shared add-in state and warns the user with a modal box. Dispose
 * shuts the monitors down.
 */
using OutlookAddIn.Entity;
using OutlookAddIn.GUI;
using OutlookAddIn.Log;
using OutlookAddIn.Processors;
using MonitorManagerResource = OutlookAddIn.Resources.Monitors.MonitorManager;
using System;
using System.Windows.Forms;

namespace OutlookAddIn.Monitors
{
	#region Types

	#region Delegates

	#endregion Delegates

	#endregion Types

	internal class MonitorManager : IMonitorManager, IDisposable
	{
		#region Instance Variables

		private readonly IAddinState _addinState;
		private readonly IEntityFactory _entityFactory;
		private readonly IOutlookMessageBox _outlookMessageBox;

		#endregion Instance Variables

		#region Instance Properties

		public ISentItemMonitor[] SentItemMonitors { get; private set; }
		public IOutboxMonitor[] OutboxMonitors { get; private set; }

		#endregion Instance Properties

		#region Constructors

		public MonitorManager(IPreprocessor pPreprocessor,
			IAddinState pAddinState,
			IEntityFactory pEntityFactory,
			ISentItemProcessor pSentItemProcessor,
			IOutlookMessageBox pOutlookMessageBox,
			IWaitableTimer pWaitableTimer)
		{
			_addinState = pAddinState;
			_outlookMessageBox = pOutlookMessageBox;
			_entityFactory = pEntityFactory;

			// Create sent item monitors first to ensure deleted packages do not reappear...
			SentItemMonitors = pEntityFactory.CreateSentItemMonitors(pWaitableTimer, pSentItemProcessor);
			OutboxMonitors = pEntityFactory.CreateOutboxMonitors(pPreprocessor, pWaitableTimer);
		}

		#endregion Constructors

		#region Instance Methods

		public void Dispose()
		{
			// Outbox monitors are disposed before sent item monitors, the reverse of the order
			// they were created in.
			if (OutboxMonitors != null) // May not have initialized due to catastrophic failure...
			{
				Logger.Log.Info("Disposing outbox monitors");
				foreach (IOutboxMonitor monitor in OutboxMonitors)
				{
					monitor.Dispose();
				}
			}

			if (SentItemMonitors != null) // May not have initialized due to catastrophic failure...
			{
				Logger.Log.Info("Disposing sent item monitors");
				foreach (ISentItemMonitor monitor in SentItemMonitors)
				{
					monitor.Dispose();
				}
			}
		}

		public bool ProperlyInitialized()
		{
			// A new validator is built on every call from the current arrays, so it sees whatever
			// the factory actually produced, including null.
			return _entityFactory.CreateMonitorValidator(OutboxMonitors, SentItemMonitors).ValidConfiguration();
		}

		public void HandleImproperInitialization()
		{
			// The state is set before the modal box is shown, because ShowModal blocks until the
			// user dismisses it and other code may read the state meanwhile.
			_addinState.State = ADDIN_STATE.IMPROPER_INITIALIZATION;

			Logger.Log.Info("The addin was improperly initialized");

			string message;

			// The add-in's display name fills the first placeholder of the localized message.
			message = String.Format(MonitorManagerResource.ImproperInitializationMessage,
				"EFT Outlook Add-in");

			_outlookMessageBox.ShowModal(
				message,
				MonitorManagerResource.ImproperInitializationCaption,
				MessageBoxButtons.OK,
				MessageBoxIcon.Warning);
		}

		#endregion Instance Methods

		#region Static Methods

		#endregion Static Methods
	}
}
