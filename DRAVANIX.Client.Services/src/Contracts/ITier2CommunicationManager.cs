/*
 * Declares the tunnel operations run against one NAS: listing, enabling, disabling, deleting,
 * adding and editing tunnels, plus provider server lookup, OpenVPN file upload, profile import,
 * latency checks, virtual accounts and interface listing. Each call takes the session id and host
 * address of an earlier login. The order of those two arguments varies between methods, and
 * because both are strings, a swapped pair still compiles.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DRAVANIX.Client.Model;
using DRAVANIX.Core.ResponseModel;
using DRAVANIX.Client.Services.Entities;
using System.Net.Security;

namespace DRAVANIX.Client.Services.Contracts
{
    public interface ITier2CommunicationManager
    {
        Task<ResponseModel<List<NASEntryModel>>> FetchAvailableTunnels(string sid, string hostAddress);

        Task<ResponseModel<NASEntryModel>> EnableTunnel(string vpnType, string index, string sid, string hostAddress);

        Task<ResponseModel<NASEntryModel>> DisableTunnel(string vpnType, string index, string sid, string hostAddress);

        /// <summary>
        /// Unlike enable and disable, which return the tunnel model, delete returns an int payload.
        /// </summary>
        Task<ResponseModel<int>> DeleteTunnel(string vpnType, string index, string sid, string hostAddress);

        Task<ResponseModel<NASEntryModel>> AddNewTunnel(NASEntryModel tunnel, string sid, string hostAddress);

        Task<ResponseModel<NASEntryModel>> EditTunnel(NASEntryModel tunnel, string sid, string hostAddress);

        Task<ResponseModel<VyprVPNModel>> GetVyprVPNServers(string hostAddress, string sid, string vyprVPNUsername, string vyprVPNPassword);

        Task<ResponseModel<OpenVPNSettingsResponseEntity>> UploadOpenVPNFile(string hostAddress, string sid, string filePath);

        Task<ResponseModel<OpenVPNClientResponseEntity>> CreateOpenVPNProfile(string hostAddress, OpenVPNClientRequestEntity clientRequest, string sid, string filePath, bool isVyprVPNProfile = true);

        Task<ResponseModel<string>> GetLatencyForVyprVPNServer(string hostAddress, string sid, string vyprVPNIPAddress);

        Task<ResponseModel<string>> CreateVirtualAccount(string hostAddress, string sid, string macAddress, string deviceName, string nat);

        Task<ResponseModel<List<Tier1InterfaceModel>>> GetAllInterfaces(string hostAddress, string sid);

        /// <summary>
        /// Same signature as the member of INASCommunicationsManager with this name.
        /// </summary>
        Task<ResponseModel<bool>> DownloadZENRATECOpenVPNFile(string filePath, string hostAddress, string sid);

        void SetSSLValidationCallback(RemoteCertificateValidationCallback callback);
    }
}
