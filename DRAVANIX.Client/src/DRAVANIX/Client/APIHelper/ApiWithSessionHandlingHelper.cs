/*
 * Wraps tier-2 tunnel, VPN and dashboard calls so that an expired session ID is replaced and the
 * same call is made again. Each public method calls its manager once. If the call fails with
 * HTTP_ERROR_OK_SESSION_ID_TIMEOUT, the method asks GetRefreshedSessionId for a new ID and calls
 * itself with it; if no ID comes back, it returns the failed response. GetRefreshedSessionId picks
 * the stored NAS entry for the given type and re-authenticates. For tier 1 it first tries the
 * saved credentials, and otherwise it prompts the user through a dialog. It then caches the new ID
 * under a key for that NAS type. The four NAS entry properties are shared state: a caller must set
 * the relevant one before a refresh for that type can happen, and the dialogs overwrite its
 * credentials.
 */
namespace DRAVANIX.Client.APIHelper
{
    using DRAVANIX.Core.Logger;
    using System;
    using System.Collections.Generic;
    using DRAVANIX.Client.Constants;
    using System.Threading.Tasks;
    using DRAVANIX.Core.ResponseModel;
    using DRAVANIX.Client.Manager.Contracts;
    using DRAVANIX.Client.Model;
    using System.Windows.Forms;
    using System.Windows;
    using Unity;
    using CommonServiceLocator;
    using DRAVANIX.Client.Base;
    using DRAVANIX.Client.ViewModels;
    using DRAVANIX.Core.Cache;
    using DRAVANIX.Core.Common;
    using DRAVANIX.Client.Helpers;
    using DRAVANIX.Client.Services.Entities;
    using DRAVANIX.Client.Shared.Resources;
    using System.Linq;
    using System.Net.NetworkInformation;

    /// <summary>
    /// The constructor injects the managers and cache, but it does not set the NAS entry
    /// properties, so each stays null until a caller assigns it.
    /// </summary>
    public class ApiWithSessionHandlingHelper : IApiWithSessionHandlingHelper
    {
        /// <summary>
        /// Instance of ICache
        /// </summary>
        private ICache cache;

        /// <summary>
        /// Instance of IDashboardManager
        /// </summary>
        private IDashboardManager dashboardManager;

        /// <summary>
        /// Instance of ITier2Manager
        /// </summary>
        private ITier2Manager tier2Manager;

        /// <summary>
        /// Entry used to re-authenticate the tier-1 session, which every tunnel and VPN method here
        /// refreshes. EnableTunnel also builds its request address from this entry.
        /// </summary>
        public NASEntryModel tier1NASEntry { get; set; }

        /// <summary>
        /// Entry selected for ConnectedNASTypeEnum.Tier2NAS; within this class it is reached only
        /// through LoginWithSID or the cache and dialog paths that nasType leads to.
        /// </summary>
        public NASEntryModel tier2NASEntry { get; set; }

        /// <summary>
        /// Entry refreshed by GetSurroundingNASList when isTier1NAS is false, and by LoginWithSID
        /// for the matching type.
        /// </summary>
        public NASEntryModel tier1SurroundingNASEntry { get; set; }

        /// <summary>
        /// Entry selected for ConnectedNASTypeEnum.Tier2SurroundingNAS through LoginWithSID.
        /// </summary>
        public NASEntryModel tier2SurroundingNASEntry { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DRAVANIX.Client.APIHelper.ApiWithSessionHandlingHelper"/> class.
        /// </summary>
        /// <param name="logger">Instance of ILogger.</param>
        /// <param name="cache">Instance of ICache.</param>
        /// <param name="tier2Manager">Instance of ITier2Manager.</param>
        public ApiWithSessionHandlingHelper(ILogger logger, ICache cache, IDashboardManager dashboardManager, ITier2Manager tier2Manager)
        {
            this.cache = cache;
            this.dashboardManager = dashboardManager;
            this.tier2Manager = tier2Manager;
        }

        public async Task<ResponseModel<NASEntryModel>> AddNewTunnel(NASEntryModel tunnel, string sid, string hostAddress)
        {
            // The first attempt uses the caller's session ID exactly as given.
            var response = await this.tier2Manager.AddNewTunnel(tunnel, sid, hostAddress);

            // Only a session timeout is retried. A failure with any other error code, and every
            // success, is returned as is.
            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                // Tunnel operations always refresh the tier-1 session, whatever hostAddress points
                // at.
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    // The retry re-enters this method, so a second timeout with the new ID leads
                    // to another refresh, and possibly another prompt. This ends when a call stops
                    // timing out or no new ID is obtained.
                    return await this.AddNewTunnel(tunnel, authenticatedSessionId, hostAddress);
                }

                // No new ID was obtained (the user declined or authentication failed), so the
                // original timeout response goes back to the caller.
                return response;
            }

            return response;
        }

        public async Task<ResponseModel<NASEntryModel>> EditTunnel(NASEntryModel tunnel, string sid, string hostAddress)
        {
            // Same timeout-and-retry pattern as AddNewTunnel, again refreshing the tier-1 session.
            var response = await this.tier2Manager.EditTunnel(tunnel, sid, hostAddress);

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.EditTunnel(tunnel, authenticatedSessionId, hostAddress);
                }

                return response;
            }

            return response;
        }

        public async Task<ResponseModel<NASEntryModel>> EnableTunnel(string vpnType, string index, string sid,string hostAddress )
        {
            // The request address is built from tier1NASEntry's URI and port, on the first call
            // and on the retry alike.
            var response = await this.tier2Manager.EnableTunnel(vpnType, index, sid, GenericHelper.GetNASUriWithPortNumber(this.tier1NASEntry));

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.EnableTunnel(vpnType, index, authenticatedSessionId, GenericHelper.GetNASUriWithPortNumber(this.tier1NASEntry));
                }

                return response;
            }

            return response;
        }

        public async Task<ResponseModel<NASEntryModel>> DisableTunnel(string vpnType, string index, string sid, string hostAddress)
        {
            // Same pattern; only sid changes between the first call and the retry.
            var response = await this.tier2Manager.DisableTunnel(vpnType, index, sid, hostAddress);

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.DisableTunnel(vpnType, index, authenticatedSessionId, hostAddress);
                }

                return response;
            }

            return response;
        }

        public async Task<ResponseModel<int>> DeleteTunnel(string vpnType, string index, string sid, string hostAddress)
        {
            // The payload is an int rather than an entry model, but timeout handling is identical
            // to the other tunnel calls.
            var response = await this.tier2Manager.DeleteTunnel(vpnType, index, sid, hostAddress);

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.DeleteTunnel(vpnType, index, authenticatedSessionId, hostAddress);
                }

                return response;
            }

            return response;
        }

        public async Task<ResponseModel<List<Tier1InterfaceModel>>> GetAllInterfaces(string hostAddress, string sid)
        {
            // Argument order here is hostAddress first, then sid, both in the manager call and in
            // the retry.
            var response = await this.tier2Manager.GetAllInterfaces(hostAddress, sid);

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.GetAllInterfaces(hostAddress, authenticatedSessionId);
                }

                return response;
            }

            return response;
        }

        public async Task<ResponseModel<List<NASEntryModel>>> FetchAvailableTunnels(string sid, string hostAddress)
        {
            // Retries with the refreshed tier-1 ID and the same hostAddress.
            var response = await this.tier2Manager.FetchAvailableTunnels(sid, hostAddress);

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.FetchAvailableTunnels(authenticatedSessionId, hostAddress);
                }

                return response;
            }

            return response;
        }

        public async Task<ResponseModel<VyprVPNModel>> GetVyprVPNServers(string hostAddress, string sid, string vyprVPNUsername, string vyprVPNPassword)
        {
            // The VPN username and password pass unchanged into the retry; only the session ID is
            // swapped.
            var response = await this.tier2Manager.GetVyprVPNServers(hostAddress, sid, vyprVPNUsername, vyprVPNPassword);

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.GetVyprVPNServers(hostAddress, authenticatedSessionId, vyprVPNUsername, vyprVPNPassword);
                }

                return response;
            }

            return response;
        }

        public async Task<ResponseModel<NASEntryModel>> CreateAndConnectVyprVPN(string sid, string hostAddress, string vyprVPNUsername, string vyprVPNPassword, string vyprVPNIPAddress, string vyprVPNPort, bool isProtocolPPTP, bool connectAutomatically, string latitude, string longitude, string countryCode)
        {
            // All connection settings are forwarded unchanged to the retry, with the new ID in
            // place of sid.
            var response = await this.tier2Manager.CreateAndConnectVyprVPN(sid, hostAddress, vyprVPNUsername, vyprVPNPassword, vyprVPNIPAddress, vyprVPNPort, isProtocolPPTP, connectAutomatically, latitude, longitude, countryCode);

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.CreateAndConnectVyprVPN(authenticatedSessionId, hostAddress, vyprVPNUsername, vyprVPNPassword, vyprVPNIPAddress, vyprVPNPort, isProtocolPPTP, connectAutomatically, latitude, longitude, countryCode);
                }

                return response;
            }

            return response;
        }
        /// <summary>
        /// Creates the open vpn connection.
        /// </summary>
        /// <returns>The open vpn connection.</returns>
        /// <param name="sid">Sid.</param>
        /// <param name="hostAddress">Host address.</param>
        /// <param name="filePath">File path.</param>
        /// <param name="tunnel">Tunnel.</param>
        public async Task<ResponseModel<int>> CreateOpenVPNConnection(string sid, string hostAddress, string filePath, NASEntryModel tunnel)
        {
            // filePath and tunnel are forwarded unchanged to the retry.
            var response = await this.tier2Manager.CreateOpenVPNConnection(sid, hostAddress, filePath, tunnel);

            if (response.ServiceOperationResult == ServiceOperationResult.Failure && response.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                var authenticatedSessionId = await this.GetRefreshedSessionId(ConnectedNASTypeEnum.Tier1NAS);

                if (!string.IsNullOrWhiteSpace(authenticatedSessionId))
                {
                    return await this.CreateOpenVPNConnection(authenticatedSessionId, hostAddress, filePath, tunnel);
                }

                return response;
            }

            return response;
        }
        /// <summary>
        /// Get the Surrounding NAS list
        /// </summary>
        /// <returns>The surrounding NAS list.</returns>
        public async Task<ResponseModel<List<NASEntryModel>>> GetSurroundingNASList(string sid, string hostAddress, bool isTier1NAS = true)
        {
            // Discovery goes through the dashboard manager rather than the tier-2 manager.
            var discoverResult = await this.dashboardManager.GetSurroundingNASList(sid, hostAddress);
            if (discoverResult.ServiceOperationResult == ServiceOperationResult.Failure && discoverResult.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
            {
                // isTier1NAS picks which stored entry to re-authenticate. True uses tier1NASEntry
                // and tries a silent re-login first; false uses tier1SurroundingNASEntry and goes
                // straight to the login view.
                var refreshedSessionId = await this.GetRefreshedSessionId(isTier1NAS ? ConnectedNASTypeEnum.Tier1NAS : ConnectedNASTypeEnum.Tier1SurroundingNAS);
                if (!string.IsNullOrWhiteSpace(refreshedSessionId))
                {
                    discoverResult = await this.GetSurroundingNASList(refreshedSessionId, hostAddress, isTier1NAS);
                    return discoverResult;
                }

                return discoverResult;
            }
            return discoverResult;
        }
        /// <summary>
        /// Logins the with SID.
        /// </summary>
        /// <returns>The with SID.</returns>
        /// <param name="sid">Sid.</param>
        /// <param name="hostAddress">Host address.</param>
        /// <param name="nasType">Nas type.</param>
        public async Task<ResponseModel<LoginResponseEntity>> LoginWithSID(string sid, string hostAddress, ConnectedNASTypeEnum nasType)
        {
            // The NAS entry chosen by nasType supplies the address for validation; hostAddress is
            // only passed along to the retry.
            var nasToAuthenticate = this.GetNasEntryFromEnum(nasType);

			var authenticateSIDResponse = await this.dashboardManager.LoginWithSID(sid, GenericHelper.GetNASUriWithPortNumber(nasToAuthenticate));

            // Unlike the other methods, a stale session shows up here as a successful response
            // whose AuthPassed is "0". A service failure or null Data is returned without any
            // refresh.
            if (authenticateSIDResponse.ServiceOperationResult == ServiceOperationResult.Success && authenticateSIDResponse.Data != null && authenticateSIDResponse.Data.AuthPassed == "0")
            {
                // Refreshes the session for the same NAS type that was checked, then validates the
                // new ID again through this method.
                var refreshedSessionId = await this.GetRefreshedSessionId(nasType);

                if (!string.IsNullOrWhiteSpace(refreshedSessionId))
                {
                    return await this.LoginWithSID(refreshedSessionId, hostAddress, nasType);
                }

                return authenticateSIDResponse;
            }

            return authenticateSIDResponse;
        }

        /// <summary>
        /// Gets the refreshed session identifier.
        /// </summary>
        /// <returns>The refreshed session identifier.</returns>
        /// <param name="nasType">Nas type.</param>
        /// <param name="isAuthenticateFailure">If set to <c>true</c> is authenticate failure.</param>
        private async Task<string> GetRefreshedSessionId(ConnectedNASTypeEnum nasType, bool isAuthenticateFailure = false)
        {
            // An empty string is the result whenever no new session is obtained; callers test it
            // with IsNullOrWhiteSpace.
            var sessionId = string.Empty;
            var nasToAuthenticate = this.GetNasEntryFromEnum(nasType);

            // Only tier 1 tries a silent re-login with the stored username and encoded password
            // before involving the user.
            if (nasType == ConnectedNASTypeEnum.Tier1NAS)
            {
                var authResponse = await this.AuthenticateNAS(nasToAuthenticate);

                if (authResponse.ServiceOperationResult == ServiceOperationResult.Success)
                {
                    // Authentication passes only when the server returns the string "1"; any other
                    // value falls through to the prompt.
                    if (authResponse.Data.AuthenticationPassed == "1")
                    {
                        sessionId = authResponse.Data.SessionId;
                        // The new ID is cached under this NAS type's key before it is returned, so
                        // later readers of the cache see it.
                        this.AddToCache(nasType, sessionId);
                        return sessionId;
                    }
                }
            }

            // Tier 1 shows the credentials dialog and every other type shows the login view. Both
            // write the entered credentials into nasToAuthenticate and report whether the user
            // chose to continue.
            var isConnect = nasType == ConnectedNASTypeEnum.Tier1NAS ? this.ShowUserCredentialsPopup(nasToAuthenticate, isAuthenticateFailure) : this.ShowUserLoginView(nasToAuthenticate,  isAuthenticateFailure);

            if (isConnect)
            {
                // Re-authenticates with the credentials the dialog just stored on the entry.
                var authResponse = await this.AuthenticateNAS(nasToAuthenticate);

                if (authResponse.ServiceOperationResult == ServiceOperationResult.Success)
                {
                    if (authResponse.Data.AuthenticationPassed == "1")
                    {
                        sessionId = authResponse.Data.SessionId;
                        this.AddToCache(nasType, sessionId);
                        return sessionId;
                    }

                    // The service answered but the credentials were rejected, so this recurses
                    // with isAuthenticateFailure set, which is forwarded to the dialog. For tier
                    // 1, the recursion first retries the silent login with the credentials just
                    // entered. It repeats until authentication passes, the user declines, or the
                    // service call fails.
                    return await this.GetRefreshedSessionId(nasType, true);
                }
                else
                    return string.Empty;
            }

            // Reached when the user declined the dialog; sessionId is still empty at this point.
            return sessionId;
        }

        /// <summary>
        /// Gets the nas entry from enum.
        /// </summary>
        /// <returns>The nas entry from enum.</returns>
        /// <param name="nasType">Nas type.</param>
        private NASEntryModel GetNasEntryFromEnum(ConnectedNASTypeEnum nasType)
        {
            // Maps each of the four NAS types to its property; any other enum value yields null.
            switch (nasType)
            {
                case ConnectedNASTypeEnum.Tier1NAS:
                    return this.tier1NASEntry;
                case ConnectedNASTypeEnum.Tier2NAS:
                    return this.tier2NASEntry;

                case ConnectedNASTypeEnum.Tier2SurroundingNAS:
                    return this.tier2SurroundingNASEntry;

                case ConnectedNASTypeEnum.Tier1SurroundingNAS:
                    return this.tier1SurroundingNASEntry;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds to cache.
        /// </summary>
        /// <param name="nasType">Nas type.</param>
        /// <param name="sessionId">Session identifier.</param>
        private void AddToCache(ConnectedNASTypeEnum nasType, string sessionId)
        {
            // One cache key per NAS type; a type not listed here leaves the cache untouched.
            switch (nasType)
            {
                case ConnectedNASTypeEnum.Tier1NAS:
                    this.cache.Add(CacheEntryKeys.SessionIDTier1, sessionId);
                    break;
                case ConnectedNASTypeEnum.Tier2NAS:
                    this.cache.Add(CacheEntryKeys.SessionIDTier2, sessionId);
                    break;
                case ConnectedNASTypeEnum.Tier2SurroundingNAS:
                    this.cache.Add(CacheEntryKeys.SessionIDTier2Surrounding, sessionId);
                    break;
                case ConnectedNASTypeEnum.Tier1SurroundingNAS:
                    this.cache.Add(CacheEntryKeys.SessionIDTier1Surrounding, sessionId);
                    break;
            }
        }

        private async Task<ResponseModel<NASAuthenticationModel>> AuthenticateNAS(NASEntryModel nasEntry)
        {
            // Builds the request from the entry's stored username and already-encoded password,
            // addressed to the entry's URI and port; the second argument is passed as null.
            return await this.dashboardManager.AuthenticateUser(
                           new AuthenticationRequestEntity
                           {
                               EnryptedPassword = nasEntry.NASEntryProperties.Password,
                               RemoteIP = GenericHelper.GetNASUriWithPortNumber(nasEntry),
                               UserName = nasEntry.NASEntryProperties.UserName
                           }, null);
        }

        /// <summary>
        /// Shows the user credentials popup.
        /// </summary>
        /// <param name="nasToAuthenticate">Nas to authenticate.</param>
        private bool ShowUserCredentialsPopup(NASEntryModel nasToAuthenticate, bool isAuthenticationFailure = false)
        {
            // isConnect stays false unless the dialog's callback runs and sets it, so closing
            // without a callback counts as declining.
            var isConnect = false;
            // The dialog service is resolved from the container at call time rather than injected.
            var unityContainer = ServiceLocator.Current.GetInstance<IUnityContainer>();
            var dialogService = unityContainer.Resolve<IDialogService>();

            // The returned flag reflects the user's choice only if the callback has run by the
            // time this call returns. The dialog is opened in Login mode with the session-expired
            // text, and isAuthenticationFailure is forwarded to it.
            dialogService.ShowCredentialsViewAsDialog((callback) =>
           {
               var viewmodel = (UserCredentialsViewModel)callback;
               isConnect = viewmodel.IsConnectClicked;
               // Copies the entered username and secure password onto the entry being refreshed.
               // It also stores the value from EncodeSecurePasswordToBase64 as Password, which
               // AuthenticateNAS sends as EnryptedPassword.
               nasToAuthenticate.NASEntryProperties.UserName = viewmodel.SelectedNASEntry.NASEntryProperties.UserName;
               nasToAuthenticate.NASEntryProperties.SecurePassword = viewmodel.SelectedNASEntry.NASEntryProperties.SecurePassword;
               nasToAuthenticate.NASEntryProperties.Password = GenericHelper.EncodeSecurePasswordToBase64(viewmodel.SelectedNASEntry.NASEntryProperties.SecurePassword);
           }, nasToAuthenticate, isAuthenticationFailure, true, ActionType.Login, Strings.Session_Expired_Text);

            return isConnect;
        }

        /// <summary>
        /// Shows the user login view.
        /// </summary>
        /// <param name="nasToAuthenticate">Nas to authenticate.</param>
        /// <param name="isAuthenticationFailure">If set to <c>true</c> is authentication failure.</param>
        private bool ShowUserLoginView(NASEntryModel nasToAuthenticate, bool isAuthenticationFailure = false)
        {
            var isConnect = false;
            var unityContainer = ServiceLocator.Current.GetInstance<IUnityContainer>();
            var dialogService = unityContainer.Resolve<IDialogService>();
            // Opened in SessionExpired login mode, with the failure flag forwarded.
            dialogService.ShowUserLoginView((callback) =>
            {
                var viewmodel = (UserLoginViewModel)callback;
                // ShouldContinue serves here as IsConnectClicked does for the credentials dialog.
                isConnect = viewmodel.ShouldContinue;
                // The password is stored through Base64Encode and the username is copied as
                // entered; AuthenticateNAS reads both on the next attempt.
                nasToAuthenticate.NASEntryProperties.Password = viewmodel.Password.Base64Encode();
                nasToAuthenticate.NASEntryProperties.UserName = viewmodel.Username;
            }, isAuthenticationFailure, UserLoginMode.SessionExpired);

            return isConnect;
        }
    }
}
