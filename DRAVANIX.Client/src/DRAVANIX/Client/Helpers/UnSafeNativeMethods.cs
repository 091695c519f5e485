/*
 * Turns off persistent cookie storage in WinINet for the whole process by setting
 * INTERNET_OPTION_SUPPRESS_BEHAVIOR with a null handle.
 */
using System;
using System.Runtime.InteropServices;

namespace DRAVANIX.Client.Helpers
{
    internal static class UnSafeNativeMethods //NOSONAR
    {
        const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public static void SuppressCookiePersistence()
        {
            // WinINet expects the option value by pointer, so the int is written to unmanaged
            // memory, passed, and freed right after the call.
            IntPtr optionPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));
            Marshal.StructureToPtr(INTERNET_SUPPRESS_COOKIE_PERSIST, optionPtr, true);
            bool success = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, optionPtr, sizeof(int));
            Marshal.FreeCoTaskMem(optionPtr);
        }
    }
}
