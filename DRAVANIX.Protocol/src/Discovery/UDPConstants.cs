/*
 * Shared discovery constants: the UDP port and multicast group that DiscoveryService uses, a
 * command code, tag numbers, a default HTTP port and two platform values. Some tags share values
 * with other constants, for example FINDER_CMD_ACQUIRE_SERVER and TAG_SERVER_NAME are both 1.
 */
namespace DRAVANIX.Protocol.Discovery
{
    public class UDPConstants
    {
        public const int FINDER_CMD_ACQUIRE_SERVER = 1;
        public const int TAG_SERVER_NAME = 1;
        public const int TAG_MODEL_NAME = 40;
        public const int TAG_NAS_INTERNAL_MODEL_NAME = 41;
        public const int TAG_USE_NTP_SERVER = 42;
        public const int TAG_NAS_DISPLAY_MODEL_NAME = 73;
        public const int TAG_EXT_WEBPORT_NUMBER = 261;
        public const int TAG_EXT_SECURE_WEBPORT_NUMBER = 262;
        public const int DEFAULT_HTTP_PORT = 80;
        public const int TAG_PORT_NUMBER = 53;
        public const int TAG_EXT_SECURE_ADMINPORT_NUMBER = 263;
        public const int TAG_EXT_ISCSIPORT_NUMBER = 264;
        /// <summary>
        /// Used both as the broadcast target port and as the listener's bind port.
        /// </summary>
        public const int DEVICE_BCCLIENT_PORT = 8097;
        public const string UDP_MULTICAST_ADDRESS = "239.255.255.250";
        public const int TAG_EXTENSION = 202;
        public const int LINUX_NAS = 0;
        public const int WIN_NAS = 1;
    }
}
