/*
 * Declares part of Outlook's MailItem dispatch interface as an embedded interop type.
 * TypeIdentifier together with the Guid lets the runtime treat it as equivalent to the same
 * interface in Outlook's interop types, so the Guid must stay exact. Because the interface is
 * IDispatch-based, each call goes through Invoke by its DispId rather than by position. Members
 * can therefore be listed in any order, but every DispId must match Outlook's type library or the
 * call reaches a different member or fails.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport marks this as an interface implemented by COM objects; the runtime creates no
    /// managed implementation, and a cast from an Outlook item succeeds only while the Guid
    /// matches.
    /// </summary>
    [ComImport()]
    [Guid("00063034-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _MailItem
    {
        [DispId(0xf000)]
        Application Application { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf000)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0xf00b)]
        NameSpace Session { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf00b)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Parent is typed object and marshalled as IDispatch, so it comes back as a plain COM
        /// object that must be cast to whatever interface the caller expects.
        /// </summary>
        [DispId(0xf001)]
        object Parent { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf001)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0xf815)]
        Attachments Attachments { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf815)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Body, and HTMLBody further down, are BStr strings with setters, so the text can be read
        /// and replaced; BodyFormat decides which form Outlook treats as the message's format.
        /// </summary>
        [DispId(0x9100)]
        string Body { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x9100)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x9100)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0xf01e)]
        string EntryID { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf01e)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Size carries no MarshalAs because an int needs no conversion between the dispatch call
        /// and managed code.
        /// </summary>
        [DispId(0xe08)]
        int Size { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe08)] get; }
        [DispId(0x37)]
        string Subject { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Copy hands the new item back through IDispatch as object, so it must be cast before its
        /// mail members can be used.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf032)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Copy();
        /// <summary>
        /// Modal is Optional and marshalled as a VARIANT, so it can be omitted, passing
        /// Type.Missing, and Outlook then applies its own default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf0a6)]
        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object Modal);
        /// <summary>
        /// Move returns the moved item as a fresh IDispatch object rather than updating this
        /// reference; the destination goes in as a MAPIFolder interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf034)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Move([In, MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf048)]
        void Save();
        [DispId(0xe02)]
        string BCC { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe02)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe02)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0xe03)]
        string CC { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe03)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe03)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// DeferredDeliveryTime crosses as a VARIANT date mapped to DateTime, and its setter lets
        /// the delivery time be changed.
        /// </summary>
        [DispId(0xf)]
        DateTime DeferredDeliveryTime { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf)] [param: In] set; }
        [DispId(0xe01)]
        bool DeleteAfterSubmit { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe01)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe01)] [param: In] set; }
        [DispId(0xf404)]
        string HTMLBody { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf404)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf404)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Recipients is read-only here as a collection interface, while To, CC and BCC are
        /// writable BStr strings.
        /// </summary>
        [DispId(0xf814)]
        Recipients Recipients { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf814)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0xe04)]
        string To { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe04)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe04)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf075)]
        void Send();
        [DispId(0xfa49)]
        OlBodyFormat BodyFormat { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfa49)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfa49)] [param: In] set; }
        [DispId(0xfac6)]
        OlPermission Permission { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfac6)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfac6)] [param: In] set; }
        /// <summary>
        /// PropertyAccessor returns the interface that reads, writes and deletes properties by
        /// schema name.
        /// </summary>
        [DispId(0xfafd)]
        PropertyAccessor PropertyAccessor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfafd)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// SendUsingAccount can be both read and assigned, passing an Account interface in either
        /// direction.
        /// </summary>
        [DispId(0xfad1)]
        Account SendUsingAccount { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfad1)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfad1)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        [DispId(0xfc7d)]
        string PermissionTemplateGuid { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfc7d)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfc7d)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
