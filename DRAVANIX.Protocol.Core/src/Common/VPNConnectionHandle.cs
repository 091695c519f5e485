/*
 * Wraps a native VPN connection pointer in a SafeHandle that does not own it, plus a multilink
 * flag. Equality and hashing use only the pointer value, so wrappers of one pointer with different
 * IsMultilink flags compare equal; the operators go through object.Equals, which settles nulls
 * first.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace DRAVANIX.Protocol.Core.Common
{
    public class VPNConnectionHandle : SafeHandleZeroOrMinusOneIsInvalid,
        IEquatable<VPNConnectionHandle>
    {
        /// <summary>
        /// Leaves the handle zero, which IsInvalid treats as invalid.
        /// </summary>
        public VPNConnectionHandle()
            : base(false)
        {
        }

        public VPNConnectionHandle(IntPtr handle, bool isMultilink)
            : base(false)
        {
            IsMultilink = isMultilink;
            SetHandle(handle);
        }

        public bool IsMultilink { get; private set; }

        public static bool operator ==(VPNConnectionHandle handle1, VPNConnectionHandle handle2)
        {
            return Equals(handle1, handle2);
        }

        public static bool operator !=(VPNConnectionHandle handle1, VPNConnectionHandle handle2)
        {
            return !(handle1 == handle2);
        }

        public override bool Equals(object obj)
        {
            var handle = obj as VPNConnectionHandle;
            if ((object)handle != null)
            {
                return Equals(handle);
            }

            return false;
        }

        public bool Equals(VPNConnectionHandle other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if ((object)other == this)
            {
                return true;
            }

            return handle == other.handle;
        }

        public override int GetHashCode()
        {
            return handle.GetHashCode();
        }

        /// <summary>
        /// Closes nothing and reports success; the handle is not owned, so its lifetime stays with
        /// whoever created it.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return true;
        }
    }
}
