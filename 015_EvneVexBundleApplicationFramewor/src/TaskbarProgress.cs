/*
 * Sets progress on a window's taskbar button through the shell's COM ITaskbarList3 interface,
 * created once in the static constructor. If creation fails, the field stays null and both public
 * methods do nothing.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace EvneVex.BundleApplicationFramework
{
    static partial class TaskbarProgress
    {
        static readonly ITaskbarList3 _taskBar;

        /// <summary>
        /// The inherited ITaskbarList methods come first because a flat IUnknown-based interface
        /// must list every slot in vtable order; reordering them would call the wrong method.
        /// </summary>
        [ComImport]
        [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITaskbarList3
        {
            [PreserveSig]
            void HrInit();

            [PreserveSig]
            void AddTab(IntPtr hwnd);

            [PreserveSig]
            void DeleteTab(IntPtr hwnd);

            [PreserveSig]
            void ActivateTab(IntPtr hwnd);

            [PreserveSig]
            void SetActiveAlt(IntPtr hwnd);

            [PreserveSig]
            void MarkFullscreenWindow(IntPtr hwnd, bool fFullscreen);

            [PreserveSig]
            void SetProgressValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal);

            [PreserveSig]
            void SetProgressState(IntPtr hwnd, TaskbarProgressState tbpFlags);
        }

        static TaskbarProgress()
        {
            try
            {
                _taskBar = (ITaskbarList3)new TaskbarList();
            }
            catch
            {
            }
        }

        public static void SetProgress(IntPtr hwnd, int completed, int total)
        {
            // Values convert to ulong, so a negative int would become a very large number.
            _taskBar?.SetProgressValue(hwnd, (ulong)completed, (ulong)total);
        }

        public static void SetState(IntPtr hwnd, TaskbarProgressState state)
        {
            _taskBar?.SetProgressState(hwnd, state);
        }
    }
}
