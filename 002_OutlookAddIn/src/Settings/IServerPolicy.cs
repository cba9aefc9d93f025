/*
 * Loads policy from the server or from a cache, exposes it as Settings, and raises PolicyLoaded
 * and PolicyChanged.
 */
using System;

namespace OutlookAddIn.Settings
{
    public interface IServerPolicy: IDisposable
    {
        event ServerPolicy.PolicyChangedEventHandler PolicyChanged;

        event ServerPolicy.PolicyLoadedEventHandler PolicyLoaded;

        IPolicySettings Settings { get; }

        void GetPolicyFromServer();

        void GetCachedPolicy();
    }
}
