using System.ComponentModel;

namespace DRAVANIX.Protocol.Core.Constants
{
    /// <summary>
    /// Authentication of a VPN entry. PAP is 0 and MSCHAP2 is 4, the local codes that
    /// NASEntryModel.AuthenticationTypeMapping stores for the NAS's 1 and 2.
    /// </summary>
    public enum AuthenticationType
    {
        [Description("None")]
        None = -1,
        [Description("PAP")]
        PAP = 0,
        [Description("MS-CHAPv2")]
        MSCHAP2 = 4
    }
}
