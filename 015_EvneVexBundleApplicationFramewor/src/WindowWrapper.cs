/*
 * Wraps a raw window handle as an IWin32Window so WinForms APIs that expect an owner window can
 * take it.
 */
using System;
using System.Windows.Forms;

namespace EvneVex.BundleApplicationFramework
{
    internal class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            this.Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}
