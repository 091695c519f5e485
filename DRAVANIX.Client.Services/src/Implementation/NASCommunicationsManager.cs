/*
 * Wraps a REST client for the NAS web API: each public method builds a query-parameter dictionary,
 * sends it through ExecuteGet or SendAuthentication, and maps the reply entity into a client
 * model, a bool or null. ExecuteGet turns an unreachable host (ServiceAccessException or
 * SocketException) into a null response, so every caller tests for null before reading
 * ServiceOperationResult or Data. The certificate callback given to SetSSLValidationCallback is
 * state shared by all later requests, sign-in included. Sign-in runs as AuthenticateUser, then
 * Auth2StepVerify when the first reply asks for a second step, and the session id it yields is the
 * sid or sessionId the other calls take. GetNASConfiguration, GetVPNServiceSettings and
 * CheckVPNServerEnabled share FetchConfig, which folds a device error into Failure.
 */
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Client.Services.Entities.NASApplications;
using DRAVANIX.Client.Services.Helpers;
using DRAVANIX.Client.Services.NASCommunication;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.ExceptionHandling;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.ResponseModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace DRAVANIX.Client.Services.Implementation
{
    /// <summary>
    /// Talks to the NAS web API: sign-in and sign-out CGIs, the package (service) CGI, the
    /// surrounding NAS scan and the dravanix privilege, config and misc calls. Every hostAddress
    /// (and AuthenticationRequestEntity.RemoteIP) is a full base URI such as http://host:8080.
    /// </summary>
    public class NASCommunicationsManager : ManagerBase, INASCommunicationsManager
    {
        /// <summary>
        /// Device error for an expired session, the code callers retry on.
        /// </summary>
        private const int ERROR_SESSION_TIMEOUT = 39;
        /// <summary>
        /// The device's string flags are sent as "1" and reply fields such as AuthPassed,
        /// Need2StepVerification and SendResult are compared with it, so any other value (including
        /// "0" or null) counts as false.
        /// </summary>
        private const string VALUE_TRUE = "1";
        /// <summary>
        /// The package CGI and the surrounding-NAS scan are chosen by sub-function;
        /// GetPackageParameters pairs the package sub-function with one of the apply values below.
        /// </summary>
        private const string SUBFUNC_PACKAGE = "qpkg";
        private const string SUBFUNC_SURROUNDING_NAS = "surrounding_nas";
        private const string APPLY_STATUS = "status";
        private const string APPLY_INSTALL = "install";
        private const string APPLY_ENABLE = "enable";
        /// <summary>
        /// Compared with the device status after upper-casing, so "complete" and "Complete" both
        /// mark an installed package.
        /// </summary>
        private const string STATUS_COMPLETE = "COMPLETE";

        private readonly IRestClient restClient;
        /// <summary>
        /// Null until SetSSLValidationCallback is called; it is read at each request and handed to
        /// the rest client unchanged.
        /// </summary>
        private RemoteCertificateValidationCallback validation_callback;

        public NASCommunicationsManager(IRestClient restClient, ILogger logger)
            : base(logger)
        {
            this.restClient = restClient;
            validation_callback = null;
        }

        /// <summary>
        /// Takes effect for requests started after this call; a request already sent has been given
        /// the callback that was current when it started.
        /// </summary>
        public void SetSSLValidationCallback(RemoteCertificateValidationCallback callback)
        {
            validation_callback = callback;
        }

        #region Sign-in

        /// <summary>
        /// First sign-in stage: credentials, the stored qtoken and the remember-me flag go through
        /// SendAuthentication, so a redirect surfaces as HttpRequireRedirectExpcetion and an
        /// unreachable host as ConnectionError in the result.
        /// </summary>
        public async Task<ResponseModel<NASAuthenticationModel>> AuthenticateUser(AuthenticationRequestEntity authenticationEntity)
        {
            var parameters = GetCredentialParameters(authenticationEntity.UserName, authenticationEntity.EnryptedPassword);
            parameters.Add(SystemAPI.QtokenParam, authenticationEntity.Qtoken);
            parameters.Add(SystemAPI.RememberMeParam, URIHelper.GetBooleanParam(authenticationEntity.ReturnQtoken));
            var result = await SendAuthentication(authenticationEntity.RemoteIP, parameters).ConfigureAwait(false);

            // The second step needs the security question, so it is fetched with the same credentials.
            if (result.Data != null && result.Data.Need2StepVerification == VALUE_TRUE)
            {
                var questionParameters = GetCredentialParameters(authenticationEntity.UserName, authenticationEntity.EnryptedPassword);
                questionParameters.Add(SystemAPI.GetQuestionParam, VALUE_TRUE);
                // Goes through ExecuteGet, so if this call fails it yields null and
                // SecurityQuestion simply stays unset; the sign-in result is still returned as it
                // came back.
                var question = await ExecuteGet<SecurityQuestionResponseEntity>(authenticationEntity.RemoteIP, SystemAPI.AuthenticationUri, questionParameters).ConfigureAwait(false);
                if (question != null && question.Data != null)
                {
                    result.Data.SecurityQuestion = question.Data.SystemQuestionText;
                }
            }
            return result;
        }

        /// <summary>
        /// Second stage: the user's entry is sent under the security-code parameter, with
        /// IsSecurityAnswer as a boolean parameter beside it, and the reply is mapped exactly as in
        /// the first stage.
        /// </summary>
        public async Task<ResponseModel<NASAuthenticationModel>> Auth2StepVerify(AuthenticationRequestEntity authenticationEntity)
        {
            var parameters = GetCredentialParameters(authenticationEntity.UserName, authenticationEntity.EnryptedPassword);
            parameters.Add(SystemAPI.SecurityCodeParam, authenticationEntity.Verify2StepString);
            parameters.Add(SystemAPI.SecurityAnswereParam, URIHelper.GetBooleanParam(authenticationEntity.IsSecurityAnswer));
            // Callers may keep the returned qtoken, so it is always asked for.
            parameters.Add(SystemAPI.RemmeParam, VALUE_TRUE);
            return await SendAuthentication(authenticationEntity.RemoteIP, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// True only when the request succeeded and the device reports SendResult "1"; an
        /// unreachable host and a refused send both give false, so a caller cannot tell them apart
        /// from the result.
        /// </summary>
        public async Task<bool> Send2StepEmergencyMail(string remoteIP, string username, string password)
        {
            var parameters = GetCredentialParameters(username, password);
            parameters.Add(SystemAPI.SendMailParam, VALUE_TRUE);
            var response = await ExecuteGet<EmergencyEmailResponseEntity>(remoteIP, SystemAPI.AuthenticationUri, parameters).ConfigureAwait(false);
            return response != null && response.ServiceOperationResult == ServiceOperationResult.Success && response.Data != null && response.Data.SendResult == VALUE_TRUE;
        }

        /// <summary>
        /// Resumes a session from a stored sid; a null from ExecuteGet becomes a ConnectionError
        /// model, so the caller gets a model back even when the host is down.
        /// </summary>
        public async Task<ResponseModel<LoginResponseEntity>> LoginWithSID(string sid, string hostAddress)
        {
            var parameters = new Dictionary<string, string> { { SystemAPI.SessionId, sid } };
            var response = await ExecuteGet<LoginResponseEntity>(hostAddress, SystemAPI.AuthenticationUri, parameters).ConfigureAwait(false);
            return response ?? new ResponseModel<LoginResponseEntity>() { ServiceOperationResult = ServiceOperationResult.ConnectionError };
        }

        /// <summary>
        /// Success is judged only on the transport result; the logout reply's fields are not
        /// inspected.
        /// </summary>
        public async Task<bool> LogoutWithSID(string sid, string hostAddress)
        {
            var parameters = new Dictionary<string, string> { { SystemAPI.SessionId, sid }, { SystemAPI.LogoutParam, VALUE_TRUE } };
            var response = await ExecuteGet<LogoutResponseEntity>(hostAddress, SystemAPI.LogoutUri, parameters).ConfigureAwait(false);
            return response != null && response.ServiceOperationResult == ServiceOperationResult.Success;
        }

        #endregion Sign-in

        #region NAS information

        /// <summary>
        /// On Success each config entry becomes a NASConfigModel; on Failure Data stays null and
        /// ErrorCode carries whatever FetchConfig set, the device error when the device answered
        /// with one.
        /// </summary>
        public async Task<ResponseModel<List<NASConfigModel>>> GetNASConfiguration(int type, string sessionId, string hostAddress)
        {
            var response = await FetchConfig(type, sessionId, hostAddress).ConfigureAwait(false);
            var result = new ResponseModel<List<NASConfigModel>>() { ServiceOperationResult = response.ServiceOperationResult, ErrorCode = response.ErrorCode };
            if (response.ServiceOperationResult == ServiceOperationResult.Success)
            {
                // FetchConfig reports Success only when data is non-null, so this projection does
                // not need its own null check.
                result.Data = response.Data.data.Select(d => new NASConfigModel()
                {
                    Authentication = d.auth,
                    Encryption = d.enc,
                    ServerEnabled = d.enable,
                    VPNServerType = d.type,
                    PreSharedKey = d.psk
                }).ToList();
            }
            return result;
        }

        /// <summary>
        /// Delegates to IPGeoHelper with this instance's rest client and logger; the tuple comes
        /// back unchanged.
        /// </summary>
        public async Task<Tuple<string, string, double, double>> GetCountryForNASIPAddress(string ipAddress, bool isDiscoveredNAS = false)
        {
            return await IPGeoHelper.GetCountryForNASIPAddress(restClient, Logger, ipAddress, isDiscoveredNAS).ConfigureAwait(false);
        }

        public async Task<ResponseModel<List<NASApplicationsModel>>> GetNASApplicationsListFromSessionId(string sid, string hostAddress)
        {
            var parameters = new Dictionary<string, string> { { SystemAPI.SessionIdParam, sid } };
            var response = await ExecuteGet<NASApplicationsListResponseEntity>(hostAddress, SystemAPI.SysInfoAPI, parameters).ConfigureAwait(false);
            // Starts as Failure so that a null anywhere along the reply chain (no response, no
            // data, no apps list) leaves it that way with Data null.
            var result = new ResponseModel<List<NASApplicationsModel>>() { ServiceOperationResult = ServiceOperationResult.Failure };
            if (response != null && response.ServiceOperationResult == ServiceOperationResult.Success && response.Data != null && response.Data.apps != null)
            {
                result.ServiceOperationResult = ServiceOperationResult.Success;
                result.Data = response.Data.apps.Select(a => new NASApplicationsModel()
                {
                    ID = a.id,
                    Name = a.name,
                    DisplayName = a.l,
                    URL = a.url,
                    SecureURL = a.surl,
                    IconURL = a.icon
                }).ToList();
            }
            return result;
        }

        public async Task<ResponseModel<List<SharedFolderModel>>> GetNASSharedFolderListFromSessionId(string sid, string hostAddress)
        {
            // Asks the file manager for the tree under the share_root node, with fixed function
            // and ISO-flag values.
            var parameters = new Dictionary<string, string>
            {
                { FileManagerAPI.SessionIdParam, sid },
                { FileManagerAPI.FunctionParam, "get_tree" },
                { FileManagerAPI.IsISOParam, "0" },
                { FileManagerAPI.NodeParam, "share_root" }
            };
            var response = await ExecuteGet<List<SharedFolderData>>(hostAddress, FileManagerAPI.RequestAPI, parameters).ConfigureAwait(false);
            var result = new ResponseModel<List<SharedFolderModel>>() { ServiceOperationResult = ServiceOperationResult.Failure };
            if (response != null && response.ServiceOperationResult == ServiceOperationResult.Success && response.Data != null)
            {
                result.ServiceOperationResult = ServiceOperationResult.Success;
                // Only each node's text is kept, as the folder name; an empty list in the reply
                // gives Success with an empty list.
                result.Data = response.Data.Select(f => new SharedFolderModel() { FolderName = f.text }).ToList();
            }
            return result;
        }

        public async Task<ResponseModel<List<NASEntryModel>>> GetSurroundingNASList(string sid, string hostAddress)
        {
            var parameters = new Dictionary<string, string>
            {
                { NASSysRequestAPI.SessionIdParam, sid },
                { NASSysRequestAPI.SubFunctionParam, SUBFUNC_SURROUNDING_NAS }
            };
            var response = await ExecuteGet<SurroundingNASDiscoveryResponse>(hostAddress, NASSysRequestAPI.SysRequestAPI, parameters).ConfigureAwait(false);
            var result = new ResponseModel<List<NASEntryModel>>() { ServiceOperationResult = ServiceOperationResult.Failure };
            // Unreachable host, failed request or empty reply: Failure with no error code.
            if (response == null || response.ServiceOperationResult != ServiceOperationResult.Success || response.Data == null)
            {
                return result;
            }
            // Checked apart from transport success: the request can succeed while the device
            // rejects the session.
            if (response.Data.AuthPassed != VALUE_TRUE)
            {
                // A rejected session id: reported with the session timeout code so it is signed in again.
                result.ErrorCode = ERROR_SESSION_TIMEOUT;
                return result;
            }
            // From here the call counts as Success even if the device lists no NAS, in which case
            // Data is an empty list.
            result.ServiceOperationResult = ServiceOperationResult.Success;
            result.Data = new List<NASEntryModel>();
            if (response.Data.Func != null && response.Data.Func.OwnContent != null && response.Data.Func.OwnContent.Nas != null)
            {
                foreach (var nas in response.Data.Func.OwnContent.Nas)
                {
                    var nasEntry = new NASEntryModel();
                    nasEntry.Name = nas.Name;
                    nasEntry.IPAddress = nas.Ip;
                    nasEntry.ModelName = nas.ModelName;
                    nasEntry.DisplayModelName = nas.DisplayModelName;
                    nasEntry.NASEntryType = (long)NASEntryTypeEnum.Discovered;
                    // The same parsed value fills LAN and internet ports: Port "8081" gives 8081
                    // for both, while a null or non-numeric Port such as "abc" gives 8080; APort
                    // falls back to 443 the same way.
                    nasEntry.NASEntryProperties.LANPort = nasEntry.NASEntryProperties.InternetPort = ParsePort(nas.Port, 8080);
                    nasEntry.NASEntryProperties.LANSecurePort = nasEntry.NASEntryProperties.InternetSecurePort = ParsePort(nas.APort, 443);
                    // Discovered entries start with stay-signed-in and automatic port detection
                    // switched on.
                    nasEntry.NASEntryProperties.StaySignedIn = true;
                    nasEntry.NASEntryProperties.DetectPortAutomatically = true;
                    result.Data.Add(nasEntry);
                }
            }
            return result;
        }

        #endregion NAS information

        #region Service package

        /// <summary>
        /// Reads the package status with no cancellation; same result shape as GetServiceStatus.
        /// </summary>
        public async Task<NASServiceStatusModel> GetIsServiceInstalledOnNAS(string sessionId, string hostAddress, string serviceName)
        {
            return await GetServiceStatus(sessionId, hostAddress, serviceName, default(CancellationToken)).ConfigureAwait(false);
        }

        public async Task<NASServiceStatusModel> InstallServiceOnNAS(string sessionId, string hostAddress, string serviceName)
        {
            var response = await ExecuteGet<InstallDRAVANIXServiceResponse>(hostAddress, NASAppRequestAPI.AppRequestAPI, GetPackageParameters(sessionId, serviceName, APPLY_INSTALL)).ConfigureAwait(false);
            // Status starts empty rather than null, so callers can read it even when the request
            // fails.
            var status = new NASServiceStatusModel() { Status = string.Empty };
            // A failed request, missing data or a rejected session all give IsServiceError with
            // IsInstalled left false.
            if (response == null || response.ServiceOperationResult != ServiceOperationResult.Success || response.Data == null || response.Data.AuthPassed != VALUE_TRUE)
            {
                status.IsServiceError = true;
                return status;
            }
            // The device answers result 0 once the installation has been started.
            status.IsInstalled = response.Data.Result != null && response.Data.Result.FirstOrDefault() == "0";
            return status;
        }

        public async Task<NASServiceStatusModel> EnableServiceOnNAS(string sessionId, string hostAddress, string serviceName, CancellationToken token)
        {
            // The same token cancels both this request and the status read that follows.
            var response = await ExecuteGet<EnableDRAVANIXServiceResponse>(hostAddress, NASAppRequestAPI.AppRequestAPI, GetPackageParameters(sessionId, serviceName, APPLY_ENABLE), token).ConfigureAwait(false);
            if (response == null || response.ServiceOperationResult != ServiceOperationResult.Success || response.Data == null || response.Data.AuthPassed != VALUE_TRUE)
            {
                return new NASServiceStatusModel() { Status = string.Empty, IsServiceError = true };
            }
            // The enable reply carries no state; the package status tells whether it took.
            return await GetServiceStatus(sessionId, hostAddress, serviceName, token).ConfigureAwait(false);
        }

        #endregion Service package

        #region VPN server

        /// <summary>
        /// Returns null when the config call fails or its data list is empty, so callers check for
        /// null before reading settings.
        /// </summary>
        public async Task<VPNServiceSettings> GetVPNServiceSettings(string sessionId, string hostAddress, int type)
        {
            var response = await FetchConfig(type, sessionId, hostAddress).ConfigureAwait(false);
            if (response.ServiceOperationResult != ServiceOperationResult.Success)
            {
                return null;
            }
            // Prefers the entry whose type matches the request, else the first one: asking for
            // type 2 with entries of types [1, 2] picks the second, with only [1] picks that one;
            // an empty list gives null.
            var config = response.Data.data.FirstOrDefault(d => d.type == type) ?? response.Data.data.FirstOrDefault();
            if (config == null)
            {
                return null;
            }
            // Nullable fields default when the device omits them: compression and gateway false,
            // port 0.
            return new VPNServiceSettings()
            {
                IsEnabled = config.enable,
                AuthIndex = config.auth,
                EncryptIndex = config.enc,
                VPNType = config.type,
                PSK = config.psk,
                CompressFlag = config.compress ?? false,
                SetGateway = config.gateway ?? false,
                VPNPort = config.port ?? 0
            };
        }

        public async Task<bool> CheckVPNPrivilege(string sessionId, string hostAddress, string account, int type)
        {
            var parameters = new Dictionary<string, string> { { NASConfigAPI.SessionIdParam, sessionId }, { NASConfigAPI.TypeParam, type.ToString() } };
            var response = await ExecuteGet<NASQVPNPrivilge>(hostAddress, NASConfigAPI.GetDRAVANIXPrivilegeAPI, parameters).ConfigureAwait(false);
            // Any missing piece of the reply, a non-zero device error or a null account gives
            // false; a null account is refused here, before it reaches the lookup.
            if (response == null || response.Data == null || response.Data.error != 0 || response.Data.data == null || response.Data.data.fields == null || account == null)
            {
                return false;
            }
            // Each account maps to the bits of the VPN servers it may use.
            object privilege;
            // An account absent from the map, or mapped to null, has no privilege.
            if (!response.Data.data.fields.TryGetValue(account, out privilege) || privilege == null)
            {
                return false;
            }
            // The stored value is a bit set tested against the requested type: privilege 3 with
            // type 2 gives 3 & 2 = 2, so true; privilege 1 with type 2 gives 0, so false.
            return (Convert.ToInt32(privilege) & type) != 0;
        }

        public async Task<bool> UpdateVPNPrivilege(string sessionId, string hostAddress, string account)
        {
            // The account is substituted into the NASConfigAPI.UserValue template before sending.
            var parameters = new Dictionary<string, string> { { NASConfigAPI.SessionIdParam, sessionId }, { NASConfigAPI.UserParam, string.Format(NASConfigAPI.UserValue, account) } };
            var response = await ExecuteGet<NASQVPNPrivilge>(hostAddress, NASConfigAPI.SetDRAVANIXPrivilegeAPI, parameters).ConfigureAwait(false);
            // True only when the device replied with error 0; an unreachable host gives false.
            return response != null && response.Data != null && response.Data.error == 0;
        }

        public async Task<bool> CheckVPNServerEnabled(string sessionId, string hostAddress, int type)
        {
            var response = await FetchConfig(type, sessionId, hostAddress).ConfigureAwait(false);
            // True only when the config call succeeds and some entry of the requested type is
            // enabled; entries of other types are ignored.
            return response.ServiceOperationResult == ServiceOperationResult.Success && response.Data.data.Any(d => d.type == type && d.enable);
        }

        /// <summary>
        /// Switches the server on through the edit-tunnel API with the enable flag set; true only
        /// when the device answers with error 0.
        /// </summary>
        public async Task<bool> EnableVPNServer(string sessionId, string hostAddress, int type)
        {
            var parameters = new Dictionary<string, string>
            {
                { Tier2NASAPI.ParamSessionID, sessionId },
                { Tier2NASAPI.ParamType, type.ToString() },
                { Tier2NASAPI.ParamEnable, URIHelper.GetBooleanParam(true) }
            };
            var response = await ExecuteGet<NASConfigResponseEntity>(hostAddress, Tier2NASAPI.EditTunnelAPI, parameters).ConfigureAwait(false);
            return response != null && response.Data != null && response.Data.error == 0;
        }

        public async Task<bool> CheckDNSValidity(string sessionId, string hostAddress, string dns)
        {
            var parameters = new Dictionary<string, string> { { NASDNSValidationRequestAPI.SessionIdParam, sessionId }, { NASDNSValidationRequestAPI.HostParam, dns } };
            var response = await ExecuteGet<DNSValidationResponseEntity>(hostAddress, NASDNSValidationRequestAPI.DNSValidationRequestAPI, parameters).ConfigureAwait(false);
            // Valid only when the reply has a "status" key in its fields; the key's value is not
            // read.
            return response != null && response.Data != null && response.Data.error == 0
                && response.Data.data != null && response.Data.data.fields != null && response.Data.data.fields.ContainsKey("status");
        }

        /// <summary>
        /// Uses the rest client's download call directly rather than ExecuteGet, so it catches
        /// every exception itself, logs it and reports Failure.
        /// </summary>
        public async Task<ResponseModel<bool>> DownloadZENRATECOpenVPNFile(string filePath, string hostAddress, string sid)
        {
            var parameters = new Dictionary<string, string> { { Tier2NASAPI.ParamSessionID, sid } };
            try
            {
                return await restClient.DownloadFile(filePath, hostAddress, Tier2NASAPI.DownloadOpenVPNFileAPI + URIHelper.EncodeRequestParameters(parameters)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogError("Error while downloading the OpenVPN file: ", ex);
                return new ResponseModel<bool>() { ServiceOperationResult = ServiceOperationResult.Failure };
            }
        }

        #endregion VPN server

        #region Private Members

        /// <summary>
        /// The credential pair shared by the sign-in, second-step, security-question and
        /// emergency-mail requests.
        /// </summary>
        private static Dictionary<string, string> GetCredentialParameters(string userName, string encodedPassword)
        {
            return new Dictionary<string, string> { { SystemAPI.UserParam, userName }, { SystemAPI.PasswordEncodedParam, encodedPassword } };
        }

        /// <summary>
        /// One builder for every package request, so status, install and enable differ only in the
        /// apply value.
        /// </summary>
        private static Dictionary<string, string> GetPackageParameters(string sessionId, string serviceName, string apply)
        {
            return new Dictionary<string, string>
            {
                { NASAppRequestAPI.SessionIdParam, sessionId },
                { NASAppRequestAPI.SubFunctionParam, SUBFUNC_PACKAGE },
                { NASAppRequestAPI.ApplyParam, apply },
                { NASAppRequestAPI.QnameParam, serviceName }
            };
        }

        /// <summary>
        /// Sends authLogin.cgi without following redirects: a redirect (for example to HTTPS) is
        /// thrown as HttpRequireRedirectExpcetion, an unreachable host gives ConnectionError.
        /// </summary>
        private async Task<ResponseModel<NASAuthenticationModel>> SendAuthentication(string hostAddress, Dictionary<string, string> parameters)
        {
            var result = new ResponseModel<NASAuthenticationModel>();
            ResponseModel<AuthenticationResponseEntity> response;
            try
            {
                // Unlike ExecuteGet this passes true as the last argument; the Found check below
                // relies on a redirect coming back as a response rather than being followed.
                response = await restClient.Execute<AuthenticationResponseEntity>(hostAddress, SystemAPI.AuthenticationUri + URIHelper.EncodeRequestParameters(parameters), validation_callback, true).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ServiceAccessException || ex is SocketException)
            {
                result.ServiceOperationResult = ServiceOperationResult.ConnectionError;
                return result;
            }
            if (response.ErrorCode == (int)System.Net.HttpStatusCode.Found)
            {
                throw new HttpRequireRedirectExpcetion() { redirectLocation = new Uri(new Uri(hostAddress), response.ErrorMessage) };
            }
            // A reply without data counts as Failure even when the request itself reported
            // Success.
            result.ServiceOperationResult = response.Data != null ? response.ServiceOperationResult : ServiceOperationResult.Failure;
            if (response.Data != null)
            {
                var data = response.Data;
                // Model may be absent in the reply, so the model names are taken only when it
                // exists and are null otherwise.
                result.Data = new NASAuthenticationModel()
                {
                    AuthenticationPassed = data.AuthPassed,
                    SessionId = data.AuthSid,
                    IsAdmin = data.IsAdmin,
                    Version = data.Version,
                    ErrorValue = data.ErrorValue,
                    Username = data.Username,
                    Title = data.Title,
                    Content = data.Content,
                    ModelName = data.Model != null ? data.Model.ModelName : null,
                    DisplayModelName = data.Model != null ? data.Model.DisplayModelName : null,
                    Need2StepVerification = data.Need2SV,
                    LostPhone = data.LostPhone,
                    RetryCount = data.EmergencyTryCount,
                    RetryLimit = data.EmergencyTryLimit,
                    qToken = data.Qtoken
                };
            }
            return result;
        }

        /// <summary>
        /// Shared by the status query and the check after enable; the token is forwarded to the
        /// request.
        /// </summary>
        private async Task<NASServiceStatusModel> GetServiceStatus(string sessionId, string hostAddress, string serviceName, CancellationToken token)
        {
            var response = await ExecuteGet<DRAVANIXServiceEnabledStatusResponse>(hostAddress, NASAppRequestAPI.AppRequestAPI, GetPackageParameters(sessionId, serviceName, APPLY_STATUS), token).ConfigureAwait(false);
            var status = new NASServiceStatusModel() { Status = string.Empty };
            if (response == null || response.ServiceOperationResult != ServiceOperationResult.Success || response.Data == null || response.Data.AuthPassed != VALUE_TRUE)
            {
                status.IsServiceError = true;
                return status;
            }
            // A reply without Func, OwnContent or QItem still counts as answered: Status stays
            // empty and the flags stay false, with no service error.
            var item = response.Data.Func != null && response.Data.Func.OwnContent != null ? response.Data.Func.OwnContent.QItem : null;
            if (item != null && item.Attr != null)
            {
                // Status follows the install: missing, download, install, complete or fail.
                status.Status = item.Attr.Status ?? string.Empty;
                // For example "complete" gives IsInstalled true, while "download" or "fail" give
                // false.
                status.IsInstalled = status.Status.ToUpper() == STATUS_COMPLETE;
                // Enable is a text flag compared ignoring case, so "true" and "TRUE" both count as
                // enabled and anything else as disabled.
                status.IsEnabled = string.Equals(item.Attr.Enable, "TRUE", StringComparison.OrdinalIgnoreCase);
                status.Version = item.Attr.Version;
            }
            return status;
        }

        /// <summary>
        /// dravanix/config/show for one server type; Success only with error 0 and a data list.
        /// </summary>
        private async Task<ResponseModel<NASConfigResponseEntity>> FetchConfig(int type, string sessionId, string hostAddress)
        {
            var parameters = new Dictionary<string, string> { { NASConfigAPI.SessionIdParam, sessionId }, { NASConfigAPI.TypeParam, type.ToString() } };
            var response = await ExecuteGet<NASConfigResponseEntity>(hostAddress, NASConfigAPI.ConfigAPI, parameters).ConfigureAwait(false);
            // Transport failure or no data: Failure without an error code.
            if (response == null || response.Data == null || response.ServiceOperationResult != ServiceOperationResult.Success)
            {
                return new ResponseModel<NASConfigResponseEntity>() { ServiceOperationResult = ServiceOperationResult.Failure };
            }
            // A device error is carried out: error 5 becomes Failure with ErrorCode 5; error 0
            // without a data list becomes Failure with ErrorCode 0.
            if (response.Data.error != 0 || response.Data.data == null)
            {
                return new ResponseModel<NASConfigResponseEntity>() { ServiceOperationResult = ServiceOperationResult.Failure, ErrorCode = response.Data.error };
            }
            return response;
        }

        /// <summary>
        /// GET api + encoded parameters; null when the NAS cannot be reached.
        /// </summary>
        private async Task<ResponseModel<T>> ExecuteGet<T>(string hostAddress, string api, Dictionary<string, string> parameters, CancellationToken token = default(CancellationToken))
        {
            try
            {
                // The token defaults to none, so only callers that pass one can cancel the
                // request.
                return await restClient.Execute<T>(hostAddress, api + URIHelper.EncodeRequestParameters(parameters), validation_callback, token: token).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ServiceAccessException || ex is SocketException)
            {
                LogError("Error in accessing " + api + ": ", ex);
                return null;
            }
        }

        /// <summary>
        /// Non-numeric or null text falls back: ParsePort("8081", 8080) gives 8081, while
        /// ParsePort(null, 8080) and ParsePort("x", 8080) give 8080.
        /// </summary>
        private static long ParsePort(string port, long defaultPort)
        {
            long value;
            return long.TryParse(port, out value) ? value : defaultPort;
        }

        /// <summary>
        /// The logger may be null, in which case the error is dropped rather than logged.
        /// </summary>
        private void LogError(string message, Exception ex)
        {
            if (Logger != null)
            {
                Logger.LogError(message, ex);
            }
        }

        #endregion Private Members
    }
}
