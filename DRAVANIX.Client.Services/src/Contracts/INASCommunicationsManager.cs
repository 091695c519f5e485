using Newtonsoft.Json;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Client.Services.NASCommunication;
using DRAVANIX.Core.ResponseModel;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace DRAVANIX.Client.Services.Contracts
{
    /// <summary>
    /// Carries a redirect target. redirectLocation stays null unless the thrower assigns it, and
    /// the message is the default one.
    /// </summary>
    public class HttpRequireRedirectExpcetion : System.Exception
    {
        public Uri redirectLocation;
    }

    /// <summary>
    /// An interface containing communication methods to NAS
    /// </summary>
    public interface INASCommunicationsManager
    {
        Task<ResponseModel<NASAuthenticationModel>> AuthenticateUser(AuthenticationRequestEntity authenticationEntity);

        /// <summary>
        /// Takes the same request entity as AuthenticateUser, for the second sign-in step.
        /// </summary>
        Task<ResponseModel<NASAuthenticationModel>> Auth2StepVerify(AuthenticationRequestEntity authenticationEntity);

        Task<bool> Send2StepEmergencyMail(string remoteIP, string username, string password);

        /// <summary>
        /// To login user with an sesion id created earlier
        /// </summary>
        Task<ResponseModel<LoginResponseEntity>> LoginWithSID(string sid, string hostAddress);

        /// <summary>
        /// To logout user with an sesion id created earlier
        /// </summary>
        Task<bool> LogoutWithSID(string sid, string hostAddress);

        /// <summary>
        /// To fetch NAS User configuration like TierLevel
        /// </summary>
        Task<ResponseModel<List<NASConfigModel>>> GetNASConfiguration(int type, string sessionId, string hostAddress);

        /// <summary>
        /// To get NAS country string by NAS IP address
        /// </summary>
        Task<System.Tuple<string, string, double, double>> GetCountryForNASIPAddress(string ipAddress, bool isDiscoveredNAS = false);

        /// <summary>
        /// To get remote NAS application list
        /// </summary>
        Task<ResponseModel<List<NASApplicationsModel>>> GetNASApplicationsListFromSessionId(string sid, string hostAddress);

        /// <summary>
        /// The order is sid, then hostAddress, like the calls above. Both are strings, so a swap
        /// still compiles.
        /// </summary>
        Task<ResponseModel<List<SharedFolderModel>>> GetNASSharedFolderListFromSessionId(string sid, string hostAddress);

        /// <summary>
        /// To get surrounding NAS list
        /// </summary>
        Task<ResponseModel<List<NASEntryModel>>> GetSurroundingNASList(string sid, string hostAddress);

        /// <summary>
        /// To check whether the given service is installed on NAS
        /// </summary>
        Task<NASServiceStatusModel> GetIsServiceInstalledOnNAS(string sessionId, string hostAddress, string serviceName);

        /// <summary>
        /// To install the given service on the NAS
        /// </summary>
        Task<NASServiceStatusModel> InstallServiceOnNAS(string sessionId, string hostAddress, string serviceName);

        /// <summary>
        /// type is a bare int, and the interface gives no valid range for it.
        /// </summary>
        Task<VPNServiceSettings> GetVPNServiceSettings(string sessionId, string hostAddress, int type);

        /// <summary>
        /// To enable  the given service on the NAS
        /// </summary>
        Task<NASServiceStatusModel> EnableServiceOnNAS(string sessionId, string hostAddress, string serviceName, CancellationToken token);

        Task<bool> CheckVPNPrivilege(string sessionId, string hostAddress, string account, int type);

        /// <summary>
        /// Unlike CheckVPNPrivilege, this takes no type argument.
        /// </summary>
        Task<bool> UpdateVPNPrivilege(string sessionId, string hostAddress, string account);

        Task<bool> CheckVPNServerEnabled(string sessionId, string hostAddress, int type);

        Task<bool> EnableVPNServer(string sessionId, string hostAddress, int type);

        Task<bool> CheckDNSValidity(string sessionId, string hostAddress, string dns);

        /// <summary>
        /// The callback decides which server certificates are accepted.
        /// </summary>
        void SetSSLValidationCallback(RemoteCertificateValidationCallback callback);

        /// <summary>
        /// The order here is hostAddress, then sid, the reverse of the session calls above. The
        /// signature is the same as in ITier2CommunicationManager.
        /// </summary>
        Task<ResponseModel<bool>> DownloadZENRATECOpenVPNFile(string filePath, string hostAddress, string sid);
    }
}
