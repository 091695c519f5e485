/*
 * Mirrors Windows Remote Access Service option flags and enumerations so that the structures in
 * NativeStructs can be marshalled field for field. The [Flags] enums are bit masks whose members
 * are combined with bitwise OR into a single option field. The plain enums each carry one selected
 * value. RASEO and RASEO2 use uint as their base type and the others use the default int, so each
 * enum is a 4-byte value in native memory.
 */
using System;

namespace DRAVANIX.Protocol.Implementation.VPNConnection.Native
{
    internal class NativeEnums
    {
        // Options used in RASCREDENTIALS.
        [Flags]
        public enum RASCM
        {
            // Value must be labeled as None for observing usage guidelines.
            None                = 0x00000000,
            /// <summary>
            /// Each member is one bit, so callers combine them. For example, UserName | Password |
            /// Domain gives 0x1 | 0x2 | 0x4 = 0x7, which asks for all three credential fields.
            /// </summary>
            UserName            = 0x00000001,
            Password            = 0x00000002,
            Domain              = 0x00000004,
            DefaultCredentials  = 0x00000008,
            PreSharedKey        = 0x00000010,
            ServerPreSharedKey  = 0x00000020,
            DdmPreSharedKey     = 0x00000040        
        }

        // Options used in RASEAPINFO.
        [Flags]        
        public enum RASEAPF
        {
            // Value must be labeled as None for observing usage guidelines.
            None            = 0x00000000,
            /// <summary>
            /// The dial path in VPNConnectionService passes RASEAPF.None, so none of these bits is
            /// set when it dials.
            /// </summary>
            NonInteractive  = 0x00000002,
            LogOn           = 0x00000004,
            Preview         = 0x00000008
        }

        /// <summary>
        /// Fills RASENTRY.options.
        /// </summary>
        [Flags]
        public enum RASEO : uint
        {
            None                        =   0x00000000,
            UseCountryAndAreaCodes      =   0x00000001,
            SpecificIPAddress           =   0x00000002,
            SpecificNameServers         =   0x00000004,
            IPHeaderCompression         =   0x00000008,
            RemoteDefaultGateway        =   0x00000010,
            DisableLcpExtensions        =   0x00000020,
            TerminalBeforeDial          =   0x00000040,
            TerminalAfterDial           =   0x00000080,
            ModemLights                 =   0x00000100,
            SoftwareCompression         =   0x00000200,
            RequireEncryptedPassword    =   0x00000400,
            RequireMSEncryptedPassword  =   0x00000800,
            RequireDataEncryption       =   0x00001000,
            NetworkLogOn                =   0x00002000,
            UseLogOnCredentials         =   0x00004000,
            PromoteAlternates           =   0x00008000,
            SecureLocalFiles            =   0x00010000,
            RequireEap                  =   0x00020000,
            RequirePap                  =   0x00040000,
            RequireSpap                 =   0x00080000,
            Custom                      =   0x00100000,
            PreviewPhoneNumber          =   0x00200000,
            /// <summary>
            /// The values jump from 0x00200000 to 0x00800000, so 0x00400000 has no name. A native
            /// value with that bit set still round-trips through the enum as a raw number.
            /// </summary>
            SharedPhoneNumbers          =   0x00800000,
            PreviewUserPassword         =   0x01000000,
            PreviewDomain               =   0x02000000,
            ShowDialingProgress         =   0x04000000,
            RequireChap                 =   0x08000000,
            RequireMSChap               =   0x10000000,
            RequireMSChap2              =   0x20000000,
            RequireWin95MSChap          =   0x40000000,
            /// <summary>
            /// This is the top bit of the 32-bit mask. With an int base type, this literal would
            /// not compile without an unchecked cast.
            /// </summary>
            CustomScript                =   0x80000000
        }

        /// <summary>
        /// Fills RASENTRY.options2, which is a separate mask from RASEO. A member of one enum must
        /// never be OR-ed into the other field, because the same bit value means a different option
        /// in each.
        /// </summary>
        [Flags]
        public enum RASEO2 : uint
        {
            None                            = 0x00000000,
            SecureFileAndPrint              = 0x00000001,
            SecureClientForMSNet            = 0x00000002,
            DoNotNegotiateMultilink         = 0x00000004,
            DoNotUseRasCredentials          = 0x00000008,
            UsePreSharedKey                 = 0x00000010,
            Internet                        = 0x00000020,
            DisableNbtOverIP                = 0x00000040,
            UseGlobalDeviceSettings         = 0x00000080,
            ReconnectIfDropped              = 0x00000100,
            SharePhoneNumbers               = 0x00000200,
            SecureRoutingCompartment        = 0x00000400,
            UseTypicalSettings              = 0x00000800,
            IPv6SpecificNameServer          = 0x00001000,
            IPv6RemoteDefaultGateway        = 0x00002000,
            RegisterIPWithDns               = 0x00004000,
            UseDnsSuffixForRegistration     = 0x00008000,
            IPv4ExplicitMetric              = 0x00010000,
            IPv6ExplicitMetric              = 0x00020000,
            DisableIkeNameEkuCheck          = 0x00040000,
            DisableClassBasedStaticRoute    = 0x00080000,
            IPv6SpecificAddress             = 0x00100000,
            DisableMobility                 = 0x00200000,
            RequireMachineCertificates      = 0x00400000,
            /// <summary>
            /// These two bits are separate from UsePreSharedKey (0x10), so each pre-shared-key role
            /// is switched on on its own.
            /// </summary>
            UsePreSharedKeyForIkev2Initiator= 0x00800000,
            UsePreSharedKeyForIkev2Responder= 0x01000000,
            CacheCredentials                = 0x02000000,
        }

        // Options used in RASENTRY.
        [Flags]
        public enum RASNP
        {
            // Value must be labeled as None for observing usage guidelines.
            None    = 0x00000000,
            /// <summary>
            /// Written to RASENTRY.networkProtocols. For example, IP | IPv6 = 0x4 | 0x8 = 0xC
            /// enables both protocols.
            /// </summary>
            NetBeui = 0x00000001,
            Ipx     = 0x00000002,
            IP      = 0x00000004,
            IPv6    = 0x00000008
        }

        // Options used in RASDIALEXTENSIONS.
        [Flags]
        public enum RDEOPT
        {
            // Value must be labeled as None for observing usage guidelines.
            None                        = 0x00000000,
            /// <summary>
            /// Stored in RASDIALEXTENSIONS.options. The dialer creates that structure with new and
            /// does not set this field, so the mask stays None.
            /// </summary>
            UsePrefixSuffix             = 0x00000001,
            PausedStates                = 0x00000002,
            IgnoreModemSpeaker          = 0x00000004,
            SetModemSpeaker             = 0x00000008,
            IgnoreSoftwareCompression   = 0x00000010,
            SetSoftwareCompression      = 0x00000020,
            DisableConnectedUI          = 0x00000040,
            DisableReconnectUI          = 0x00000080,
            DisableReconnect            = 0x00000100,
            NoUser                      = 0x00000200,
            PauseOnScript               = 0x00000400,
            Router                      = 0x00000800,
            CustomDial                  = 0x00001000,
            UseCustomScripting          = 0x00002000
        }

        /// <summary>
        /// Stored in RASENTRY.dialMode.
        /// </summary>
        public enum RasDialMode
        {
            // Value must be labeled as None for observing usage guidelines.
            None                = 0,
            DialAll             = 1,
            DialAsNeeded        = 2
        }

        /// <summary>
        /// Stored in RASENTRY.encryptionType.
        /// </summary>
        public enum RasEncryptionType
        {
            // Value must be labeled as None for observing usage guidelines.
            None                = 0,
            Require             = 1,
            RequireMax          = 2,
            Optional            = 3,
        }

        /// <summary>
        /// Stored in RASENTRY.entryType.
        /// </summary>
        public enum RasEntryType
        {
            // Value must be labeled as None for observing usage guidelines.
            None                = 0,
            Phone               = 1,
            Vpn                 = 2,
            Direct              = 3,
            Internet            = 4,
            Broadband           = 5
        }

        public enum RasFramingProtocol
        {
            None                = 0,
            Ppp                 = 1,
            Slip                = 2,
            /// <summary>
            /// The Obsolete attribute here has no error flag, so code that uses Ras still compiles,
            /// with a warning. The value 3 is unassigned.
            /// </summary>
            [Obsolete("This member is no longer supported.")]
            Ras                 = 4
        }

        // Notifier type.
        public enum RasNotifierType
        {
            /// <summary>
            /// The error flag is true, so any reference to RasDialFunc or RasDialFunc1 fails to
            /// compile. Only RasDialFunc2 can be used, which matches the single delegate in
            /// NativeDelegates.
            /// </summary>
            [Obsolete("Use the RasDialFunc2 value.", true)]
            RasDialFunc     = 0,
            [Obsolete("Use the RasDialFunc2 value.", true)]
            RasDialFunc1    = 1,
            RasDialFunc2    = 2
        }

        // VPN strategy.
        public enum RasVpnStrategy
        {
            /// <summary>
            /// Stored in RASENTRY.vpnStrategy. Each protocol has an Only value followed by a First
            /// value, numbered in pairs from PptpOnly = 1 and PptpFirst = 2 up to IkeV2First = 8.
            /// </summary>
            Default     = 0,
            PptpOnly    = 1,
            PptpFirst   = 2,
            L2tpOnly    = 3,
            L2tpFirst   = 4,
            SstpOnly    = 5,
            SstpFirst   = 6,
            IkeV2Only   = 7,
            IkeV2First  = 8
        }

        // Projection type asked of RasGetProjectionInfo.
        public enum RASPROJECTION
        {
        }

        /// <summary>
        /// A const int is inlined into calling code and needs no cast when passed as a native
        /// integer argument.
        /// </summary>
        public static class RASPROJECTIONCONSTANTS
        {
            /// <summary>
            /// PPP IP projection (RASP_PppIp in ras.h), read into RASPPPIP.
            /// </summary>
            public const int RASP_PppIp = 0x8021;
        }
    }
}
