/*
 * Wraps an injected tier-2 communication manager. Most members await one call on it and return its
 * response unchanged; the extra logic is only in creating OpenVPN and PPTP client tunnels. For
 * OpenVPN, a config file on local disk is uploaded to get settings, those settings become a client
 * profile, and on the VyprVPN path the new tunnel is then enabled. On that path the file is first
 * written from a local template. The PPTP path builds a NASEntryModel directly, adds it and
 * enables it.
 */
using AutoMapper;
using DRAVANIX.Client.Manager.Base;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.ResponseModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRAVANIX.Client.Model;
using System.Reflection;
using System.IO;
using DRAVANIX.Protocol;

namespace DRAVANIX.Client.Manager.Implementation
{
    /// <summary>
    /// Keeps no state of its own beyond the injected communication manager, which every call
    /// shares.
    /// </summary>
    public class Tier2Manager : ManagerBase, ITier2Manager
    {
        ITier2CommunicationManager tier2CommunicationManager;
        const string VYPRVPN_IPADDRESS_PLACEHOLDER = "##VyprVPNIPAddress##";
        const string VYPRVPN_PORT_PLACEHOLDER = "##VyprVPNPort##";
        const string VYPRVPN_FILE_NAME = @"\Resources\OpenVPN_{0}.ovpn";
        const string VYPRVPN_OPENVPN_TEMPLATE = @"\Resources\OpenVPNTemplate.ovpn";
        const string VYPRVPN_TUNNEL_PREFIX = "VyprVPN";
        /// <summary>
        /// The base constructor receives null; every operation here goes through
        /// tier2CommunicationManager instead.
        /// </summary>
        public Tier2Manager(ITier2CommunicationManager tier2CommunicationManager) : base(null)
        {
            this.tier2CommunicationManager = tier2CommunicationManager;            
        }

        /// <summary>
        /// This and the following pass-through members forward their arguments in the order the
        /// communication manager expects, which differs between methods (sid first here,
        /// hostAddress first for GetVyprVPNServers).
        /// </summary>
        public async Task<ResponseModel<List<NASEntryModel>>> FetchAvailableTunnels(
            String sid,
            String hostAddress)
        {
            return await this.tier2CommunicationManager.FetchAvailableTunnels(sid, hostAddress);
        }       

        public async Task<ResponseModel<Int32>> DeleteTunnel(
            String vpnType,
            String index,
            String sid,
            String hostAddress)
        {
            return await this.tier2CommunicationManager.DeleteTunnel(vpnType, index, sid, hostAddress);
        }

        public async Task<ResponseModel<NASEntryModel>> DisableTunnel(
            String vpnType,
            String index,
            String sid,
            String hostAddress)
        {
            return await this.tier2CommunicationManager.DisableTunnel(vpnType, index, sid, hostAddress);
        }

        public async Task<ResponseModel<NASEntryModel>> EnableTunnel(
            String vpnType,
            String index,
            String sid,
            String hostAddress)
        {
            return await this.tier2CommunicationManager.EnableTunnel(vpnType, index, sid, hostAddress);
        }

        public async Task<ResponseModel<NASEntryModel>> AddNewTunnel(
            NASEntryModel tunnel,
            String sid,
            String hostAddress)
        {
            return await this.tier2CommunicationManager.AddNewTunnel(tunnel, sid, hostAddress);
        }

        public async Task<ResponseModel<NASEntryModel>> EditTunnel(
            NASEntryModel tunnel,
            String sid,
            String hostAddress)
        {
            return await this.tier2CommunicationManager.EditTunnel(tunnel, sid, hostAddress);
        }

        public async Task<ResponseModel<VyprVPNModel>> GetVyprVPNServers(
            String hostAddress,
            String sid,
            String vyprVPNUsername,
            String vyprVPNPassword)
        {
            return await this.tier2CommunicationManager.GetVyprVPNServers(hostAddress, sid, vyprVPNUsername, vyprVPNPassword);
        }

        /// <summary>
        /// Sends PPTP requests to CreateAndConnectPPTPVyprVPN, where vyprVPNPort is unused.
        /// Otherwise it writes a config file, uploads it, creates a profile and enables it. If the
        /// upload fails with a code other than OpenVPN_Process_Or_Configuration, or the profile
        /// call is not Success, newProfile stays null and null is returned.
        /// </summary>
        public async Task<ResponseModel<NASEntryModel>> CreateAndConnectVyprVPN(
            String sid,
            String hostAddress,
            String vyprVPNUsername,
            String vyprVPNPassword,
            String vyprVPNIPAddress,
            String vyprVPNPort,
            Boolean isProtocolPPTP,
            Boolean connectAutomatically,
            String latitude,
            String longitude,
            String countryCode)
        {
            if(isProtocolPPTP)
            {
                return await CreateAndConnectPPTPVyprVPN(
                    sid,
                    hostAddress,
                    vyprVPNUsername,
                    vyprVPNPassword,
                    vyprVPNIPAddress,
                    connectAutomatically,
                    latitude,
                    longitude,
                    countryCode);
            }

            ResponseModel<NASEntryModel> newProfile = null;
            // The file is generated before the upload, and the same path is passed to both the
            // upload and the profile call.
            String filePath = ReturnOpenVPNFilePath(vyprVPNIPAddress, vyprVPNPort);

            ResponseModel<OpenVPNSettingsResponseEntity> vyprVPNSettings = await this.tier2CommunicationManager.UploadOpenVPNFile(
                hostAddress,
                sid,
                filePath);

            // Only the result flag is checked here, not ErrorCode, unlike CreateOpenVPNConnection
            // which requires both.
            if(vyprVPNSettings.ServiceOperationResult == ServiceOperationResult.Success)
            {
                OpenVPNClientRequestEntity vyprVPNClientEntity = new OpenVPNClientRequestEntity();
                vyprVPNClientEntity.OpenVPNSettings = vyprVPNSettings.Data;
                vyprVPNClientEntity.Username = vyprVPNUsername;
                vyprVPNClientEntity.Password = vyprVPNPassword;
                vyprVPNClientEntity.TunnelName = VYPRVPN_TUNNEL_PREFIX + vyprVPNIPAddress;
                vyprVPNClientEntity.TunnelMetadata = new TunnelMetadataModel();
                // Uses the same tunnelType value as the PPTP path, so both kinds of VyprVPN tunnel
                // carry identical metadata apart from protocol-specific fields.
                vyprVPNClientEntity.TunnelMetadata.tunnelType = 2;
                vyprVPNClientEntity.TunnelMetadata.longitude = longitude;
                vyprVPNClientEntity.TunnelMetadata.latitude = latitude;
                vyprVPNClientEntity.TunnelMetadata.countryCode = countryCode;
                vyprVPNClientEntity.CanReconnect = connectAutomatically;

                // The final argument is true on this path and false in CreateOpenVPNConnection;
                // the rest of the request is built the same way in both.
                ResponseModel<OpenVPNClientResponseEntity> openVPNProfileCreate = await this.tier2CommunicationManager.CreateOpenVPNProfile(
                    hostAddress,
                    vyprVPNClientEntity,
                    sid,
                    filePath,
                    true);

                if(openVPNProfileCreate.ServiceOperationResult == ServiceOperationResult.Success)
                {
                    // Enables the new profile with vpnType "1024", whereas the PPTP path uses
                    // "256". The numeric index from the profile response is converted to a string,
                    // and the enable response becomes this method's result.
                    newProfile = await this.tier2CommunicationManager.EnableTunnel(
                        "1024",
                        openVPNProfileCreate.Data.data.index.ToString(),
                        sid,
                        hostAddress);
                }
            } else if(vyprVPNSettings.ErrorCode == (int) CommonV1ResponseCodes.OpenVPN_Process_Or_Configuration) {
                // This one upload code is mapped to a Failure response carrying the same code, so
                // the caller can tell a process or configuration problem from other failures,
                // which return null.
                newProfile = new ResponseModel<NASEntryModel>() {ServiceOperationResult = ServiceOperationResult.Failure, ErrorCode = (int) CommonV1ResponseCodes.OpenVPN_Process_Or_Configuration};

                return newProfile;
            }

            return newProfile;
        }

        /// <summary>
        /// Uses a caller-supplied file path and takes the credentials, name and metadata from
        /// tunnel, so tunnel.NASEntryProperties must not be null. Unlike the VyprVPN path, it does
        /// not enable the tunnel; it only returns the new index.
        /// </summary>
        public async Task<ResponseModel<Int32>> CreateOpenVPNConnection(
            String sid,
            String hostAddress,            
            String filePath,
            NASEntryModel tunnel)
        {
            // Stays -1 when the profile call succeeds with a non-success code; that outcome is
            // still reported as Successful with index -1, so callers must check Data rather than
            // only the result flag. A failed upload or profile call returns its own error code.
            Int32 newTunnelIndex = -1;

            ResponseModel<OpenVPNSettingsResponseEntity> openVPNSettings = await this.tier2CommunicationManager.UploadOpenVPNFile(
                hostAddress,
                sid,
                filePath);

            // An upload that reports Success with a non-success ErrorCode matches neither branch.
            // It falls through to the final return as Success with index -1.
            if(openVPNSettings.ServiceOperationResult == ServiceOperationResult.Success && openVPNSettings.ErrorCode == (int) CommonV1ResponseCodes.Success)
            {
                OpenVPNClientRequestEntity openVPNClientEntity = new OpenVPNClientRequestEntity();
                openVPNClientEntity.OpenVPNSettings = openVPNSettings.Data;
                openVPNClientEntity.Username = tunnel.NASEntryProperties.UserName;
                openVPNClientEntity.Password = tunnel.NASEntryProperties.Password;
                openVPNClientEntity.TunnelName = tunnel.Name;
                // The caller's metadata object is passed by reference rather than rebuilt, so
                // CanReconnect is not set on this path.
                openVPNClientEntity.TunnelMetadata = tunnel.TunnelMetadata;

                ResponseModel<OpenVPNClientResponseEntity> openVPNProfileCreate = await this.tier2CommunicationManager.CreateOpenVPNProfile(
                    hostAddress,
                    openVPNClientEntity,
                    sid,
                    filePath,
                    false);

                if(openVPNProfileCreate.ServiceOperationResult == ServiceOperationResult.Success)
                {
                    if(openVPNProfileCreate.ErrorCode == (int) CommonV1ResponseCodes.Success)
                    {
                        newTunnelIndex = openVPNProfileCreate.Data.data.index;
                    }
                } else if(openVPNProfileCreate.ServiceOperationResult == ServiceOperationResult.Failure)
                {
                    // Profile creation failed, for example because of the OpenVPN process or its
                    // configuration, or an expired session. The error is returned as a Failed
                    // response with the NAS's own code.
                    return new ResponseModel<Int32>() { Data = -1, ServiceOperationResult = ServiceOperationResult.Failure, ErrorCode = openVPNProfileCreate.ErrorCode };
                }
            } else if(openVPNSettings.ServiceOperationResult == ServiceOperationResult.Failure)
            {
                 // The upload failed, so nothing was created and the failure is reported directly.
                 return new ResponseModel<Int32>() { Data = -1, ServiceOperationResult = ServiceOperationResult.Failure, ErrorCode = openVPNSettings.ErrorCode };
            }

            return new ResponseModel<Int32>() {Data =  newTunnelIndex, ServiceOperationResult = ServiceOperationResult.Success, ErrorCode = (int) CommonV1ResponseCodes.Success };
        }

        /// <summary>
        /// Pass-through; the latency comes back as a string exactly as the communication manager
        /// returns it.
        /// </summary>
        public async Task<ResponseModel<String>>  GetLatencyForVyprVPNServer(
            String hostAddress,
            String sid,
            String vyprVPNIPAddress)
        {
            return await this.tier2CommunicationManager.GetLatencyForVyprVPNServer(
                hostAddress,
                sid,
                vyprVPNIPAddress);
        }

        public async Task<ResponseModel<List<Tier1InterfaceModel>>> GetAllInterfaces(
            String hostAddress,
            String sid)
        {
            return await this.tier2CommunicationManager.GetAllInterfaces(
                hostAddress,
                sid);
        }

        public async Task<ResponseModel<String>> CreateVirtualAccount(
            String hostAddress,
            String sid,
            String macAddress,
            String deviceName,
            String nat)
        {
            return await this.tier2CommunicationManager.CreateVirtualAccount(
                hostAddress,
                sid,
                macAddress,
                deviceName,
                nat);
        }

        /// <summary>
        /// Pass-through; note that filePath comes first here, ahead of hostAddress and sid.
        /// </summary>
        public async Task<ResponseModel<bool>> DownloadZENRATECOpenVPNFile(String filePath, String hostAddress, String sid)
        {
            return await this.tier2CommunicationManager.DownloadZENRATECOpenVPNFile(
                filePath, 
                hostAddress, 
                sid);
        }

        /// <summary>
        /// Builds the PPTP tunnel locally instead of uploading a config file, adds it, and enables
        /// it only if the add succeeded.
        /// </summary>
        private async Task<ResponseModel<NASEntryModel>> CreateAndConnectPPTPVyprVPN(
            String sid,
            String hostAddress,
            String vyprVPNUsername,
            String vyprVPNPassword,
            String vyprVPNIPAddress,
            Boolean connectAutomatically,
            String latitude,
            String longitude,
            String countryCode)
        {
            NASEntryModel vyprVPNModel = new NASEntryModel();
            vyprVPNModel.Name = VYPRVPN_TUNNEL_PREFIX + vyprVPNIPAddress;
            // The username is sent with the fixed suffix "|nan" appended, e.g. "user" becomes
            // "user|nan".
            vyprVPNModel.NASEntryProperties.UserName = vyprVPNUsername + "|nan";
            vyprVPNModel.NASEntryProperties.Password = vyprVPNPassword;
            vyprVPNModel.IPAddress = vyprVPNIPAddress;
            vyprVPNModel.NASEntryProperties.VPNType = (long)NASAPIConfigType.PPTPClient;
            // Authentication, Encryption and MaskLength are fixed values for every VyprVPN PPTP
            // tunnel, independent of the server chosen.
            vyprVPNModel.NASEntryProperties.Authentication = 2;
            vyprVPNModel.NASEntryProperties.Encryption = 2;
            vyprVPNModel.MaskLength = 24;
            vyprVPNModel.CanReconnect = connectAutomatically;
            vyprVPNModel.TunnelMetadata = new TunnelMetadataModel();
            vyprVPNModel.TunnelMetadata.tunnelType = 2;
            // latitude and longitude are already strings; ToString returns them unchanged but
            // throws NullReferenceException if either is null. The OpenVPN path assigns them
            // directly.
            vyprVPNModel.TunnelMetadata.latitude = latitude.ToString();
            vyprVPNModel.TunnelMetadata.longitude = longitude.ToString();
            vyprVPNModel.TunnelMetadata.countryCode = countryCode;

            ResponseModel<NASEntryModel> newProfileResponse = await this.tier2CommunicationManager.AddNewTunnel(
                vyprVPNModel,
                sid,
                hostAddress);

            // The enable call's response is discarded, so the returned value is the add response.
            // An enable failure is not reported to the caller.
            if(newProfileResponse.ServiceOperationResult == ServiceOperationResult.Success)
            {
                await this.tier2CommunicationManager.EnableTunnel(
                    "256",
                    newProfileResponse.Data.Index,
                    sid,
                    hostAddress);
            }

            return newProfileResponse;
        }

        /// <summary>
        /// Builds a per-server OpenVPN config on local disk and returns its path. It reads the
        /// template beside the entry assembly, substitutes the address and port, and writes the
        /// result to the file named by VYPRVPN_FILE_NAME.
        /// </summary>
        private String ReturnOpenVPNFilePath(
            String vyprVPNIPAddress,
            String vyprVPNPort)
        {
            String applicationRoot = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            String openVPNTempFileName = applicationRoot + String.Format(VYPRVPN_FILE_NAME, vyprVPNIPAddress.Split('.')[0]);
            String openVPNFileContent = null;
            String openVPNFileTemplatePath = applicationRoot + VYPRVPN_OPENVPN_TEMPLATE;

            // Open the file to read from.
            using(StreamReader readText = new StreamReader(openVPNFileTemplatePath))
            {
                openVPNFileContent = readText.ReadToEnd();
            }

            // Replace substitutes every occurrence of each placeholder, so the template may
            // contain them more than once.
            openVPNFileContent = openVPNFileContent.Replace(VYPRVPN_IPADDRESS_PLACEHOLDER, vyprVPNIPAddress);
            openVPNFileContent = openVPNFileContent.Replace(VYPRVPN_PORT_PLACEHOLDER, vyprVPNPort);

            // StreamWriter creates the file or truncates an existing one. A second call for a
            // server with the same first address part overwrites the earlier config.
            using(StreamWriter tempVPNOutputFile = new StreamWriter(openVPNTempFileName))
            {
                tempVPNOutputFile.Write(openVPNFileContent);
            }

            return openVPNTempFileName;
        }
    }
}
