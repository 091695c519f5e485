using System;

namespace DRAVANIX.Protocol.Core.Exceptions
{
    /// <summary>
    /// A dial ended by a RAS error.
    /// </summary>
    public class VPNDialerException : Exception
    {
        public VPNDialerException(int errorCode, int extendedErrorCode)
            : base(string.Format("RAS error {0} (extended error {1})", errorCode, extendedErrorCode))
        {
        }
    }
}
