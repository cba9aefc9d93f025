/*
 * Answers whether Exchange is connected for a store ID, for the primary account, or for a
 * connection mode and session. It also raises StateChanged, offers StartTimer and is disposable.
 */
namespace OutlookAddIn.Entity
{
    using System;
    using System.Runtime.ExceptionServices;

    using Microsoft.Win32;
    using Microsoft.Office.Interop.Outlook;

    using OutlookAddIn.Settings;

    using Log;

    using System.IO.IsolatedStorage;

    public interface IExchangeState : IDisposable {
        event ExchangeState.StateChangedEventHandler StateChanged;
        bool IsConnectedToExchange(string pStoreID);
        void StartTimer();
        bool IsPrimaryAccountConnectedToExchange();
        bool IsConnectedToExchange(OlExchangeConnectionMode pExchangeConnectionMode, NameSpace pSession);
    }
}
