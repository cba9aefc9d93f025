using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Log;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace OutlookAddIn.Processors
{
	#region Delegates

	#endregion Delegates

	/// <summary>
	/// Rewrites a sent email whose package GUID property names a stored package. Attachments become
	/// links, and the listed recipients become the package's expanded recipients.
	/// </summary>
	public class SentItemProcessor : ISentItemProcessor
	{
		#region Static Variables

		/// <summary>
		/// Static, so calls from every instance and every sent-items monitor are handled one at a
		/// time.
		/// </summary>
		private static readonly object _padlock = new object();

		#endregion Static Variables

		#region Instance Variables

		private readonly global::Microsoft.Office.Interop.Outlook.Application _application;
		private readonly IPackageStore _packageStore;
		private readonly IAddinSettings _addinSettings;
		private readonly IAddinState _addinState;
		private readonly IClientPolicy _clientPolicy;
		private readonly ISecurityManager _securityManager;
		private readonly IPackageViewer _packageViewer;
		private readonly IEntityFactory _entityFactory;
		private readonly IFolderManager _folderManager;
		private readonly IHttpService _httpService; 

		#endregion Instance Variables

		#region Constructors

		public SentItemProcessor(global::Microsoft.Office.Interop.Outlook.Application pApplication,
			IPackageStore pPackageStore,
			IAddinSettings pAddinSettings,
			IAddinState pAddinState,
			IClientPolicy pClientPolicy,
			ISecurityManager pSecurityManager,
			IPackageViewer pPackageViewer,
			IEntityFactory pEntityFactory,
			IFolderManager pFolderManager,
			IHttpService pHttpService)
		{
			_application = pApplication;
			_packageStore = pPackageStore;
			_addinSettings = pAddinSettings;
			_addinState = pAddinState;
			_clientPolicy = pClientPolicy;
			_securityManager = pSecurityManager;
			_packageViewer = pPackageViewer;
			_entityFactory = pEntityFactory;
			_folderManager = pFolderManager;
			_httpService = pHttpService;
		}

		#endregion Constructors

		#region Static Methods

		#endregion Static Methods

		#region Instance Methods

		/// <summary>
		/// Invoked when a new item appears in the Outlook sent items folder.  Determines if modification
		/// to the multi-file forward is required and possibly alters it.
		/// </summary>
		public void ModifySentItem(MailItem pMailItem)
		{
			lock (_padlock)
			{
				try
				{
					string guid;
					// Items without the package GUID property are only released.
					if ((guid = GetPackageGuidFromEmail(pMailItem)) != null)
					{
						ModifySentItem(pMailItem, guid);
					}

					// Released inside the try, after any modification. An exception before this
					// line skips the release.
					pMailItem.ReleaseComObject();
				}
				catch (Exception f)
				{
					Logger.Log.Error("Altering sent item", f);
				}
			}
		}

		private void ModifySentItem(MailItem pMailItem, string pGuid)
		{
			DirectoryInfo packageFolder;
			if ((packageFolder = _packageStore.FindPackageFolder(pGuid)) != null)
			{
				// Lock package to guarantee mutually exclusive access, complete any pending serialization work...
				Package package = null;
				// The same DirectoryInfo that Recovery locks. While it is held here, the recovery
				// pass skips this package.
				lock (packageFolder)
				{
					if (ObtainedPackage(ref package, packageFolder))
					{
						AlterSentItem(pMailItem, package);
					}
				}
			}
			else
			{
				// A GUID whose package folder is gone is stripped, so the item is not considered
				// again.
				RemovePackageGuidFromEmail(pMailItem);
			}
		}

		private void RemovePackageGuidFromEmail(MailItem pMailItem)
		{
			SendOrPostCallback function = (object a) =>
			{
				IEmail email = _entityFactory.CreateEmail(pMailItem);
				email.Properties.RemoveProperty(Entity.Properties.PackageGuidTag);
				email.Save(); // NOTE: This needs to be done on the main thread			
			};

			ThisAddIn.SyncContext.Send(function, null); // Guaranteed to be called on addin's thread named							
		}

		private string GetPackageGuidFromEmail(MailItem pMailItem)
		{
			string guid = null;
			SendOrPostCallback function = (object a) =>
			{
				IEmail email = _entityFactory.CreateEmail(pMailItem);
				guid = email.Properties.GetPropertyValue(Entity.Properties.PackageGuidTag);
			};

			ThisAddIn.SyncContext.Send(function, null);

			return guid;
		}

		private bool ObtainedPackage(ref Package pPackage, DirectoryInfo pPackageFolder)
		{
			if (Directory.Exists(pPackageFolder.FullName))
			{
				Package.Deserialize(pPackageFolder, _packageStore, _clientPolicy, _folderManager, _packageViewer, out pPackage);

				// A folder whose package fails to deserialize yields null and is left unmodified.
				return pPackage != null;
			}

			return false;
		}

		private void AlterSentItem(MailItem pMailItem, IPackage pPackage)
		{
			SendOrPostCallback function = (object a) =>
			{
				IEmail email = _entityFactory.CreateEmail(pMailItem);
				_securityManager.RevokeIrmPermission(email); // on DAO, we want to use whatever State is sent to DeRevokeEmailIrmPermission
				email.Attachments.Remove(false, pPackage); // Do this first...
				email.Recipients.Remove(); // Then remove the listed user recipients

				// The recipient list is replaced, not merged, with the expanded recipients of the
				// package.
				foreach (Entity.Recipient recipient in pPackage.ExpandedRecipients)
				{
					email.Recipients.Add(recipient);
				}

				// The first participant is taken as organizer. An empty participant list throws
				// here, before anything is saved.
				Service.DTO.Workspace.WorkspaceParticipant organizer = pPackage.Workspace.Participants.First();

				email.Body.AlterBody(pPackage, organizer.Email, true);
				email.Attachments.AttachLinksFile(pPackage, organizer.Email, true);
				// Removing the tag stops the item from being matched to a package again.
				email.Properties.RemoveProperty(Entity.Properties.PackageGuidTag);
				_securityManager.RestoreIrmPermission(email); // on DAO, we want to use whatever State is sent to DeRevokeEmailIrmPermission
				email.Save(); // NOTE: This needs to be done on the main thread

				// Reached only after Save succeeds, so a failure above keeps the package folder.
				RemovePackage(pPackage);
			};

			ThisAddIn.SyncContext.Send(function, null); // Guaranteed to be called on addin's thread named				
		}

		private void RemovePackage(IPackage pPackage)
		{
			_packageStore.RemovePackageFolder(pPackage);

			pPackage.View.DisplayView(false); // Will hide on main thread...
			pPackage.View.DisposeView();
		}

		#endregion Instance Methods
	}
}
