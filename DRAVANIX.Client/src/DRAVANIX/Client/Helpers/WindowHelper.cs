/*
 * Brings another process's main window to the front through User32, first restoring it if it is
 * minimized.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace DRAVANIX.Client.Helpers
{
    public static class WindowHelper
    {
        /// <summary>
        /// The ShowWindow command that restores a minimized window.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr handle);

        public static void BringProcessToFront(Process process)
        {
            // The handle is IntPtr.Zero when the process has no main window.
            IntPtr handle = process.MainWindowHandle;

            if (IsIconic(handle))
            {
                ShowWindow(handle, SW_RESTORE);
            }

            // The result is not checked, so a refused foreground change goes unreported.
            SetForegroundWindow(handle);
        }
    }
}
