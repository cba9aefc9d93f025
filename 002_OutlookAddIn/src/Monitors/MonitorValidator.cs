/*
 * Checks that the number of folder monitors created matches the accounts in the Outlook session.
 * Only Exchange and POP3 accounts count. The expected total is two monitors per supported account,
 * compared against the combined outbox and sent item counts. A mismatch is logged with a
 * breakdown, and any exception is treated as an invalid configuration.
 */
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using System;
using System.Linq;

namespace OutlookAddIn.Monitors
{
	public class MonitorValidator : IMonitorValidator
	{
		#region Constants

		/// <summary>
		/// Total monitors expected per supported account, with outbox and sent item monitors
		/// counted together; e.g. 3 supported accounts expect 6.
		/// </summary>
		private const int EXPECTED_MONITORS_PER_ACCOUNT = 2;		

		#endregion Constants

		#region Instance Variables

		private readonly Microsoft.Office.Interop.Outlook.Application _application;
		private readonly IOutboxMonitor[] _outboxMonitors;
		private readonly ISentItemMonitor[] _sentItemMonitors;

		#endregion Instance Variables

		#region Constructors

		public MonitorValidator(Microsoft.Office.Interop.Outlook.Application pApplication,
			IOutboxMonitor[] pOutboxMonitors,
			ISentItemMonitor[] pSentItemMonitors)
		{
			_application = pApplication;
			_outboxMonitors = pOutboxMonitors;
			_sentItemMonitors = pSentItemMonitors;
		}

		#endregion Constructors

		#region Instance Methods		

		public bool ValidConfiguration()
		{
			try
			{
				// The session COM object is wrapped in a using block so it is released when the
				// block exits, on both return paths.
				using (var session = _application.Session.WithComCleanup())
				{
					int expectedMonitorCount = GetSupportedAccountCount(session.Resource) * EXPECTED_MONITORS_PER_ACCOUNT;

					// A null monitor array counts as zero. For example, 2 supported accounts
					// expect 4 monitors; 2 outbox plus 1 sent item gives 3, so the result is false
					// and the counts are logged.
					int outboxMonitorCount = _outboxMonitors != null ? _outboxMonitors.Count() : 0;
					int sentItemMonitorCount = _sentItemMonitors != null ? _sentItemMonitors.Count() : 0;
					int monitorCount = outboxMonitorCount + sentItemMonitorCount;
					bool monitorsValid = monitorCount == expectedMonitorCount;
					if (monitorsValid == false)
					{
						Logger.Log.Error(String.Format(
							"Expected folder monitor count {0}, actual {1}, outbox monitor count {2}, sent item monitor count {3}",
							expectedMonitorCount,
							monitorCount,
							outboxMonitorCount,
							sentItemMonitorCount));
					}
					return monitorsValid;
				}
			}
			catch (Exception f)
			{
				// Any failure while reading the session or its accounts is reported as an invalid
				// configuration rather than propagated.
				Logger.Log.Error("Validating folder monitor configuration", f);
				return false;
			}
		}

		private int GetSupportedAccountCount(global::Microsoft.Office.Interop.Outlook.NameSpace pSession)
		{
			using (var accounts = pSession.Accounts.WithComCleanup())
			{
				// Accounts of any other type are left out of the count, so they add nothing to the
				// expected total.
				var supportedAccounts = accounts.Resource.ComLinq<global::Microsoft.Office.Interop.Outlook.Account>().Where(a => IsSupportedAccountType(a.AccountType));
				return supportedAccounts != null?supportedAccounts.Count() : 0;
			}
		}

		private bool IsSupportedAccountType(global::Microsoft.Office.Interop.Outlook.OlAccountType pAccountType)
		{
			return pAccountType == global::Microsoft.Office.Interop.Outlook.OlAccountType.olExchange || 
				pAccountType == global::Microsoft.Office.Interop.Outlook.OlAccountType.olPop3;
		}

		#endregion Instance Methods
	}
}
