namespace OutlookAddIn.Entity
{
    using System;
    using System.Timers;

    using OutlookAddIn.Settings;

    using Log;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Describes all possible states of an addin
    /// </summary>
    [Flags]
    public enum ADDIN_STATE : int {
        /// <summary>
        /// Flag values combine; several conditions can hold at once.
        /// </summary>
        DISCONNECTED = 0x01,
        VERSION_MISMATCH = 0x02,
        LICENSE_UNAVAILABLE = 0x04,
        SERVICES_UNAVAILABLE = 0x08,
        IMPROPER_INITIALIZATION = 0x10,
        NO_POLICY = 0x20,
        CERTIFICATE_UNTRUSTED = 0x40,
        /// <summary>
        /// The add-in starts without a policy; the client policy clears this bit once the server
        /// policy has been loaded or changed.
        /// </summary>
        POLICY_LOADING = NO_POLICY,
        /// <summary>
        /// DISCONNECTED is left out, so losing the connection alone does not mark the add-in
        /// disabled.
        /// </summary>
        DISABLED = VERSION_MISMATCH | LICENSE_UNAVAILABLE | SERVICES_UNAVAILABLE | IMPROPER_INITIALIZATION | 
                       NO_POLICY | CERTIFICATE_UNTRUSTED
    };

    public interface IAddinState : IDisposable
    {
        event AddinState.StateChangedEventHandler StateChanged;

        ADDIN_STATE State { get; set; }
        UNAUTHORIZED_STATE? UnauthorizedState { get; set; }
        void StartTimer();
        /// <summary>
        /// Intervals depend on the current state, so this must be called after every state change.
        /// </summary>
        void UpdateTimerIntervalBasedOnCurrentState();
        void PingServer();
        bool IsDisabled();
        bool VersionMismatch();
        bool WebServicesUnavailable();
        bool IsConnected();
        bool WasDisconnected();
        bool Reconnected();
        /// <summary>
        /// pAdd true sets the flag, false clears it, leaving other flags untouched.
        /// </summary>
        void UpdateState(ADDIN_STATE pState, bool pAdd);
    }
}
