using System.Runtime.InteropServices;

namespace PowerShell
{
    /// <summary>
    /// The native server's store of context variables: laid out as a C++ object with virtual
    /// methods, its first field points to the table of those methods.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IContextVariables
    {
        public IContextVariablesVtbl* lpVtbl;
    }

    /// <summary>
    /// Method table of the native store; names and values are NUL-terminated UTF-16 strings.
    /// Get copies at most bufLen characters of the value into buf (which may be null) and returns
    /// the value's length, 0 when the name is missing. Put stores the value under the name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IContextVariablesVtbl
    {
        public delegate* unmanaged[Cdecl]<IContextVariables*, char*, char*, int, int> Get;
        public delegate* unmanaged[Cdecl]<IContextVariables*, char*, char*, void> Put;
    }
}
