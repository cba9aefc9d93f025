/*
 * Watches a registry setting of type T and raises RegChanged or Error. GetSettingValue returns a
 * success flag with the value as an out parameter.
 */
using System;

namespace OutlookAddIn.Settings
{
    public interface IRegistryMonitor<T>: IDisposable
    {
        event EventHandler RegChanged;

        event System.IO.ErrorEventHandler Error;

        bool GetSettingValue(out T pValue);

        void Start();

        void Stop();
    }
}
