/*
 * Enumerations shared across the core: NAS entry kinds, tunnel states, log levels, VPN server and
 * client types as bit values, and PPTP and OpenVPN encryption and authentication choices. Several
 * members carry Description text and EnumOrder ranks.
 */
using System.ComponentModel;

namespace DRAVANIX.Core.Constants
{
    public enum UpdateNASEntryType
    {
        Authentication,
        ConnectionPorts
    }

    public enum NASEntryTypeEnum
    {
        Discovered,
        ImportedFromQID,
        AddedManually,
        /// <summary>
        /// 999 lies outside the 0 to 2 range that the three named kinds take implicitly.
        /// </summary>
        Default = 999
    }

    public enum TunnelStatus
    {
        Disconnected = 0,
        Connected = 1,
        Connecting_Disconnecting = 2
    }

    public enum DebugLogLevel
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a named level. Each Description holds the bracketed
        /// tag text.
        /// </summary>
        [Description("[DEBUG]")]
        DEBUG = 1,
        [Description("[ERROR]")]
        ERROR = 2,
        [Description("[WARNING]")]
        WARNING = 3,
        [Description("[TRACE]")]
        TRACE = 4,
        [Description("[INFO]")]
        INFO = 5
    }

    public enum NASAPIConfigType
    {
        Default = 0,

        PPTPServer = 1, // This server is a PPTP server.
        L2TP_IPSecServer = 2, // This server is a L2TP/IPSec server.
        OpenVPNServer = 4, // This server is a OpenVPN server.

        /// <summary>
        /// The server values 1, 2 and 4 are distinct bits, so AllVPNServer is 7 and a single type
        /// can be tested with a bitwise AND.
        /// </summary>
        AllVPNServer = PPTPServer | L2TP_IPSecServer | OpenVPNServer,

        [Description("OpenVPN (profile file)")]
        OpenVPNClient = 32,

        AllVPNClient = 56,

        QBeltServer = 16, // This server has Q-belt support.

        [Description("PPTP")]
        PPTPClient = 256,

        [Description("L2TP")]
        L2TP_IPSecClient = 512,

        [Description("OpenVPN")]
        OpenVPN_Client = 1024,

        [Description("QBelt")]
        QBelt_Client = 4096,

        /// <summary>
        /// A second-hop tunnel type of the NAS that the screens do not offer (no Description).
        /// </summary>
        Wireguard_Client = 8192
    }

    public enum NASAPIEncResponseTypeOVPN
    {
        Medium = 0x01,
        High = 0x02
    }

    public enum NASAPIEncResponseTypePPTP
    {
        [Description("None (No MPPE)")]
        None = 0x00, // No MPPE
        [Description("Medium (AES 40/128-bit)")]
        Medium = 0x01, // 40-bit
        [Description("High (AES 128-bit)")]
        High = 0x02  // 128-bit
    }

    public enum NASAPIAuthResponseType
    {
        /// <summary>
        /// The EnumOrder ranks differ from the numeric values: MS-CHAPv2 is 1, MS-CHAP 2, PAP 3 and
        /// CHAP 4.
        /// </summary>
        [Common.EnumOrder(Order = 3)]
        [Description("PAP")]
        PAP = 0x01,
        [Common.EnumOrder(Order = 1)]
        [Description("MS-CHAPv2")]
        MSCHAP2 = 0x02,
        [Common.EnumOrder(Order = 2)]
        [Description("MS-CHAP")]
        MSCHAP = 0x03,
        [Common.EnumOrder(Order = 4)]
        [Description("CHAP")]
        CHAP = 0x04
    }
}
