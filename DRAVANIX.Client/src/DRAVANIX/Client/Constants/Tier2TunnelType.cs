/*
 * Kinds of second-tier tunnel target, numbered 0 to 2, each paired with a Tier2Tunnel_ label key.
 */
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Client.Helpers;


namespace DRAVANIX.Client.Constants
{
    public enum Tier2TunnelType
    {
        [LocalizedDescription("Tier2Tunnel_QNAPNAS", typeof(Strings))]
        QNAPNAS,
        [LocalizedDescription("Tier2Tunnel_OtherService", typeof(Strings))]
        OtherNAS,
        [LocalizedDescription("Tier2Tunnel_VyprVPNNAS", typeof(Strings))]
        VyprVPNNAS
    }
}
