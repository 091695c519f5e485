/*
 * Declares the NAS dashboard operations: signing in (including two-step verification and its
 * emergency mail), session login and logout, and listing applications, shared folders,
 * configuration and nearby NAS. It also covers checking, installing and enabling services and VPN
 * servers, and downloading an OpenVPN file. All members after the first three take a session ID
 * and host address. DashboardManager implements it by passing each call straight to
 * INASCommunicationsManager, except AuthenticateUser, which wraps the call with a certificate
 * callback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DRAVANIX.Core.ResponseModel;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Entities;
using System.Threading;

namespace DRAVANIX.Client.Manager.Contracts
{
    public interface IDashboardManager
    {
        /// <summary>
        /// DashboardManager installs cb only for this request and resets it to null in a finally
        /// block, so a failed request does not leave it set for later calls. It does not pass
        /// disableAutoRedirect on.
        /// </summary>
        Task<ResponseModel<NASAuthenticationModel>> AuthenticateUser(AuthenticationRequestEntity authenticationEntity, System.Net.Security.RemoteCertificateValidationCallback cb = null, bool disableAutoRedirect = false);

        Task<ResponseModel<NASAuthenticationModel>> Auth2StepVerify(AuthenticationRequestEntity authenticationEntity);

        Task<bool> Send2StepEmergencyMail(string remoteIP, string username, string password);

        Task<ResponseModel<LoginResponseEntity>> LoginWithSID(string sid, string hostAddress);

        Task<bool> LogoutWithSID(string sid, string hostAddress);

        Task<ResponseModel<List<NASApplicationsModel>>> GetNASApplicationsListFromSessionId(string sid, string hostAddress);

        Task<ResponseModel<List<SharedFolderModel>>> GetNASSharedFolderListFromSessionId(string sid, string hostAddress);

        Task<ResponseModel<List<NASConfigModel>>> GetNASConfiguration(int type, string sessionId, string hostAddress);

        Task<ResponseModel<List<NASEntryModel>>> GetSurroundingNASList(string sid, string hostAddress);

        Task<NASServiceStatusModel> GetIsServiceInstalledOnNAS(string sessionId, string hostAddress, string serviceName);

        Task<NASServiceStatusModel> InstallServiceOnNAS(string sessionId, string hostAddress, string serviceName);

        /// <summary>
        /// This is the only member here that accepts a CancellationToken, and DashboardManager
        /// forwards it unchanged.
        /// </summary>
        Task<NASServiceStatusModel> EnableServiceOnNAS(string sessionId, string hostAddress, string serviceName, CancellationToken token);

        Task<VPNServiceSettings> GetVPNServiceSettings(string sessionId, string hostAddress, int type);

        Task<bool> CheckVPNServerEnabled(string sessionId, string hostAddress, int type);

        Task<bool> CheckVPNPrivilege(string sessionId, string hostAddress, string account, int type);

        Task<bool> UpdateVPNPrivilege(string sessionId, string hostAddress, string account);

        Task<bool> EnableVPNServer(string sessionId, string hostAddress, int type);

        Task<bool> CheckDNSValidity(string sessionId, string hostAddress, string dns);

        Task<ResponseModel<bool>> DownloadZENRATECOpenVPNFile(string filePath, string hostAddress, string sid);
    }
}
