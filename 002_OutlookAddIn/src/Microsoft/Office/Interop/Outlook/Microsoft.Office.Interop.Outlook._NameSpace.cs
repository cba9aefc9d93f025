/*
 * Declares, as an embedded IDispatch interop type, the Outlook NameSpace members for creating
 * recipients, fetching items by entry ID, and reading offline and Exchange connection state, the
 * MAPI object and accounts. Calls are made by DispId, so each must match Outlook's type library.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport()]
    [TypeIdentifier()]
    [Guid("00063002-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _NameSpace
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x210a)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Recipient CreateRecipient([In, MarshalAs(UnmanagedType.BStr)] string RecipientName);
        /// <summary>
        /// EntryIDStore is an optional VARIANT and becomes Type.Missing when omitted; the item
        /// returns through IDispatch as object and must be cast to its real type, such as MailItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2109)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetItemFromID([In, MarshalAs(UnmanagedType.BStr)] string EntryIDItem, [In, Optional, MarshalAs(UnmanagedType.Struct)] object EntryIDStore);
        [DispId(0xfa4c)]
        bool Offline { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfa4c)] get; }
        /// <summary>
        /// MAPIOBJECT is marshalled as IUnknown rather than IDispatch.
        /// </summary>
        [DispId(0xf100)]
        object MAPIOBJECT { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf100)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        [DispId(0xfac1)]
        OlExchangeConnectionMode ExchangeConnectionMode { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfac1)] get; }
        [DispId(0xfad0)]
        Accounts Accounts { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfad0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
