using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using System;
using System.Runtime.InteropServices;
using System.Timers;

namespace OutlookAddIn.Monitors
{
	/// <summary>
	/// Base for folder monitors. A subclass sees new folder items through ItemAdd and timer ticks
	/// through TimerElapsed.
	/// </summary>
	public abstract class AbstractMonitor : IDisposable
	{
		private readonly MAPIFolder _folder;
		private readonly Items _folderItems;

		// Important objects:
		private readonly IWaitableTimer _timer;

		public string StoreID { get; private set; }

		public void Dispose()
		{
			_timer.Dispose();

			if (_folder != null)
				Marshal.ReleaseComObject(_folder);

			if (_folderItems != null)
				Marshal.ReleaseComObject(_folderItems);
		}

		private void _timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			TimerElapsed();
			// Restarted only after TimerElapsed returns, so ticks never overlap. If it throws,
			// Start is not reached.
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
