using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRAVANIX.Client.Manager.Base;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Core.ResponseModel;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using System.Threading;

namespace DRAVANIX.Client.Manager.Implementation
{
    /// <summary>
    /// Thin facade over INASCommunicationsManager; every member forwards its arguments unchanged
    /// and returns the inner result, so results, failures and exceptions are those of the
    /// communications manager.
    /// </summary>
    public class DashboardManager : IDashboardManager
    {
        /// <summary>
        /// Set once in the constructor and shared by every call, so callback state set through it
        /// is visible to other calls running at the same time.
        /// </summary>
        private INASCommunicationsManager nasCommunicationsManager;

        /// <summary>
        /// The argument is not null-checked here; a null manager surfaces only as a
        /// NullReferenceException on the first call.
        /// </summary>
        public DashboardManager(INASCommunicationsManager nasCommunicationsManager)
        {
            this.nasCommunicationsManager = nasCommunicationsManager;
        }

        /// <summary>
        /// Authenticate user linked with a NAS
        /// </summary>
        /// <param name="authenticationEntity">Requesting entity</param>
        /// <param name="cb">Certificate validation callback; Can be null</param>
        /// <param name="disableAutoRedirect">Not used</param>
        public async Task<ResponseModel<NASAuthenticationModel>> AuthenticateUser(AuthenticationRequestEntity authenticationEntity, System.Net.Security.RemoteCertificateValidationCallback cb = null, bool disableAutoRedirect = false)
        {
            // The callback is installed on the shared communications manager for the length of
            // this one request; a concurrent call through the same instance sees it too.
            nasCommunicationsManager.SetSSLValidationCallback(cb);

            ResponseModel<NASAuthenticationModel> result;
            try
            {
                // If this await throws, the reset below still runs, so the callback is not left
                // installed for later requests.
                result = await nasCommunicationsManager.AuthenticateUser(authenticationEntity);
            }
            finally
            {
                // Clears the callback after the request so later calls made through the same manager
                // do not inherit it.
                nasCommunicationsManager.SetSSLValidationCallback(null);
            }

            return result;
        }

        /// <summary>
        /// Perform Authentication after 2 Step Verification(Including its config)
        /// </summary>
        /// <param name="authenticationEntity">Requesting entity</param>
        public async Task<ResponseModel<NASAuthenticationModel>> Auth2StepVerify(AuthenticationRequestEntity authenticationEntity)
        {
            // Forwards unchanged; any second-step code travels inside the same entity type used
            // for the first sign-in.
            return await nasCommunicationsManager.Auth2StepVerify(authenticationEntity);
        }

        /// <summary>
        /// Sends a mail to the login user with the temporary logout URL
        /// </summary>
        /// <param name="remoteIP">Remote IP to send email to</param>
        /// <returns>Operation status</returns>
        public async Task<bool> Send2StepEmergencyMail(string remoteIP, string username, string password)
        {
            // Username and password are passed through as given and are not kept here.
            return await nasCommunicationsManager.Send2StepEmergencyMail(remoteIP, username, password);
        }

        /// <summary>
        /// Login to NAS using session ID instead of user authentication
        /// </summary>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        public async Task<ResponseModel<LoginResponseEntity>> LoginWithSID(string sid, string hostAddress)
        {
            // Session-based sign-in; no certificate callback is set here, so whatever callback is
            // currently on the shared manager applies.
            return await nasCommunicationsManager.LoginWithSID(sid, hostAddress);
        }

        /// <summary>
        /// Logout from NAS using session ID
        /// </summary>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>True for initiating operation else false</returns>
        public async Task<bool> LogoutWithSID(string sid, string hostAddress)
        {
            // The boolean comes straight from the communications manager; this layer adds no
            // retry.
            return await nasCommunicationsManager.LogoutWithSID(sid, hostAddress);
        }

        /// <summary>
        /// Fetch Applications list from NAS using VirtualHost Service API
        /// </summary>
        /// <param name="sid">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>List of applications</returns>
        public async Task<ResponseModel<List<NASApplicationsModel>>> GetNASApplicationsListFromSessionId(string sid, string hostAddress)
        {
            return await nasCommunicationsManager.GetNASApplicationsListFromSessionId(sid, hostAddress);
        }

        /// <summary>
        /// Fetch shared folder list from NAS using File Web Service API
        /// </summary>
        /// <param name="sid">Session id</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>List of shared folders</returns>
        public async Task<ResponseModel<List<SharedFolderModel>>> GetNASSharedFolderListFromSessionId(string sid, string hostAddress)
        {
            return await nasCommunicationsManager.GetNASSharedFolderListFromSessionId(sid, hostAddress);
        }

        /// <summary>
        /// Fetch configuration of the NAS using General service
        /// </summary>
        /// <param name="type">Type of configuration</param>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>List of NAS configuration entries</returns>
        public async Task<ResponseModel<List<NASConfigModel>>> GetNASConfiguration(int type, string sessionId, string hostAddress)
        {
            // The type value is forwarded as is and not range-checked here.
            return await nasCommunicationsManager.GetNASConfiguration(type, sessionId, hostAddress);
        }

        /// <summary>
        /// Fetch surrounding NAS list using SurroundingScan DDNS
        /// </summary>
        /// <param name="sid">Session id</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <returns>Response success or failure. Along with the details : status, message, datalist which is list of surrounding NASes</returns>
        public async Task<ResponseModel<List<NASEntryModel>>> GetSurroundingNASList(string sid, string hostAddress)
        {
            return await nasCommunicationsManager.GetSurroundingNASList(sid, hostAddress);
        }

        /// <summary>
        /// Fetch service install state of the service
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="serviceName">NAS Service Name</param>
        /// <returns>Service state</returns>
        public async Task<NASServiceStatusModel> GetIsServiceInstalledOnNAS(string sessionId, string hostAddress, string serviceName)
        {
            return await nasCommunicationsManager.GetIsServiceInstalledOnNAS(sessionId, hostAddress, serviceName);
        }

        /// <summary>
        /// Forcefully move the service state from "missing" to "install"
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="serviceName">NAS Service Name</param>
        /// <returns>Service state</returns>
        public async Task<NASServiceStatusModel> InstallServiceOnNAS(string sessionId, string hostAddress, string serviceName)
        {
            // Only forwards the request; any state change it causes happens on the remote side.
            return await nasCommunicationsManager.InstallServiceOnNAS(sessionId, hostAddress, serviceName);
        }

        /// <summary>
        /// Forcefully enable the service state
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="serviceName">NAS Service Name</param>
        /// <returns>Server enabled state</returns>
        public async Task<NASServiceStatusModel> EnableServiceOnNAS(string sessionId, string hostAddress, string serviceName, CancellationToken token)
        {
            // The token is passed through so the caller can cancel a long enable; cancellation
            // behaviour is that of the communications manager.
            return await nasCommunicationsManager.EnableServiceOnNAS(sessionId, hostAddress, serviceName, token);
        }

        /// <summary>
        /// Fetch VPN service settings
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="type">NAS Service Type</param>
        /// <returns>VPN service settings</returns>
        public async Task<VPNServiceSettings> GetVPNServiceSettings(string sessionId, string hostAddress, int type)
        {
            // The type selects which VPN service to read and is forwarded unchecked.
            return await nasCommunicationsManager.GetVPNServiceSettings(sessionId, hostAddress, type);
        }

        /// <summary>
        /// Check VPN service(PPTP/OpenVPN) if enabled
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="type">NAS Service Type</param>
        /// <returns>Server enabled state</returns>
        public async Task<bool> CheckVPNServerEnabled(string sessionId, string hostAddress, int type)
        {
            return await nasCommunicationsManager.CheckVPNServerEnabled(sessionId, hostAddress, type);
        }

        /// <summary>
        /// Check VPN (PPTP/OpenVPN) privilege for a user
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="account">Email address of the user</param>
        /// <param name="type">NAS Service Type</param>
        /// <returns>Privilege state</returns>
        public async Task<bool> CheckVPNPrivilege(string sessionId, string hostAddress, string account, int type)
        {
            // The account is forwarded as given, with no format check here.
            return await nasCommunicationsManager.CheckVPNPrivilege(sessionId, hostAddress, account, type);
        }

        /// <summary>
        /// Update VPN (PPTP/OpenVPN) privilege for a user
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="account">Email address of the user</param>
        /// <returns>Privilege update state</returns>
        public async Task<bool> UpdateVPNPrivilege(string sessionId, string hostAddress, string account)
        {
            // Unlike the check above, this takes no type argument, so it cannot pick a VPN service
            // itself.
            return await nasCommunicationsManager.UpdateVPNPrivilege(sessionId, hostAddress, account);
        }

        /// <summary>
        /// Enable VPN service(PPTP/OpenVPN)
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="type">NAS Service Type</param>
        /// <returns>Server enabled state</returns>
        public async Task<bool> EnableVPNServer(string sessionId, string hostAddress, int type)
        {
            return await nasCommunicationsManager.EnableVPNServer(sessionId, hostAddress, type);
        }

        /// <summary>
        /// Check if DNS is valid.
        /// </summary>
        /// <param name="dns">DNS to validate</param>
        public async Task<bool> CheckDNSValidity(string sessionId, string hostAddress, string dns)
        {
            // The dns string is forwarded without any local validation.
            return await nasCommunicationsManager.CheckDNSValidity(sessionId, hostAddress, dns);
        }

        /// <summary>
        /// Download ZENRATEC OpenVPN configuration file to temporary location.
        /// </summary>
        /// <param name="filePath">Local file path where to save</param>
        /// <param name="hostAddress">Host address to connect to</param>
        /// <param name="sid">Session ID</param>
        public async Task<ResponseModel<bool>> DownloadZENRATECOpenVPNFile(string filePath, string hostAddress, string sid)
        {
            // The caller chooses the local file path; this layer does not create, check or remove
            // it.
            return await nasCommunicationsManager.DownloadZENRATECOpenVPNFile(filePath, hostAddress, sid);
        }
    }
}
