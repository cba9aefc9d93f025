using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Log;
using OutlookAddIn.Settings;
using System;
using System.IO;
using System.Threading;
using System.Timers;

namespace OutlookAddIn.Processors
{
	#region Types

	#region Delegates

	#endregion Delegates

	#region Events

	#endregion Events

	#endregion Types

	/// <summary>
	/// Resumes interrupted package transfers. Every package folder in the store is reset once at
	/// construction. After that, a one-shot timer walks the folders and carries each package on
	/// from its persisted state.
	/// </summary>
	internal sealed class Recovery : IRecovery, IDisposable
	{
		#region Constants

		/// <summary>
		/// The timer is restarted only at the end of each pass. So this is the gap between the end
		/// of one pass and the start of the next, and passes never overlap.
		/// </summary>
		private const int RECOVERY_TIMER_INTERVAL = 15000; // 15000 ms == 15 seconds

		#endregion Constants

		#region Instance Variables

		// Interop objects:
		private readonly global::Microsoft.Office.Interop.Outlook.Application _application;

		// Important objects:
		private readonly IExchangeState _exchangeState;
		private readonly IPreprocessor _preprocessor = null;
		private readonly IPostprocessor _postprocessor = null;
		private readonly IClientPolicy _clientPolicy;
		private readonly IServerPolicy _serverPolicy;
		private readonly IAddinSettings _addinSettings;
		private readonly IAddinState _addinState;
		private readonly IPackageStore _packageStore;
		private readonly IPackageViewer _packageViewer;
		private readonly IEntityFactory _entityFactory;
		private readonly IWaitableTimer _recoveryTimer = null;
		private readonly IFolderManager _folderManager;
		private readonly Service.IHttpService _httpService;

		#endregion Instance Variables

		#region Instance Properties

		#endregion Instance Properties

		#region Constructors

		public Recovery(global::Microsoft.Office.Interop.Outlook.Application pApplication,
			IExchangeState pExchangeState,
			IPreprocessor pPreprocessor,
			IPostprocessor pPostprocessor,
			IClientPolicy pClientPolicy,
			IServerPolicy pServerPolicy,
			IAddinSettings pAddinSettings,
			IAddinState pAddinState,
			IPackageStore pPackageStore,
			IPackageViewer pPackageViewer,
			IEntityFactory pEntityFactory,
			IWaitableTimer pWaitableTimer,
			IFolderManager pFolderManager,
			Service.IHttpService pHttpService)
		{
			// Save interop objects:
			_application = pApplication;

			_exchangeState = pExchangeState;
			_preprocessor = pPreprocessor;
			_postprocessor = pPostprocessor;
			_clientPolicy = pClientPolicy;
			_serverPolicy = pServerPolicy;
			_addinSettings = pAddinSettings;
			_addinState = pAddinState;
			_packageStore = pPackageStore;
			_packageViewer = pPackageViewer;
			_entityFactory = pEntityFactory;
			_folderManager = pFolderManager;
			_httpService = pHttpService;



			// Runs before the timer is set up. Every stored package therefore has InUse and
			// TransmissionError cleared, and its file locks re-applied, before the first recovery
			// pass can read it.
			ResetPackagesState();


			// Init recovery timer:
			_recoveryTimer = pWaitableTimer;
			_recoveryTimer.Interval = RECOVERY_TIMER_INTERVAL;
			// One-shot: RecoveryTimer_Elapsed calls Start itself once the pass is done.
			_recoveryTimer.AutoReset = false;
			_recoveryTimer.Enabled = true;
			_recoveryTimer.Elapsed += new ElapsedEventHandler(RecoveryTimer_Elapsed);
		}

		#endregion Constructors

		#region Finalizers

		#endregion Finalizers

		#region Instance Methods

		public void Dispose()
		{
			_recoveryTimer.Dispose();
		}

		private void RecoveryTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Folders can be removed from the store during this loop (RemovePackageFolder), so it
			// walks the list returned by GetPackageFolderListCopy.
			foreach (DirectoryInfo packageFolder in _packageStore.GetPackageFolderListCopy())
			{
				// Once the add-in is exiting, every remaining folder is skipped. The timer is
				// still restarted below.
				if (ThisAddIn.ApplicationExiting.WaitOne(0, false))
					continue;

				// A folder that another thread holds is skipped for this pass and tried again on
				// the next tick. Exclusion works only because other code, such as
				// SentItemProcessor, locks the same DirectoryInfo object.
				if (Monitor.TryEnter(packageFolder))
				{
					try
					{
						RecoveryTimer_ElapsedHelper(packageFolder);
					}
					catch (Exception f)
					{
						// A failing package is logged and does not stop the pass or the timer
						// restart.
						Logger.Log.Error(String.Format("Package recovery failed, package GUID {0}", packageFolder.Name), f);
					}
					finally
					{
						Monitor.Exit(packageFolder);
					}
				}
			}

			_recoveryTimer.Start();
		}

		private void RecoveryTimer_ElapsedHelper(DirectoryInfo pPackageFolder)
		{
			Logger.Log.Debug(String.Format("Recovery thread claimed lock on package folder {0}", pPackageFolder.Name));

			// A folder that no longer exists, or holds no files, is dropped from the store instead
			// of being recovered.
			if (Directory.Exists(pPackageFolder.FullName) && Directory.GetFiles(pPackageFolder.FullName).Length > 0)
			{
				RecoverPackage(pPackageFolder);
			}
			else
			{
				_packageStore.RemovePackageFolder(pPackageFolder.Name);
			}
		}

		private void RecoverPackage(DirectoryInfo pPackageFolder)
		{
			MailItem mailItem = null;

			Package package;
			bool success = Package.Deserialize(pPackageFolder, _packageStore, _clientPolicy, _folderManager, _packageViewer, out package);
			// CancelledPackage runs only for a package that deserialized and is not in use. When
			// no matching email is found, it cleans the package as a side effect.
			if (success && package != null && !package.InUse && !CancelledPackage(package, ref mailItem))
			{
				RecoverPackageHelper(package, pPackageFolder, mailItem);
			}
			else if (!success)
			{
				Logger.Log.Warn(String.Format("Recovery thread removing package folder since the package with GUID {0} could not be deserialized", pPackageFolder.Name));
				_packageStore.RemovePackageFolder(pPackageFolder.Name);
			}
		}

		private void RecoverPackageHelper(IPackage pPackage, DirectoryInfo pPackageFolder, MailItem pMailItem /* May be null */)
		{
			// Set the package on the package view.  This is needed in case restoring in the middle of the package
			// upload, and the upload fails, so that the retry will work.
			pPackage.View.Package = pPackage;
			pPackage.View.DisplayView(true); // Need to show recovery forms if recovering so file status in package pane can be correctly set after upload canceled

			bool wasConnectedToExchange = _exchangeState.IsConnectedToExchange(pPackage.StoredID);
			IEmail recoveredEmail = _entityFactory.CreateEmail(pMailItem);
			// All four conditions must hold. Otherwise the package is left untouched and is looked
			// at again on the next pass.
			if (_addinState.IsConnected() && // method to be used when on DAO...
				wasConnectedToExchange &&
				!_addinState.IsDisabled() &&
				_clientPolicy.PolicyApplied) // Package was not stored in outbox when on DAO, user was mailsecured prior to addin load, and addin disabled
			{
				// Any state not listed below, such as PENDING_SENT_ITEM_MODIFICATION, takes no
				// action here.
				if (pPackage.State == PACKAGE_STATE.PENDING_FILE_PERSISTENCE)
				{
					RecoverPackagePendingFilePersistence(pPackage, pMailItem);
				}
				else if (pPackage.State == PACKAGE_STATE.PENDING_WORKSPACE_INITIATE)
				{
					RecoverPackagePendingWorkspaceInitiate(pPackage, recoveredEmail);
				}
				else if (pPackage.State == PACKAGE_STATE.PENDING_PACKAGE_UPLOAD)
				{
					RecoverPackagePendingUpload(pPackage, recoveredEmail);
				}
				else if (pPackage.State == PACKAGE_STATE.PENDING_WORKSPACE_COMMIT)
				{
					RecoverPackagePendingWorkspaceCommit(pPackage, recoveredEmail);
				}
				else if (pPackage.State == PACKAGE_STATE.PENDING_EMAIL_DELIVERY)
				{
					HandlePackagePendingEmailDelivery(pPackage);
				}
				else if (pPackage.State == PACKAGE_STATE.PACKAGE_UNRECOVERABLE)
				{
					HandleUnrecoverableError(pPackage);
				}
			}
		}

		/// <summary>
		/// Returns true when the package's email can no longer be found, and cleans the package in
		/// that case. SynchronizationContext.Send is synchronous, so the values set inside the
		/// callback are ready once it returns.
		/// </summary>
		private bool CancelledPackage(IPackage pPackage, ref MailItem pMailItem)
		{
			MailItem mailItem = null;

			// Cleared first so the caller never keeps an item from an earlier call.
			pMailItem = null;

			// Stays true, meaning cancelled, unless the helper finds the email.
			bool cancelled = true;

			SendOrPostCallback function = (object a) =>
			{
				cancelled = CancelledPackageHelper(pPackage, ref mailItem);
			};
			ThisAddIn.SyncContext.Send(function, null);

			pMailItem = mailItem;

			if (cancelled)
			{
				Logger.Log.Info(String.Format("Could not find corresponding email for package, package ID {0}, package GUID {1}.  Cleaning package.", pPackage.ID, pPackage.GUID));
				pPackage.Clean();
			}

			return cancelled;
		}

		// NOTE: must be called on the main thread only...
		private bool CancelledPackageHelper(IPackage pPackage, ref MailItem pMailItem)
		{
			// NOTE: must be enveloped in a using statement.  Not also that 'using' blocks are the only fool-proof way to ensure release of COM objects.
			using (ComObjectWrapper<MAPIFolder> outboxFolder = pPackage.GetFolderFromStore(OlDefaultFolders.olFolderOutbox).WithComCleanup())
			{
				// Allow upload to continue for recipients that had no error, outbox will remain open until data sent to all users
				if (pPackage.State == PACKAGE_STATE.PENDING_EMAIL_DELIVERY || pPackage.State == PACKAGE_STATE.PENDING_SENT_ITEM_MODIFICATION)
				{
					// Can leave the package intact no matter whether email is in outbox or sent items...
					using (ComObjectWrapper<Items> outboxMailItems = outboxFolder.Resource.Items.WithComCleanup())
					{
						// Any item left in the outbox keeps the package, even one that is not this
						// package's email.
						if (pPackage.GetCorrespondingEmailFromFolder(ref pMailItem, OlDefaultFolders.olFolderSentMail) ||
							outboxMailItems.Resource.Count > 0) // Allow upload to continue, still sending to other users
						{
							return false;
						}
					}
				}
				else
				{
					// Can't leave the package intact...
					if (pPackage.GetCorrespondingEmailFromFolder(ref pMailItem, OlDefaultFolders.olFolderOutbox))
					{
						// Before delivery, the package survives only while its email is still in
						// the outbox.
						return false;
					}
				}
			}

			return true;
		}

		// Need to reset this information since if the package was locked while being uploaded, AND exchange state was switched during that 
		// ntime, restoring the package with the wrong set of file locks would cause user to be blocked allowing exchange state transition.
		private void ResetPackagesState()
		{
			// Blocking lock, unlike the TryEnter in the timer pass. This runs in the constructor
			// before the timer exists.
			foreach (DirectoryInfo packageFolder in _packageStore.GetPackageFolderListCopy())
			{
				lock (packageFolder)
				{
					ResetPackageState(packageFolder);
				}
			}
		}

		private void ResetPackageState(DirectoryInfo packageFolder)
		{
			Package package;
			// The result of Deserialize is ignored here. Only a null package is skipped.
			Package.Deserialize(packageFolder, _packageStore, _clientPolicy, _folderManager, _packageViewer, out package);

			if (package != null)
			{
				package.InUse = false;
				package.TransmissionError = false;
				package.Serialize();

				// Done after Serialize, so the file locks match the reset state that was just
				// written.
				_packageStore.LockPackageFiles(package);
			}
		}

		private void RecoverPackagePendingFilePersistence(IPackage pPackage, MailItem pMailItem)
		{
			Logger.Log.Info(String.Format("Recovering package pending file persistence, package GUID {0}", pPackage.GUID));

			SendOrPostCallback function = (object a) =>
			{
				// Restarts from the mail item rather than the stored package, because file
				// persistence had not finished.
				_preprocessor.InitiateProcessing(pMailItem); // Guaranteed to be called on addin's thread named	
			};
			ThisAddIn.SyncContext.Send(function, null);
		}

		private void RecoverPackagePendingWorkspaceInitiate(IPackage pPackage, IEmail pEmail)
		{
			Logger.Log.Info(String.Format("Recovering package pending workspace intiation, package GUID {0}", pPackage.GUID));
			_preprocessor.InitiateWorkspace(pPackage, pEmail); // Guaranteed to be called on addin's thread named	
		}

		private void RecoverPackagePendingUpload(IPackage pPackage, IEmail pEmail)
		{
			Logger.Log.Info(String.Format("Recovering package pending delivery, package ID {0}, package GUID {1}", pPackage.ID, pPackage.GUID));
			_preprocessor.UploadPackage(pPackage, pEmail); // Guaranteed to be called on addin's thread named	
		}

		private void RecoverPackagePendingWorkspaceCommit(IPackage pPackage, IEmail pEmail)
		{
			Logger.Log.Info(String.Format("Recovering package pending workspace commit, package GUID {0}", pPackage.GUID));
			_preprocessor.CommitWorkspace(pPackage, pEmail); // Guaranteed to be called on addin's thread named	
		}

		private void HandlePackagePendingEmailDelivery(IPackage pPackage)
		{
			Logger.Log.Info(String.Format("Recovering package pending email delivery, package GUID {0}", pPackage.GUID));
			// The progress meter is finished before the postprocessor is handed the completed
			// package.
			pPackage.View.ProgressMeter.Finish();
			_postprocessor.PackageTransferComplete(pPackage);
		}

		private void HandleUnrecoverableError(IPackage pPackage)
		{
			// The view shows the package's state and offers to recover its email.
			pPackage.View.UpdateView();
		}

		#endregion Instance Methods

		#region Static Methods

		#endregion Static Methods
	}
}
