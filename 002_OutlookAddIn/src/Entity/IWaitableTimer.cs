/*
 * Has the same members as System.Timers.Timer, including Elapsed, AutoReset, Interval, Start and
 * Stop, and is disposable, so a timer can be used through this interface.
 */
using System;
using System.ComponentModel;
using System.Timers;

namespace OutlookAddIn.Entity
{
    public interface IWaitableTimer : IDisposable
    {
        event ElapsedEventHandler Elapsed;
        bool AutoReset { get; set; }
        bool Enabled { get; set; }
        double Interval { get; set; }
        ISite Site { get; set; }
        void BeginInit();
        void Close();
        void EndInit();
        void Start();
        void Stop();
    }
}
