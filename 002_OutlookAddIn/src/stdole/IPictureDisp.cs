/*
 * Declares the OLE picture dispatch interface, with only its Handle property, as a type-equivalent
 * COM import.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace stdole
{
    /// <summary>
    /// InterfaceIsIDispatch sends calls through IDispatch late binding. Dispatch ID 0 marks Handle
    /// as the default member, which DefaultMember matches.
    /// </summary>
    [TypeIdentifier]
    [DefaultMember("Handle")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    [ComImport]
    public interface IPictureDisp
    {
        [DispId(0)]
        int Handle
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }
}
