/*
 * Embedded COM interop interface for the Shell32 Folder automation object, exposing its title, its
 * items and CopyHere. Each member is bound by DispId and marshalled as BSTR, interface or VARIANT,
 * and Title is the default member.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
    [CompilerGenerated]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [DefaultMember("Title")]
    [TypeIdentifier]
    [ComImport]
    public interface Folder
    {
        [DispId(0)]
        string Title
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743812)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();

        /// <summary>
        /// Both arguments are passed as VARIANTs, and vOptions may be left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743816)]
        void CopyHere(
            [In] [MarshalAs(UnmanagedType.Struct)] object vItem, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object vOptions);
    }
}
