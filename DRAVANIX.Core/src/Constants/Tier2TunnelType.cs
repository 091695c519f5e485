/*
 * Defines three tunnel types with fixed numeric values, each carrying display text in a
 * Description attribute.
 */
using System.ComponentModel;

namespace DRAVANIX.Core.Constants
{
    public enum Tier2TunnelType
    {
        [Description("ZENRATEC NAS")]
        QNAPNAS = 0,
        [Description("Other VPN Service")]
        OtherNAS = 1,
        [Description("VyprVPN Service")]
        VyprVPNNAS = 2
    }
}
