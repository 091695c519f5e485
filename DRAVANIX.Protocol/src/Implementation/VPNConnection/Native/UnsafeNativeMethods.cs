/*
 * Wraps the rasapi32 calls that read and store the credentials of a phonebook entry, and that
 * create or update entries. They sit behind one lazily created shared instance. Each method passes
 * caller-prepared unmanaged buffers straight through and returns the native result code, and only
 * GetCredentials catches exceptions.
 */
using System;
using System.Runtime.InteropServices;
using DRAVANIX.Protocol.Core.Constants;
using DRAVANIX.Protocol.Contracts.VPNConnection;
using DRAVANIX.Protocol.Core.Common;

namespace DRAVANIX.Protocol.Implementation.VPNConnection.Native
{
    /// <summary>
    /// These are unsigned methods which require elevated permission to invoke.
    /// It is for this reason, execution of these methods triggers security warnings
    /// </summary>
    internal class UnsafeNativeMethods
    {
        #region Fields

        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static UnsafeNativeMethods instance;

        #endregion

        #region Externals

        /// <summary>
        /// Declared In, Out so the native function can fill the caller's credentials structure in
        /// place.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RasGetCredentials(string lpszPhonebook, string lpszEntryName, [In, Out] IntPtr lpCredentials);

        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RasSetEntryProperties(string lpszPhonebook, string lpszEntryName, IntPtr lpRasEntry, int dwEntryInfoSize, IntPtr lpbDeviceInfo, int dwDeviceInfoSize);

        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RasSetCredentials(string lpszPhonebook, string lpszEntryName, IntPtr lpCredentials,
             [MarshalAs(UnmanagedType.Bool)]bool fClearCredentials);

        #endregion

        #region Properties

        public static UnsafeNativeMethods Instance
        {
            get
            {
                return instance = (instance == null) ? new UnsafeNativeMethods() : instance;
            }
        }

        #endregion

        #region API Interface

        /// <summary>
        /// The caller allocates the credentials buffer and reads the result from it. If the call
        /// throws, the exception is swallowed and 0 is returned.
        /// </summary>
        public int GetCredentials(string phoneBookPath, string entryName, IntPtr credentials)
        {
            int result = 0;
            try
            {
                result = RasGetCredentials(phoneBookPath, entryName, credentials);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// The entry and device data must already be marshalled into unmanaged memory by the
        /// caller, with their sizes passed alongside.
        /// </summary>
        public int CreateOrUpdatePhonebookEntry(string phoneBookPath, string entryName, IntPtr entry, int bufferSize, IntPtr device, int deviceBufferSize)
        {
            return RasSetEntryProperties(phoneBookPath, entryName, entry, bufferSize, device, deviceBufferSize);
        }

        /// <summary>
        /// When clearCredentials is true, the stored credentials for the entry are cleared instead
        /// of saved.
        /// </summary>
        public int SetCredentials(string phoneBookPath, string entryName, IntPtr credentials, bool clearCredentials)
        {
            return RasSetCredentials(phoneBookPath, entryName, credentials, clearCredentials);
        }

        #endregion
    }
}
