/*
 * Reads a registry value on demand and, after Start, waits on a dedicated thread for change
 * notifications on its key. GetSettingValue opens the key through the managed registry API on each
 * call, while the watcher holds its own native handle until the watch ends. Start and Stop are
 * serialised by a lock and coordinate through a manual-reset terminate event; Dispose stops the
 * watch and then closes that event.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace OutlookAddIn.Settings
{
    /// <summary>
    /// Watches one registry value on a background thread through RegNotifyChangeKeyValue and
    /// raises RegChanged on that thread whenever the key's values change. Any failure to open or
    /// watch the key, such as a system without advapi32, is reported through Error and ends the
    /// watch.
    /// </summary>
    public class RegistryMonitor<T> : IRegistryMonitor<T>
    {
        /// <summary>
        /// These are Win32 access rights: query lets the key's values be read, and notify allows
        /// registering with RegNotifyChangeKeyValue.
        /// </summary>
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_NOTIFY = 0x0010;

        private readonly RegistryHive _registryHive;
        private readonly string _registryKeyPath;
        private readonly string _registryValueName;
        /// <summary>
        /// Stop sets this to end the wait loop, and Start resets it so a restarted monitor does not
        /// stop at once.
        /// </summary>
        private readonly ManualResetEvent _terminateEvent = new ManualResetEvent(false);
        private readonly object _padlock = new object();
        private Thread _monitorThread;

        public event EventHandler RegChanged;

        public event ErrorEventHandler Error;

        public RegistryMonitor(RegistryHive pRegistryHive, string pRegistryKeyPath, string pRegistryValueName)
        {
            _registryHive = pRegistryHive;
            _registryKeyPath = pRegistryKeyPath;
            _registryValueName = pRegistryValueName;
        }

        /// <summary>
        /// Returns false when the key or value is missing or cannot be converted to T.
        /// </summary>
        public bool GetSettingValue(out T pValue)
        {
            pValue = default(T);

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(_registryHive, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(_registryKeyPath, false))
                {
                    object value = key?.GetValue(_registryValueName);

                    if (value == null)
                    {
                        return false;
                    }

                    // Convert.ChangeType turns the stored object into T, for example a DWORD of 1
                    // into true for bool, or a string "30" into 30 for int. A conversion that
                    // fails throws, and the catch below returns false.
                    pValue = (T)Convert.ChangeType(value, typeof(T));
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starting a monitor that is already running does nothing.
        /// </summary>
        public void Start()
        {
            lock (_padlock)
            {
                if (_monitorThread != null)
                {
                    return;
                }

                _terminateEvent.Reset();
                // A background thread, so a monitor left running does not keep the process alive.
                _monitorThread = new Thread(MonitorThread) { IsBackground = true, Name = "RegistryMonitor" };
                _monitorThread.Start();
            }
        }

        public void Stop()
        {
            lock (_padlock)
            {
                if (_monitorThread == null)
                {
                    return;
                }

                _terminateEvent.Set();
                // Join waits until the watcher has seen the event, closed its key and returned, so
                // no RegChanged is raised after Stop returns.
                _monitorThread.Join();
                _monitorThread = null;
            }
        }

        public void Dispose()
        {
            Stop();
            _terminateEvent.Close();
        }

        private void MonitorThread()
        {
            try
            {
                WatchKey();
            }
            catch (Exception e)
            {
                // Any exception from opening or watching, including a Win32Exception with the
                // API's error code, ends the thread and goes to Error. _monitorThread stays set
                // afterwards, so Start does nothing until Stop has been called.
                Error?.Invoke(this, new ErrorEventArgs(e));
            }
        }

        private void WatchKey()
        {
            IntPtr registryKey;
            // Casting the hive to a handle gives the predefined root key, because RegistryHive
            // values are the Win32 HKEY constants.
            int result = NativeMethods.RegOpenKeyEx(new IntPtr((int)_registryHive), _registryKeyPath, 0, KEY_QUERY_VALUE | KEY_NOTIFY, out registryKey);

            if (result != 0)
            {
                throw new System.ComponentModel.Win32Exception(result);
            }

            try
            {
                using (AutoResetEvent changedEvent = new AutoResetEvent(false))
                {
                    WaitHandle[] waitHandles = new WaitHandle[] { changedEvent, _terminateEvent };

                    while (true)
                    {
                        // The notification is asynchronous and one-shot, so it is registered again
                        // before every wait.
                        result = NativeMethods.RegNotifyChangeKeyValue(registryKey, false, RegChangeNotifyFilter.Value,
                            changedEvent.SafeWaitHandle.DangerousGetHandle(), true);

                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception(result);
                        }

                        // Index 0 is the change event. The only other possible result, the
                        // terminate event at index 1, ends the loop, and the finally block closes
                        // the key.
                        if (WaitHandle.WaitAny(waitHandles) != 0)
                        {
                            return;
                        }

                        RegChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            finally
            {
                NativeMethods.RegCloseKey(registryKey);
            }
        }
    }
}
