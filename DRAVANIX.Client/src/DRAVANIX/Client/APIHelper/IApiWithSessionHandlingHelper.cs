/*
 * Declares the asynchronous operations a client uses to manage NAS tunnels and VyprVPN
 * connections. Each operation takes a session id and a host address and returns a Task of a
 * ResponseModel wrapping the result. The four read-write NASEntryModel properties hold per-tier
 * entries that callers share through the implementing object.
 */
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Core;
using DRAVANIX.Core.ResponseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRAVANIX.Client.APIHelper
{
    /// <summary>
    /// The property names match the four non-None values of ConnectedNASTypeEnum, which
    /// LoginWithSID takes as its tier argument.
    /// </summary>
    public interface IApiWithSessionHandlingHelper
    {
        #region Properties
        /// <summary>
        /// Gets or sets the name of the tier1NAS.
        /// </summary>
        /// <value>
        /// The name of the tier1NAS.
        /// </value>
        NASEntryModel tier1NASEntry { get; set; }
        /// <summary>
        /// Gets or sets the tier2NAS.
        /// </summary>
        /// <value>
        /// The tier2NAS.
        /// </value>
        NASEntryModel tier2NASEntry { get; set; }
        /// <summary>
        /// Gets or sets the tier1SurroundingNAS.
        /// </summary>
        /// <value>
        /// The tier1SurroundingNAS.
        /// </value>
        NASEntryModel tier1SurroundingNASEntry { get; set; }
        /// <summary>
        /// Gets or sets the tier2SurroundingNAS.
        /// </summary>
        /// <value>
        /// The tier2SurroundingNAS.
        /// </value>
        NASEntryModel tier2SurroundingNASEntry { get; set; }

        #endregion

        Task<ResponseModel<NASEntryModel>> AddNewTunnel(NASEntryModel tunnel, string sid, string hostAddress);
        /// <summary>
        /// A tunnel is addressed by the vpnType and index strings, the same pair DisableTunnel and
        /// DeleteTunnel take.
        /// </summary>
        Task<ResponseModel<NASEntryModel>> EnableTunnel(string vpnType, string index, string sid, string hostAddress);
        /// <summary>
        /// hostAddress comes before sid here, unlike AddNewTunnel; both are strings, so swapped
        /// arguments still compile.
        /// </summary>
        Task<ResponseModel<List<Tier1InterfaceModel>>> GetAllInterfaces(string hostAddress, string sid);
        Task<ResponseModel<List<NASEntryModel>>> FetchAvailableTunnels(string sid, string hostAddress);
        /// <summary>
        /// This also takes hostAddress before sid, followed by the VyprVPN username and password.
        /// </summary>
        Task<ResponseModel<VyprVPNModel>> GetVyprVPNServers(string hostAddress, string sid, string vyprVPNUsername, string vyprVPNPassword);
        /// <summary>
        /// sid comes first here; latitude, longitude and countryCode are passed as strings.
        /// </summary>
        Task<ResponseModel<NASEntryModel>> CreateAndConnectVyprVPN(string sid, string hostAddress, string vyprVPNUsername, string vyprVPNPassword, string vyprVPNIPAddress, string vyprVPNPort, bool isProtocolPPTP, bool connectAutomatically, String latitude, String longitude, String countryCode);

        Task<ResponseModel<NASEntryModel>> DisableTunnel(string vpnType, string index, string sid, string hostAddress);
        /// <summary>
        /// The payload is an int, not the NASEntryModel that EnableTunnel and DisableTunnel return.
        /// </summary>
        Task<ResponseModel<int>> DeleteTunnel(string vpnType, string index, string sid, string hostAddress);
        Task<ResponseModel<NASEntryModel>> EditTunnel(NASEntryModel tunnel, string sid, string hostAddress);
        /// <summary>
        /// isTier1NAS defaults to true, so leaving it out requests the tier-1 surrounding list.
        /// </summary>
        Task<ResponseModel<List<NASEntryModel>>> GetSurroundingNASList(string sid, string hostAddress, bool isTier1NAS = true);
        Task<ResponseModel<LoginResponseEntity>> LoginWithSID(string sid, string hostAddress, ConnectedNASTypeEnum nasType);
        /// <summary>
        /// The file at filePath is passed along with the tunnel entry, and the payload is an int.
        /// </summary>
        Task<ResponseModel<int>> CreateOpenVPNConnection(string sid, string hostAddress, string filePath, NASEntryModel tunnel);
    }
}
