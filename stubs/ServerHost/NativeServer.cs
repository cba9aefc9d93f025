// Stand-in for the native file-transfer server's own objects (the real server is native code and
// not part of this repository). It allocates the progress reporter and the context-variable store
// the way the server hands them to 003 and 006: natively allocated objects whose first field
// points to a table of [UnmanagedCallersOnly] functions.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Telemetry.c;

namespace ServerHost
{
    public static unsafe class NativeServer
    {
        // A native object: the interface part first, then a handle to the managed state behind it.
        [StructLayout(LayoutKind.Sequential)]
        private struct Reporter
        {
            public IUnmanagedProgressReporter Base;
            public IntPtr Target;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Variables
        {
            public PowerShell.IContextVariables Base;
            public IntPtr Store;
        }

        /// <summary>
        /// A native reporter that hands each status string to report. It lives as long as the process.
        /// </summary>
        public static IUnmanagedProgressReporter* CreateReporter(Action<string> report)
        {
            var vtbl = (IUnmanagedProgressReporterVtbl*)NativeMemory.Alloc((nuint)sizeof(IUnmanagedProgressReporterVtbl));
            vtbl->ReportProgress = &ReportProgress;
            var reporter = (Reporter*)NativeMemory.Alloc((nuint)sizeof(Reporter));
            reporter->Base.lpVtbl = vtbl;
            reporter->Target = GCHandle.ToIntPtr(GCHandle.Alloc(report));
            return &reporter->Base;
        }

        /// <summary>
        /// A native variable store over store. It lives as long as the process.
        /// </summary>
        public static PowerShell.IContextVariables* CreateVariables(Dictionary<string, string> store)
        {
            var vtbl = (PowerShell.IContextVariablesVtbl*)NativeMemory.Alloc((nuint)sizeof(PowerShell.IContextVariablesVtbl));
            vtbl->Get = &Get;
            vtbl->Put = &Put;
            var variables = (Variables*)NativeMemory.Alloc((nuint)sizeof(Variables));
            variables->Base.lpVtbl = vtbl;
            variables->Store = GCHandle.ToIntPtr(GCHandle.Alloc(store));
            return &variables->Base;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static void ReportProgress(IUnmanagedProgressReporter* self, char* status)
        {
            ((Action<string>)GCHandle.FromIntPtr(((Reporter*)self)->Target).Target)(new string(status));
        }

        private static Dictionary<string, string> StoreOf(PowerShell.IContextVariables* self)
        {
            return (Dictionary<string, string>)GCHandle.FromIntPtr(((Variables*)self)->Store).Target;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int Get(PowerShell.IContextVariables* self, char* name, char* buf, int bufLen)
        {
            if (!StoreOf(self).TryGetValue(new string(name), out string value))
            {
                return 0;
            }
            if (buf != null)
            {
                value.AsSpan(0, Math.Min(value.Length, bufLen)).CopyTo(new Span<char>(buf, bufLen));
            }
            return value.Length;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static void Put(PowerShell.IContextVariables* self, char* name, char* value)
        {
            StoreOf(self)[new string(name)] = new string(value);
        }
    }
}
