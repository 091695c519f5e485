using DRAVANIX.Client.Model;
using DRAVANIX.Core.ResponseModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRAVANIX.Client.Manager.Contracts
{
    /// <summary>
    /// Contract for managing tunnels on the device; every call is asynchronous and returns a
    /// ResponseModel.
    /// </summary>
    public interface ITier2Manager
    {
        /// <summary>
        /// Fetch available tunnels from VPN
        /// </summary>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>Response success or failure. Along with the details : status, message, datalist which is list of available tunnels</returns>
        Task<ResponseModel<List<NASEntryModel>>> FetchAvailableTunnels(string sid, string hostAddress);

        /// <summary>
        /// Enable VPN tunnel
        /// </summary>
        /// <param name="vpnType">Type of VPN</param>
        /// <param name="index">Index of tunnel</param>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>Response success or failure. Along with the details : status, message, datalist which is list of available tunnels</returns>
        Task<ResponseModel<NASEntryModel>> EnableTunnel(string vpnType, string index, string sid, string hostAddress);

        /// <summary>
        /// Disable VPN tunnel
        /// </summary>
        /// <param name="vpnType">Type of VPN</param>
        /// <param name="index">Index of tunnel</param>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>Response success or failure. Along with the details : status, message, datalist which is list of available tunnels</returns>
        Task<ResponseModel<NASEntryModel>> DisableTunnel(string vpnType, string index, string sid, string hostAddress);

        /// <summary>
        /// Delete VPN tunnel
        /// </summary>
        /// <param name="vpnType">Type of VPN</param>
        /// <param name="index">Index of tunnel</param>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>Response success or failure. Along with the details : status, message, datalist which is list of available tunnels</returns>
        Task<ResponseModel<int>> DeleteTunnel(string vpnType, string index, string sid, string hostAddress);

        /// <summary>
        /// Create and connect tunnel
        /// </summary>
        /// <param name="tunnel">Tunnel Model</param>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>Response success or failure. Along with the details : status, message, datalist which is list of available tunnels</returns>
        Task<ResponseModel<NASEntryModel>> AddNewTunnel(NASEntryModel tunnel, string sid, string hostAddress);

        /// <summary>
        /// Edit tunnel
        /// </summary>
        /// <param name="tunnel">Tunnel Model</param>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>Response success or failure. Along with the details : status, message, datalist which is list of available tunnels</returns>
        Task<ResponseModel<NASEntryModel>> EditTunnel(NASEntryModel tunnel, string sid, string hostAddress);

        /// <summary>
        /// Get the list of vypr vpn servers
        /// </summary>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="sid">Session ID</param>
        /// <param name="vyprVPNUsername">VYPR VPN account username</param>
        /// <param name="vyprVPNPassword">VYPR VPN account password</param>
        Task<ResponseModel<VyprVPNModel>> GetVyprVPNServers(string hostAddress, string sid, string vyprVPNUsername, string vyprVPNPassword);

        /// <summary>
        /// Create and connect to Vypr VPN
        /// </summary>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="vyprVPNUsername">VYPR VPN account username</param>
        /// <param name="vyprVPNPassword">VYPR VPN account password</param>
        /// <param name="vyprVPNIPAddress">Vypr VPN server to connect</param>
        /// <param name="vyprVPNPort">Vypr VPN port to connect</param>
        /// <param name="isProtocolPPTP">true for pptp protocol false for openvpn</param>
        /// <param name="connectAutomatically">Connect automatically on boot</param>
        /// <param name="latitude">Latitude value of the server</param>
        /// <param name="longitude">Longitude value of the server</param>
        /// <param name="countryCode">Country code of the server</param>
        /// <returns>Overall status of the operation</returns>
        Task<ResponseModel<NASEntryModel>> CreateAndConnectVyprVPN(string sid, string hostAddress, string vyprVPNUsername, string vyprVPNPassword, string vyprVPNIPAddress, string vyprVPNPort, bool isProtocolPPTP, bool connectAutomatically, string latitude, string longitude, string countryCode);

        /// <summary>
        /// Get latency of a particular vypr server
        /// </summary>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="sid">Session ID</param>
        /// <param name="vyprVPNIPAddress">IP address of selected server</param>
        /// <returns>Execution status</returns>
        Task<ResponseModel<string>> GetLatencyForVyprVPNServer(string hostAddress, string sid, string vyprVPNIPAddress);

        /// <summary>
        /// Lists interfaces as Tier1InterfaceModel entries.
        /// </summary>
        Task<ResponseModel<List<Tier1InterfaceModel>>> GetAllInterfaces(string hostAddress, string sid);

        /// <summary>
        /// The mac address, device name and nat value are passed as strings.
        /// </summary>
        Task<ResponseModel<string>> CreateVirtualAccount(string hostAddress, string sid, string macAddress, string deviceName, string nat);

        /// <summary>
        /// Takes a local file path together with the tunnel model, and returns an int result.
        /// </summary>
        Task<ResponseModel<int>> CreateOpenVPNConnection(string sid, string hostAddress, string filePath, NASEntryModel tunnel);
    }
}
