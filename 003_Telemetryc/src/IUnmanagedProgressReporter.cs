namespace Telemetry.c
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The native server's progress reporter: laid out as a C++ object with one virtual method,
    /// its first field points to the table of that method.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IUnmanagedProgressReporter
    {
        public IUnmanagedProgressReporterVtbl* lpVtbl;
    }

    /// <summary>
    /// Method table of the native reporter. ReportProgress takes the reporter itself and a
    /// NUL-terminated UTF-16 status string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IUnmanagedProgressReporterVtbl
    {
        public delegate* unmanaged[Cdecl]<IUnmanagedProgressReporter*, char*, void> ReportProgress;
    }
}
