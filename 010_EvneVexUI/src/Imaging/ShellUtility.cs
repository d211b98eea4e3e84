/*
 * Declares the native shell and user calls and the SHFILEINFO layout used to read a file type's
 * icon.
 */
using System;
using System.Runtime.InteropServices;

namespace EvneVex.UI.Imaging
{
    /// <summary>
    /// Shell32/User32 calls used to read file-type icons.
    /// </summary>
    internal static class ShellUtility
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// 260 and 80 are the fixed buffer sizes of the native struct's display-name and
            /// type-name fields.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Releases an icon handle, such as the hIcon filled in by SHGetFileInfo.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}
