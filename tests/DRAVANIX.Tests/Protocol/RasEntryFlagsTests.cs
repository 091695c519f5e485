/*
 * Checks the Utilities helpers that turn a VPNPhonebookEntry into RAS entry flags, without making
 * any RAS call. An L2TP entry with MS-CHAP v2 and gateway redirect gets the MS-CHAP v2,
 * default-gateway and pre-shared-key flags. A PPTP entry with PAP gets only the PAP flag among
 * those checked. The protocol and encryption mappings are then checked value by value.
 */
using DRAVANIX.Protocol.Core.Common;
using DRAVANIX.Protocol.Core.Constants;
using DRAVANIX.Protocol.Implementation.VPNConnection;
using System.Linq;
using Xunit;
using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeEnums;

namespace DRAVANIX.Tests.Protocol
{
    /// <summary>
    /// How an L2TP/PPTP entry's protocol, authentication and encryption become the flags of the
    /// RAS phonebook entry (the RAS calls themselves are Windows only).
    /// </summary>
    public class RasEntryFlagsTests
    {
        [Fact]
        public void EntryFlags_FollowProtocolAuthenticationAndEncryption()
        {
            var l2tp = new VPNPhonebookEntry { VPNProtocol = VPNProtocol.L2TP, AuthenticationType = AuthenticationType.MSCHAP2, GatewayRedirect = true };
            var options = Utilities.GetRasEntryOptions(l2tp);
            // The three flags sit in one array so a failure shows all of them at once.
            Assert.Equal(new[] { true, false, true },
                new[] { options.HasFlag(RASEO.RequireMSChap2), options.HasFlag(RASEO.RequirePap), options.HasFlag(RASEO.RemoteDefaultGateway) });
            Assert.True(Utilities.GetRasEntryOptions2(l2tp).HasFlag(RASEO2.UsePreSharedKey));

            var pptp = new VPNPhonebookEntry { VPNProtocol = VPNProtocol.PPTP, AuthenticationType = AuthenticationType.PAP };
            options = Utilities.GetRasEntryOptions(pptp);
            Assert.Equal(new[] { false, true, false },
                new[] { options.HasFlag(RASEO.RequireMSChap2), options.HasFlag(RASEO.RequirePap), options.HasFlag(RASEO.RemoteDefaultGateway) });
            // Unlike the L2TP entry, the PPTP entry gets no pre-shared-key flag.
            Assert.False(Utilities.GetRasEntryOptions2(pptp).HasFlag(RASEO2.UsePreSharedKey));

            // VPNProtocol.None maps to the default strategy rather than to either protocol.
            Assert.Equal(new[] { RasVpnStrategy.L2tpOnly, RasVpnStrategy.PptpOnly, RasVpnStrategy.Default },
                new[] { Utilities.GetVPNProtocolType(VPNProtocol.L2TP), Utilities.GetVPNProtocolType(VPNProtocol.PPTP), Utilities.GetVPNProtocolType(VPNProtocol.None) });
            // Select applies GetEncryptionType to each level in order, so Medium must map to
            // Require and High to RequireMax.
            Assert.Equal(new[] { RasEncryptionType.None, RasEncryptionType.Require, RasEncryptionType.RequireMax, RasEncryptionType.Optional },
                new[] { EncryptionLevel.None, EncryptionLevel.Medium, EncryptionLevel.High, EncryptionLevel.Optional }.Select(Utilities.GetEncryptionType).ToArray());
        }
    }
}
