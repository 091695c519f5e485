using System.ComponentModel;

namespace DRAVANIX.Protocol.Core.Constants
{
    /// <summary>
    /// Tunnel protocol of a VPN entry; the phonebook maps L2TP and PPTP onto the RAS VPN strategy.
    /// </summary>
    public enum VPNProtocol
    {
        [Description("None")]
        None = 0,
        [Description("PPTP")]
        PPTP = 1,
        [Description("L2TP/IPsec")]
        L2TP = 2,
        [Description("OpenVPN")]
        OpenVPN = 3,
        [Description("WireGuard")]
        Wireguard = 4
    }
}
