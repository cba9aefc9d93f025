/*
 * Declares the three PropertyAccessor calls that read, write and delete item properties addressed
 * by schema-name strings, each dispatched by DispId through IDispatch.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport()]
    [TypeIdentifier]
    [Guid("0006302D-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _PropertyAccessor
    {
        /// <summary>
        /// Values cross as VARIANTs (UnmanagedType.Struct), so GetProperty yields a boxed object
        /// whose runtime type depends on the property, and SetProperty accepts any
        /// VARIANT-compatible value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfafb)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetProperty([In, MarshalAs(UnmanagedType.BStr)] string SchemaName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfafc)]
        void SetProperty([In, MarshalAs(UnmanagedType.BStr)] string SchemaName, [In, MarshalAs(UnmanagedType.Struct)] object Value);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfb91)]
        void DeleteProperty([In, MarshalAs(UnmanagedType.BStr)] string SchemaName);
    }
}
