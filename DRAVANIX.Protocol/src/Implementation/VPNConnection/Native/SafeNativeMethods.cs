/*
 * Wraps Windows Remote Access (rasapi32) calls for dialling, hanging up, reading connection status
 * and error text, and reading PPP IP projection data. They sit behind one lazily created shared
 * instance. Each public method forwards its arguments to the matching P/Invoke and returns the
 * native result code, and only Dial catches exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DRAVANIX.Protocol.Core.Common;
using DRAVANIX.Protocol.Core.Constants;
using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeEnums;

namespace DRAVANIX.Protocol.Implementation.VPNConnection.Native
{
    ///<summary>
    /// These are signed methods which are guarenteed to be present on the target OS,
    /// as a result of which security warning is not emitted at runtime
    ///</summary>
    internal class SafeNativeMethods
    {
        #region Fields

        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static SafeNativeMethods instance;

        #endregion

        #region Externals

        /// <summary>
        /// CharSet.Unicode makes the string arguments marshal as UTF-16, binding the wide-character
        /// form of each function.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RasDial(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams,
            RasNotifierType dwNotifierType, Delegate lpvNotifier, out VPNConnectionHandle lphRasConn);

        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RasGetErrorString(int uErrorValue, [Out] StringBuilder lpszErrorString, int cBufSize);

        [DllImport("rasapi32.dll")]
        private static extern int RasHangUp(VPNConnectionHandle hRasConn);

        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RasGetConnectStatus(VPNConnectionHandle hRasConn, IntPtr lpRasConnStatus);

        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RasGetProjectionInfo(VPNConnectionHandle hRasConn, RASPROJECTION lpRasProject, IntPtr lpprojection, ref int lpcb);

        #endregion

        #region Properties

        public static SafeNativeMethods Instance
        {
            get
            {
                return instance = (instance == null) ? new SafeNativeMethods() : instance;
            }
        }

        #endregion

        #region API Interface

        public int Dial(IntPtr extensions, string phoneBookPath, IntPtr dialParameters,
            RasNotifierType notifierType, Delegate notifier, out VPNConnectionHandle handle)
        {
            // The handle is set before the call so the out parameter has a value even when the
            // call throws.
            handle = null;

            int result = 0;
            try
            {
                // Any exception, including a missing entry point, is caught, and the method then
                // returns 0 with the handle left null.
                result = RasDial(extensions, phoneBookPath, dialParameters, notifierType, notifier, out handle);
            }
            catch (MissingMemberException)
            {
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// The native call writes the message into the caller's StringBuilder, limited by
        /// bufferSize.
        /// </summary>
        public int GetErrorString(int errorCode, StringBuilder result, int bufferSize)
        {
            return RasGetErrorString(errorCode, result, bufferSize);
        }

        public int HangUp(VPNConnectionHandle handle)
        {
            return RasHangUp(handle);
        }

        public int GetConnectionStatus(VPNConnectionHandle handle, IntPtr connectionStatus)
        {
            return RasGetConnectStatus(handle, connectionStatus);
        }

        /// <summary>
        /// The projection type is fixed to PPP IP. The caller owns the unmanaged buffer behind
        /// lpPPIP, and lpcb carries its size in and the native function's size value back out.
        /// </summary>
        public int GetProjectedInfo(VPNConnectionHandle handle, IntPtr lpPPIP, ref int lpcb)
        {
            return RasGetProjectionInfo(handle, (RASPROJECTION)RASPROJECTIONCONSTANTS.RASP_PppIp, lpPPIP, ref lpcb);
        }

        #endregion
    }
}
