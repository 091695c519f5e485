/*
 * Declares managed mirrors of the remote access structures exchanged with the native dialing API,
 * plus a device type string and an entry name. Sequential layout with Pack = 4 keeps each field at
 * the offset the native side reads. With CharSet.Unicode, each ByValTStr field is an inline UTF-16
 * buffer of SizeConst characters, and its last character is kept for the terminating null. Nested
 * structs such as RASIPADDR and RASTUNNELENDPOINT are stored inline in their parents, so their
 * sizes count toward the parent's size. Adding, removing or reordering any field shifts every
 * later offset.
 */
using System;
using System.Runtime.InteropServices;
using DRAVANIX.Protocol.Core.Constants;
using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeEnums;

namespace DRAVANIX.Protocol.Implementation.VPNConnection.Native
{
    internal class NativeStructs
    {
        /// <summary>
        /// Three characters, well within the 16 usable characters of the deviceType buffers.
        /// </summary>
        public const string RASDT_Vpn               = "vpn";
        /// <summary>
        /// VPNConnectionService writes this name into RASDIALPARAMS.entryName on every dial. At 17
        /// characters, it fits the 256 usable characters of that buffer.
        /// </summary>
        public const string DRAVANIX_Entry_Name         = "ZENRATEC_DRAVANIX";

        // Subtates of RASCONNSTATE.
        public enum RASCONNECTIONSUBSTATE
        {
            None = 0,
            Dormant = 0x1,
            Reconnecting = 0x2,
            /// <summary>
            /// The enum has no [Flags] attribute. If a native value holds more than one of these
            /// bits, it has no name, and ToString returns the bare number.
            /// </summary>
            Reconnected = 0x2000 
        }

        // RASCONNSTATUS
        // Contains the state information for a connection.
        [System.Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASCONNSTATUS
        {
            public int size;
            /// <summary>
            /// Marshalled as VPNConnectionState, so that enum's numbers must line up with the
            /// native connection states.
            /// </summary>
            public VPNConnectionState connectionState;
            public int errorCode;
            /// <summary>
            /// With SizeConst 17, the field holds at most 16 characters plus the null. A longer
            /// string is cut off when it is marshalled to native code.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
            public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string deviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string phoneNumber;  // This read only.
            /// <summary>
            /// Each endpoint is a type tag plus a 16-byte address, stored inline.
            /// </summary>
            public NativeStructs.RASTUNNELENDPOINT localEndPoint;
            public NativeStructs.RASTUNNELENDPOINT remoteEndPoint;
            public RASCONNECTIONSUBSTATE connectionSubState;
        }

        // RASCREDENTIALS
        // Contains authentication information used by functions such as 
        // RasDial, RasSetCredentials, or RasGetCredentials.
        [System.Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASCREDENTIALS
        {
            public int size;
            /// <summary>
            /// Tells the native side which of the following fields are requested or valid. For
            /// example, RASCM.UserName | RASCM.Password = 0x3 leaves domain out.
            /// </summary>
            public RASCM options;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string userName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string password;
            /// <summary>
            /// Holds at most 15 characters, so a longer domain is truncated.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string domain;
        }

        // RASDEVSPECIFICINFO
        // Points to data specific to a device driver.
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack=4)]
        public struct RASDEVSPECIFICINFO
        {
            public int size;
            /// <summary>
            /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so this struct's size
            /// depends on process bitness.
            /// </summary>
            public IntPtr cookie;
        }

        // RASDIALEXTENSIONS
        // Contains parameters used by the RasDial function.
        [System.Serializable, StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RASDIALEXTENSIONS
        {            
            public int size;
            public RDEOPT options;        
            public IntPtr handle;
            public IntPtr reserved;
            public IntPtr reserved1;    
            /// <summary>
            /// The dialer builds this struct with new, so eapData stays IntPtr.Zero and
            /// sizeOfEapData stays 0.
            /// </summary>
            public NativeStructs.RASEAPINFO eapInfo;
            /// <summary>
            /// In a struct, bool marshals by default as a 4-byte Win32 BOOL.
            /// </summary>
            public bool skipPppAuth;
            public NativeStructs.RASDEVSPECIFICINFO devSpecificInfo;
        }

        // RASDIALPARAMS
        // Contains calling parameters used by the RasDial and RasSetEntryDialParams functions.
        [System.Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASDIALPARAMS
        {
            public int size;            // required.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string entryName;    // required
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string phoneNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string callbackNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string userName;     // required
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string password; // required
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string domain;   // required
            public int subEntryId;
            /// <summary>
            /// Copied from CallbackId, and received back as the first argument of RasDialFunc2.
            /// Because this IntPtr comes before an int, the field offsets differ between 32-bit and
            /// 64-bit processes.
            /// </summary>
            public IntPtr callbackId;
            public int interfaceIndex;
        };

        // RASEAPINFO
        // Contains information passed to and from the EAP DLL.
        // eapData is used as a void pointer with the length specified by sizeOfEapData.
        [System.Serializable, StructLayout(LayoutKind.Sequential ,Pack=4)]
        public struct RASEAPINFO
        {
            /// <summary>
            /// Must equal the byte count of the buffer that eapData points to.
            /// </summary>
            public int sizeOfEapData;
            public IntPtr eapData;
        }

        // RASENTRY
        // Contains information about a remote access phone book entry, connection, or device.
        [System.Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASENTRY
        {
            public int size;
            /// <summary>
            /// A RASEO mask. options2 takes RASEO2, while options3 has no enum and is set as a raw
            /// int.
            /// </summary>
            public RASEO options;       
            public int countryId;
            public int countryCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
            public string areaCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string phoneNumber;
            public int alternateOffset;
            public NativeStructs.RASIPADDR ipAddress;
            public NativeStructs.RASIPADDR dnsAddress;
            public NativeStructs.RASIPADDR dnsAddressAlt;
            public NativeStructs.RASIPADDR winsAddress;
            public NativeStructs.RASIPADDR winsAddressAlt;
            public int frameSize;
            public RASNP networkProtocols;
            public RasFramingProtocol framingProtocol;
            /// <summary>
            /// Path fields use 260 characters, the Windows MAX_PATH, which leaves 259 characters
            /// for text.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string script;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string autoDialDll;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string autoDialFunc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
            public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string deviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string x25PadType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 201)]
            public string x25Address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 201)]
            public string x25Facilities;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 201)]
            public string x25UserData;
            public int channels;
            public int reserved1;
            public int reserved2;
            public int subentries;
            public RasDialMode dialMode;
            public int dialExtraPercent;
            public int dialExtraSampleSeconds;
            public int hangUpExtraPercent;
            public int hangUpExtraSampleSeconds;
            public int idleDisconnectSeconds;
            public RasEntryType entryType;
            public RasEncryptionType encryptionType;
            public int customAuthKey;
            /// <summary>
            /// A Guid marshals as 16 bytes inline, the same as a native GUID.
            /// </summary>
            public Guid id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string customDialDll;
            public RasVpnStrategy vpnStrategy;
            public RASEO2 options2;
            public int options3;
            /// <summary>
            /// Holds at most 255 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string dnsSuffix;
            public int tcpWindowSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string prerequisitePhoneBook;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string prerequisiteEntryName;
            public int redialCount;
            public int redialPause;
            /// <summary>
            /// Each RASIPV6ADDR adds 16 bytes inline.
            /// </summary>
            public NativeStructs.RASIPV6ADDR ipv6DnsAddress;
            public NativeStructs.RASIPV6ADDR ipv6DnsAddressAlt;
            public int ipv4InterfaceMetric;
            public int ipv6InterfaceMetric;
            public NativeStructs.RASIPV6ADDR ipv6Address;
            public int ipv6PrefixLength;
            /// <summary>
            /// This is the last field. The native side reads fields by offset, so any new field has
            /// to follow the native order.
            /// </summary>
            public int networkOutageTime;
        }

        // RASIPADDR
        // Contains an IPv4 address.
        public struct RASIPADDR
        {
            /// <summary>
            /// SizeConst fixes the inline block at exactly 4 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] addr;
        }

        // RASIPV6ADDR
        // Contains an IPv6 address.
        public struct RASIPV6ADDR
        {
            /// <summary>
            /// A 16-byte address in network order. For example, ::1 is fifteen zero bytes followed
            /// by 1.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] addr;
        }

        // RASPPPIP
        // Contains the PPP TCP/IP network projection information.
        // This structure must contain a value of zero in the dwError member for the addresses to be valid.
        [System.Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASPPPIP
        {
            public int dwSize;
            public int dwError;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szIpAddress;      // Obsolete. Use szServerIpAddress
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szServerIpAddress;
            public int dwOptions;
            public int dwServerOptions;
        }

        // RASTUNNELENDPOINT
        // Contains the IPv4 or IPv6 address of a tunnel endpoint.
        public struct RASTUNNELENDPOINT
        {
            /// <summary>
            /// Tells which address form addr holds.
            /// </summary>
            public RASTUNNELENDPOINTTYPE type;
            /// <summary>
            /// Sized for the IPv6 case. With type IPv4, only the first 4 bytes hold the address.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] addr;
        }

        // Address type of a tunnel endpoint.
        public enum RASTUNNELENDPOINTTYPE
        {
            /// <summary>
            /// A zero-initialized endpoint reads as Unknown.
            /// </summary>
            Unknown = 0,
            IPv4    = 1,
            IPv6    = 2
        }
    }
}
