/*
 * Declares a minimal COM view of a Redemption RDO session, with the MAPIOBJECT property and
 * GetMessageFromID.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;

namespace Redemption
{
    /// <summary>
    /// ComImport and Guid bind this to the existing COM interface. TypeIdentifier makes it
    /// type-equivalent with other declarations of that interface, so only the members declared here
    /// can be called.
    /// </summary>
    [ComImport]
    [Guid("E54C5168-AA8C-405F-9C14-A4037302BD9D")]
    [TypeIdentifier]
    public interface IRDOSession
    {
        /// <summary>
        /// Dispatch ID 3. The getter and setter marshal the value as a raw IUnknown pointer.
        /// </summary>
        [DispId(3)]
        object MAPIOBJECT
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.IUnknown)]
            set;
        }

        /// <summary>
        /// The entry ID goes as a BSTR. The store ID and flags are optional VARIANTs and may be
        /// left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RDOMail GetMessageFromID([In] [MarshalAs(UnmanagedType.BStr)] string EntryIDMessage, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object EntryIDStore, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Flags);
    }
}
