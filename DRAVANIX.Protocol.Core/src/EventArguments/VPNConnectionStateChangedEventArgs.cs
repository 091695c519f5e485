using System;
using DRAVANIX.Protocol.Core.Common;

namespace DRAVANIX.Protocol.Core.EventArguments
{
    /// <summary>
    /// One RAS dial notification: the state reached, or the error that ended the dial.
    /// </summary>
    public class VPNConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The handle is disposed once the handlers return, so it is not kept here.
        /// </summary>
        public VPNConnectionStateChangedEventArgs(IntPtr callbackId, int subEntryId, VPNConnectionHandle handle, string state,
            int errorCode, string errorMessage, int extendedErrorCode)
        {
            CallbackId = callbackId;
            SubEntryId = subEntryId;
            State = state;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public IntPtr CallbackId { get; private set; }

        public int SubEntryId { get; private set; }

        public string State { get; private set; }

        /// <summary>
        /// Zero while the dial goes on; otherwise the RAS error code.
        /// </summary>
        public int ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }
    }
}
