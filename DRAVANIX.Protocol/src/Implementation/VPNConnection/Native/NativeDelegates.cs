/*
 * Gives the managed signature that the native dialer calls back on each connection state change,
 * with the state and error codes.
 */
using System;
using DRAVANIX.Protocol.Core.Constants;

namespace DRAVANIX.Protocol.Implementation.VPNConnection.Native
{
    internal class NativeDelegates
    {
        [Serializable]
        public delegate bool RasDialFunc2(IntPtr callbackId, int subEntryId, IntPtr handle, int message, VPNConnectionState state, int errorCode, int extendedErrorCode);
    }
}
