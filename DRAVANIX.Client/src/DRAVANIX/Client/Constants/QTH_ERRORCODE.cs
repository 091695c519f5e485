/*
 * Error codes for the QTH tunnel, each with a Description attribute holding readable text. Only
 * E_SUCCESS is given a value, so every other member counts up from 1 in declaration order.
 */
using System.ComponentModel;

namespace DRAVANIX.Client.Constants
{
    public enum QTH_ERRORCODE
    {
        /// <summary>
        /// Descriptions from here through E_REACH_MAX_NUM_CLIENT begin with a space, so text built
        /// from them carries leading whitespace that later descriptions lack.
        /// </summary>
        [Description(" Returned when everything is fine.")]
        E_SUCCESS = 0,
        /// <summary>
        /// E_NULLPOINTER is 1 and each later member is one more, so E_SET_OUTGOING_INTERFACE_FAILED
        /// ends at 34; inserting or reordering members changes every later value.
        /// </summary>
        [Description(" There is any parameter whose type is pointer pointed to NULL.")]
        E_NULLPOINTER,
        [Description(" Failed to allocate memory.")]
        E_NOMEMORY,
        [Description(" Failed to create tunnel device.")]
        E_TUNERROR,
        [Description(" The input IP address is invalid.")]
        E_INVALIDADDRESS,
        [Description(" Failed to create socket.")]
        E_BADSOCK,
        [Description(" Failed to do IOCTL operation.")]
        E_IOCTLOFAIL,
        [Description(" Cannot find destination IP in user list.")]
        E_INVALIDDST,
        [Description(" Cannot get destination IP in output packet.")]
        E_DSTIPERROR,
        [Description(" The QTH version defined in QTH header is not supported.")]
        E_INVALID_QTH_VERSION,
        [Description(" The Control type in QTH Control Header is not supported.")]
        E_INVALID_CONTROL_TYPE,
        [Description(" The data written to DTLS is less than the given size.")]
        E_DTLS_WRITE_FAILED,
        [Description(" The authentication request is failed and returned from server.")]
        E_AUTHENTICATION_FAILED,
        [Description(" Reached server's max connection.")]
        E_REACH_MAX_NUM_CLIENT,
        /// <summary>
        /// From here on descriptions have no leading space, and most start in lower case.
        /// </summary>
        [Description("Required args are lacking or wrong.")]
        E_LACK_OR_WRONG_ARGS,
        [Description("set tunnel device ipv4 ip failed.")]
        E_SET_TUNNEL_IPV4_IP_FAILED,
        [Description("write tunnel device incomplete.")]
        E_WRITE_TUNNEL_INCOMPLETE,
        [Description("set up tunnel device mtu failed.")]
        E_SETUP_TUNNEL_MTU_FAILED,
        [Description("qth initialization failed.")]
        E_QTH_INIT_FAILED,
        [Description("qth creation failed.")]
        E_QTH_CREATION_FAILED,
        [Description("qth setting psk failed.")]
        E_QTH_SET_PSK_FAILED,
        [Description("qth listen failed.")]
        E_QTH_LISTEN_FAILED,
        [Description("pthread creation failed.")]
        E_PTHREAD_CREAT_FAILED,
        [Description("pthread join failed.")]
        E_PTHREAD_JOIN_FAILED,
        [Description("qth connecting failed.")]
        E_QTH_CONNECT_FAILED,
        [Description("mbedtls ssl handshake failed.")]
        E_MBEDTLS_HANDSHAKE_FAILED,
        [Description("selecting failed.")]
        E_SELECT_FAILED,
        [Description("mbedtls ssl reading failed.")]
        E_MBEDTLS_READ_FAILED,
        /// <summary>
        /// E_DISCONNECT is 28 and E_HEARTBEAT_TIMEOUT is 30.
        /// </summary>
        [Description("disconnect.")]
        E_DISCONNECT,
        [Description("epoll failed.")]
        E_EPOLL_FAILED,
        [Description("heartbeat timeout.")]
        E_HEARTBEAT_TIMEOUT,
        [Description("setup IPv4 route failed.")]
        E_SET_IPV4_ROUTE_FAILED,
        [Description("setup IPv4 dns failed.")]
        E_SET_IPV4_DNS_FAILED,
        [Description("QTh server shutdown.")]
        E_SHUTDOWN_SERVER,
        /// <summary>
        /// As the last member, this is 34; appending new codes after it leaves all earlier values
        /// unchanged.
        /// </summary>
        [Description("setup outgoing interface failed.")]
        E_SET_OUTGOING_INTERFACE_FAILED
    }
}
