/*
 * Watches one Outlook folder for newly added items and runs periodic work on a timer, forwarding
 * both to abstract hooks that subclasses implement. Dispose detaches the handlers and releases the
 * folder's COM objects.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Extensions;
using OutlookAddIn.Entity;
using System;
using System.Runtime.InteropServices;
using System.Timers;

namespace OutlookAddIn.Monitors
{
	public abstract class AbstractMonitor : IDisposable
	{
		private readonly MAPIFolder _folder;
		private readonly Items _folderItems;

		// Important objects:
		private readonly IWaitableTimer _timer;

		public string StoreID { get; private set; }

		/// <summary>
		/// The timer is one-shot: _timer_Elapsed starts it again once TimerElapsed has returned.
		/// </summary>
		protected AbstractMonitor(MAPIFolder pFolder, IWaitableTimer pWaitableTimer, int pTimerInterval)
		{
			_folder = pFolder;
			// Kept in a field so the Items object that receives the ItemAdd subscription is the
			// same one unsubscribed and released in Dispose.
			_folderItems = pFolder.Items;
			_timer = pWaitableTimer;
			StoreID = pFolder.StoreID;

			((ItemsEvents_Event)_folderItems).ItemAdd += _folderItems_ItemAdd;

			_timer.AutoReset = false;
			_timer.Interval = pTimerInterval;
			_timer.Elapsed += _timer_Elapsed;
			_timer.Start();
		}

		public void Dispose()
		{
			// The timer is unhooked and disposed first so no new TimerElapsed call starts while
			// the folder objects are being released.
			_timer.Elapsed -= _timer_Elapsed;
			_timer.Dispose();

			if (_folderItems != null)
				((ItemsEvents_Event)_folderItems).ItemAdd -= _folderItems_ItemAdd;

			if (_folder != null)
				_folder.ReleaseComObject();

			if (_folderItems != null)
				_folderItems.ReleaseComObject();
		}

		private void _timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			TimerElapsed();
			_timer.Start();
		}

		private void _folderItems_ItemAdd(object pItem)
		{
			ItemAdd(pItem);
		}

		protected abstract void ItemAdd(object pItem);
		protected abstract void TimerElapsed();
	}
}
