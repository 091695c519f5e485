/*
 * Tunnel protocols with explicit, non-consecutive values: OpenVPN 1024 and PPTP 256.
 */
using System.ComponentModel;

namespace DRAVANIX.Client.Constants
{
    public enum VyprVPNProtocol
    {
        [Description("OpenVPN")]
        OpenVPN = 1024,
        [Description("PPTP")]
        PPTP = 256
    }
}
