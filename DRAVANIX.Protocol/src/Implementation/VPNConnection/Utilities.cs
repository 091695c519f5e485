namespace DRAVANIX.Protocol.Implementation.VPNConnection
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using DRAVANIX.Protocol.Core.Common;
    using DRAVANIX.Protocol.Core.Constants;
    using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeEnums;

    /// <summary>
    /// Utility.
    /// </summary>
    internal class Utilities
    {
        /// <summary>
        /// Gets Marhsal a managed structure from an unmanaged pointer.
        /// </summary>
        /// <typeparam name="T">structure to marshal.</typeparam>
        /// <param name="ptr">pointer structure.</param>
        /// <returns>returns structure to marshal.</returns>
        public static T PtrToStructure<T>(IntPtr ptr)
        {
            return (T)Marshal.PtrToStructure(ptr, typeof(T));
        }

        /// <summary>
        /// Gets Encryption type based on phonebook encryption type.
        /// </summary>
        /// <param name="phoneBookEncType">phone book encryption type.</param>
        /// <returns>return corresponding ras encryption type.</returns>
        public static RasEncryptionType GetEncryptionType(EncryptionLevel phoneBookEncType)
        {
            // Optional maps to optional encryption and Medium to required. None and any
            // unknown level both give no encryption.
            switch (phoneBookEncType)
            {
                case EncryptionLevel.None:
                    return RasEncryptionType.None;
                case EncryptionLevel.Medium:
                    return RasEncryptionType.Require;
                case EncryptionLevel.High:
                    return RasEncryptionType.RequireMax;
                case EncryptionLevel.Optional:
                    return RasEncryptionType.Optional;
                default:
                    return RasEncryptionType.None;
            }
        }

        /// <summary>
        /// Gets VPN Protocol to RAS vpn strategy.
        /// </summary>
        /// <param name="protocol">protocol type</param>
        /// <returns>returns RasVpnStrategy</returns>
        public static RasVpnStrategy GetVPNProtocolType(VPNProtocol protocol)
        {
            // None and unknown values differ here: None gives the default strategy, while any
            // other unlisted value gives PptpFirst.
            switch (protocol)
            {
                case VPNProtocol.None:
                    return RasVpnStrategy.Default;
                case VPNProtocol.L2TP:
                    return RasVpnStrategy.L2tpOnly;
                case VPNProtocol.PPTP:
                    return RasVpnStrategy.PptpOnly;
                default:
                    return RasVpnStrategy.PptpFirst;
            }
        }

        /// <summary>
        /// Gets Ras network protocol for phonebook entries.
        /// </summary>
        /// <returns>returns network protocol</returns>
        public static RASNP GetRasNetworkProtocols()
        {
            RASNP protocols = 0;
            // Only IP is enabled, so the entry negotiates no other network protocol.
            protocols |= (RASNP)SetFlag(true, RASNP.IP);

            return protocols;
        }

        /// <summary>
        /// Gets Corresponding RAS entry options.
        /// </summary>
        /// <param name="phoneBook">phone book entry.</param>
        /// <returns>Returns RASE0.</returns>
        public static RASEO GetRasEntryOptions(VPNPhonebookEntry phoneBook)
        {
            // Every entry gets this fixed base set of flags. PAP, MS-CHAP v2 and the remote
            // default gateway are added only when the phonebook asks for them.
            var options = (RASEO)((ulong)(RASEO.ModemLights |
                                       RASEO.SoftwareCompression |
                                       RASEO.SecureLocalFiles |
                                       RASEO.RequireSpap |
                                       RASEO.PreviewUserPassword |
                                       RASEO.ShowDialingProgress |
                                       RASEO.RequireChap |
                                       RASEO.RequireMSChap) |
                                       SetFlag(phoneBook.AuthenticationType == AuthenticationType.PAP, RASEO.RequirePap) |
                                       SetFlag(phoneBook.AuthenticationType == AuthenticationType.MSCHAP2, RASEO.RequireMSChap2) |
                                       SetFlag(phoneBook.GatewayRedirect, RASEO.RemoteDefaultGateway));
            return options;
        }

        /// <summary>
        /// Gets Corresponding RAS entry options.
        /// </summary>
        /// <param name="phoneBook">phone book entry.</param>
        /// <returns>Returns RASE0.</returns>
        public static RASEO2 GetRasEntryOptions2(VPNPhonebookEntry phoneBook)
        {
            // NetBIOS over IP and multilink are always off. The pre-shared key flag is added only
            // for L2TP, which matches the key stored after the entry is created.
            int options = (int)RASEO2.SecureFileAndPrint |
                                       (int)RASEO2.SecureClientForMSNet |
                                       (int)RASEO2.DoNotNegotiateMultilink |
                                       (int)RASEO2.Internet |
                                       (int)RASEO2.DisableNbtOverIP;

            bool flag = phoneBook.VPNProtocol == VPNProtocol.L2TP;
            options |= (int)SetFlag(flag, RASEO2.UsePreSharedKey);
            return (RASEO2)options;
        }

        /// <summary>
        /// Sets enum value based on condition</summary>
        /// <param name="condition">condition to perfom</param>
        /// <param name="value">enum value to convert</param>
        /// <returns>Returns ulong.</returns>
        public static ulong SetFlag(bool condition, Enum value)
        {
            // This returns zero when the condition is false, so the result can always be OR-ed
            // into a flag set without any effect.
            if (!condition)
            {
                return 0;
            }

            // Converting to a 64-bit value lets enums with different underlying types be combined.
            return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
        }
    }
}
