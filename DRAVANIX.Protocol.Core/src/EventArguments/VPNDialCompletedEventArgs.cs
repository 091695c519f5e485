using System;
using System.ComponentModel;
using DRAVANIX.Protocol.Core.Common;

namespace DRAVANIX.Protocol.Core.EventArguments
{
    /// <summary>
    /// The end of one dial: connected, failed (Error), cancelled or timed out.
    /// </summary>
    public class VPNDialCompletedEventArgs : AsyncCompletedEventArgs
    {
        public VPNDialCompletedEventArgs(VPNConnectionHandle handle, Exception error, bool cancelled, bool timedOut, bool connected, object userState)
            : base(error, cancelled, userState)
        {
            IsConnected = connected;
        }

        public bool IsConnected { get; private set; }
    }
}
