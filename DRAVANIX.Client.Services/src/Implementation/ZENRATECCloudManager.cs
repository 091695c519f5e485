/*
 * Talks to the cloud API of the selected region through the injected IRestClient. It lists a
 * user's registered devices as NAS entries, reads a device's VPN-related package status, refreshes
 * OAuth tokens, finds a device's domain and ports by name, fetches the user's email and name, and
 * signs out. Each call builds a path with URL-encoded query parameters or form content and maps
 * the response entity to plain results, turning a non-success result into empty strings, default
 * ports, a marker entry or null. User calls take the caller's access token. The lookup by device
 * name instead uses an app-level token that is fetched lazily, cached in app_access_token and
 * refetched once when the server reports it invalid.
 */
using Newtonsoft.Json;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Helpers;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Core.ResponseModel;
using DRAVANIX.Core;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Constants;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace DRAVANIX.Client.Services.Implementation
{
    /// <summary>
    /// Keeps the app-level token as instance state, so each instance fetches its own token on the
    /// first GetDeviceInternetPort call.
    /// </summary>
    public class ZENRATECCloudManager : IQNAPCloudManager
    {
        private readonly IRestClient restClient;
        /// <summary>
        /// An empty string means no token has been fetched yet. GetUtilityAccessToken fills it, and
        /// GetDeviceInternetPort reads it.
        /// </summary>
        private string app_access_token;
        /// <summary>
        /// Error code in the response body that marks the access token as invalid;
        /// GetDeviceInternetPort refetches its token and retries once when it sees it.
        /// </summary>
        private long errcode_invalid_access_token = 1013001L;

        /// <summary>
        /// Cloud API host of the selected region; appSettings CloudEndpoint and CloudEndpointCN
        /// override the built-in hosts.
        /// </summary>
        public static string CloudBaseUri
        {
            get
            {
                // SelectedRegion 0 picks the CloudEndpoint setting or the default host; any other
                // value picks the CN setting or host.
                return DRAVANIXUserSettings.Default.SelectedRegion == 0 ? ConfigurationManager.AppSettings["CloudEndpoint"] ?? "https://core.api.nascloud.example" : ConfigurationManager.AppSettings["CloudEndpointCN"] ?? "https://core.api.nascloud-cn.example";
            }
        }

        public ZENRATECCloudManager(IRestClient restClient)
        {
            this.restClient = restClient;
            // Starting empty makes the first GetDeviceInternetPort call fetch a token.
            app_access_token = "";
        }
        /// <summary>
        /// Pages through the account's devices with offset and limit. Returns the mapped entries on
        /// success, a one-element marker list on INVALID_ACCESS_TOKEN, and null on any other
        /// failure.
        /// </summary>
        public async Task<List<NASEntryModel>> GetMyZENRATECCloudNASEntries(string accessToken, int offset, int limit)
        {
            var baseUri = CloudBaseUri;
            var urlParams = new Dictionary<string, string> { { "access_token", accessToken }, { "limit", limit.ToString() }, { "offset", offset.ToString() } };
            var encodedParameters = URIHelper.EncodeRequestParameters(urlParams);
            var path = "/v1.1/device?" + encodedParameters;
            var response = await this.restClient.Execute<ZENRATECCloudDevicesResponseEntity>(baseUri, path).ConfigureAwait(false);

            List<NASEntryModel> nasDevices = new List<NASEntryModel>();
            if (response.ServiceOperationResult == ServiceOperationResult.Success && response.Data != null && response.Data.result != null)
            {
                // Each device becomes one entry marked as imported, with QBelt off and VPN at
                // Disable. GetDeviceVPNStatus reads the real VPN status separately.
                response.Data.result.ToList().ForEach(r =>
                {
                    var nasEntry = new NASEntryModel();
                    nasEntry.CloudDeviceId = r.device_id;
                    nasEntry.IconPath = NASIconHelper.GetDBImagePath(r.model_info.name, r.model_info.fw_model_name);
                    nasEntry.IPAddress = r.domain_name;
                    nasEntry.Name = r.info.host_name;
                    nasEntry.NASEntryType = (long)NASEntryTypeEnum.ImportedFromQID;
                    nasEntry.IsQBeltEnabled = false;
                    nasEntry.IsVPNEnabled = (long)ZENRATECCloudVPNStatus.Disable;
                    // Service names are matched without regard to case. WebAdministration supplies
                    // the external port for InternetPort and the internal port for LANPort.
                    // Secured WebAdministration does the same for the secure ports. Example:
                    // external 8081 and internal 8080 give InternetPort 8081 and LANPort 8080.
                    // When the service is absent, region 0 falls back to 8080/443 and other
                    // regions to 5000/5001.
                    nasEntry.NASEntryProperties.InternetPort = r.local_services.Any(services => services.service_name.ToUpper() == "WEBADMINISTRATION") ? r.local_services.First(services => services.service_name.ToUpper() == "WEBADMINISTRATION").external_port : DRAVANIXUserSettings.Default.SelectedRegion == 0 ? 8080 : 5000;
                    nasEntry.NASEntryProperties.InternetSecurePort = r.local_services.Any(services => services.service_name.ToUpper() == "SECURED WEBADMINISTRATION") ? r.local_services.First(services => services.service_name.ToUpper() == "SECURED WEBADMINISTRATION").external_port : DRAVANIXUserSettings.Default.SelectedRegion == 0 ? 443 : 5001;
                    nasEntry.NASEntryProperties.LANPort = r.local_services.Any(services => services.service_name.ToUpper() == "WEBADMINISTRATION") ? r.local_services.First(services => services.service_name.ToUpper() == "WEBADMINISTRATION").internal_port : DRAVANIXUserSettings.Default.SelectedRegion == 0 ? 8080 : 5000;
                    nasEntry.NASEntryProperties.LANSecurePort = r.local_services.Any(services => services.service_name.ToUpper() == "SECURED WEBADMINISTRATION") ? r.local_services.First(services => services.service_name.ToUpper() == "SECURED WEBADMINISTRATION").internal_port : DRAVANIXUserSettings.Default.SelectedRegion == 0 ? 443 : 5001;
                    nasEntry.NASEntryProperties.StaySignedIn = true;
                    nasEntry.NASEntryProperties.DetectPortAutomatically = true;
                    nasDevices.Add(nasEntry);
                });
                return nasDevices;
            }
            else if (response.ServiceOperationResult == ServiceOperationResult.INVALID_ACCESS_TOKEN)
            {
                if (response.Data != null && response.Data.code == errcode_invalid_access_token)
                {
                    // The caller gets a single entry with IsAccessTokenInvalid set instead of any
                    // devices.
                    nasDevices.Add(new NASEntryModel() { IsAccessTokenInvalid = true });
                }
                else
                {
                    nasDevices.Add(new NASEntryModel() { IsAccessTokenInvalid = true });
                }
            }
            else
            {
                // Null separates other failures from a successful call that returned no devices,
                // which yields an empty list.
                nasDevices = null;
            }
            return nasDevices;
        }

        /// <summary>
        /// Returns the VPN flags and the QBelt flag. The flags start at Disable. An enabled QBELT
        /// service ORs in QBeltEnable, and any other enabled service ORs in PackageEnable. Example:
        /// enabled QBELT plus one other enabled service gives Disable|QBeltEnable|PackageEnable and
        /// true.
        /// </summary>
        public async Task<Tuple<int, bool>> GetDeviceVPNStatus(string accessToken, string deviceId)
        {
            bool IsQBeltEnabled = false;
            int IsVPNEnabled = (int)ZENRATECCloudVPNStatus.Disable;

            var baseUri = CloudBaseUri;
            // deviceId goes into the path as given; only the query part is URL-encoded.
            var path = string.Format("/v1.1/device/{0}/package?", deviceId);
            var urlParams = new Dictionary<string, string> { { "access_token", accessToken } };
            var encodedParameters = URIHelper.EncodeRequestParameters(urlParams);
            path = path + encodedParameters;
            var response = await this.restClient.Execute<ZENRATECCloudDevicesPackagesResponseEntity>(baseUri, path).ConfigureAwait(false);
            if (response.ServiceOperationResult == ServiceOperationResult.Success && response.Data != null && response.Data.result != null)
            {
                var responseData = response.Data;
                // The package name is compared without regard to case, but the status must be
                // exactly "enabled". A DRAVANIX package that is missing or not enabled leaves the
                // result at Disable with QBelt false.
                bool isValidDRAVANIXPackageStatus = responseData.result.Any(package => package.name.ToUpper() == "DRAVANIX") ? responseData.result.First(package => package.name.ToUpper() == "DRAVANIX").status == "enabled" : false;
                if (isValidDRAVANIXPackageStatus)
                {
                    var dravanixPackage = responseData.result.First(package => package.name.ToUpper() == "DRAVANIX");
                    if (dravanixPackage.services != null)
                    {
                        foreach (Service service in dravanixPackage.services)
                        {
                            // Services whose status is not exactly "enabled" add no flag. Service
                            // names are compared without regard to case.
                            if (service.status == "enabled")
                            {
                                if (service.service_name.ToUpper() == "QBELT")
                                {
                                    IsQBeltEnabled = true;
                                    IsVPNEnabled |=(int) ZENRATECCloudVPNStatus.QBeltEnable;
                                }
                                else
                                {
                                    IsVPNEnabled |= (int)ZENRATECCloudVPNStatus.PackageEnable;
                                }
                            }

                        }
                    }
                }
            }

            return new Tuple<int, bool>(IsVPNEnabled, IsQBeltEnabled);
        }

        /// <summary>
        /// Performs an OAuth refresh-token grant against /oauth/token, with the client id and
        /// secret taken from appSettings. It returns the new access and refresh tokens. It checks
        /// only that Data exists, not ServiceOperationResult, and returns two empty strings when
        /// there is no data.
        /// </summary>
        public async Task<Tuple<string, string>> RefreshZENRATECCloudAccountToken(string refreshtoken)
        {
            var configurationAppSetting = ConfigurationManager.AppSettings;
            var baseUri = CloudBaseUri;

            var requestContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("refresh_token", refreshtoken),
                new KeyValuePair<string, string>("client_id", configurationAppSetting["ClientId"]),
                new KeyValuePair<string, string>("client_secret", configurationAppSetting["ClientSecret"]),
            });

            var response = await this.restClient.Execute<ZENRATECCloudTokenResponseEntity>(requestContent, baseUri, "/oauth/token").ConfigureAwait(false);

            if (response.Data != null)
            {
                return new Tuple<string, string>(response.Data.access_token, response.Data.refresh_token);
            }

            return new Tuple<string, string>(string.Empty, string.Empty);
        }

        /// <summary>
        /// Fetches a new app token only when forced or when none is cached. The token is stored in
        /// app_access_token, not returned.
        /// </summary>
        public async Task GetUtilityAccessToken(bool refresh)
        {
            if (refresh || app_access_token == "")
            {
                app_access_token = await IPGeoHelper.getAccessToken(this.restClient, refresh);
            }
        }

        /// <summary>
        /// Searches for a device by name and returns its domain, internet port and LAN port for the
        /// plain or secure admin service, depending on bSecurity.
        /// </summary>
        public async Task<Tuple<string, long, long>> GetDeviceInternetPort(string deviceName, bool bSecurity)
        {
            var baseUri = CloudBaseUri;
            if (app_access_token == "")
                await this.GetUtilityAccessToken(false);

            var urlParams = new Dictionary<string, string>();
            urlParams["access_token"] = app_access_token;
            urlParams["device_name"] = deviceName;
            var encodedParameters = URIHelper.EncodeRequestParameters(urlParams);
            var path = "/v1.1/device/search?" + encodedParameters;
            var response = await this.restClient.Execute<ZENRATECCloudDevicesResponseEntity>(baseUri, path).ConfigureAwait(false);

            // These defaults of 8080, or 443 when bSecurity is true, remain when the search fails
            // or no matching service is found.
            long internetPort = 8080;
            long lanPort = 8080;
            if(bSecurity == true)
            {
                internetPort = 443;
                lanPort = 443;
            }
            // Retries only once, after forcing a new app token, and only when the body carries the
            // invalid-token code. A second failure falls through to the defaults.
            if (response.ServiceOperationResult != ServiceOperationResult.Success && response.Data != null && response.Data.code == errcode_invalid_access_token)
            {
                await this.GetUtilityAccessToken(true);

                urlParams["access_token"] = app_access_token;
                encodedParameters = URIHelper.EncodeRequestParameters(urlParams);
                path = "/v1.1/device/search?" + encodedParameters;
                response = await this.restClient.Execute<ZENRATECCloudDevicesResponseEntity>(baseUri, path).ConfigureAwait(false);
            }
            string domain_name = string.Empty;
            if (response.ServiceOperationResult == ServiceOperationResult.Success && response.Data != null && response.Data.result != null)
            {
                // Every matching entry overwrites the results, so when the search returns several
                // devices, the last one's domain and ports win. Here service names must match
                // exactly in case, unlike in the device listing.
                response.Data.result.ToList().ForEach(entry =>
                {
                    domain_name = entry.domain_name;
                    entry.local_services.ToList().ForEach(service =>
                    {
                        if (bSecurity == false && service.service_name == "WebAdministration")
                        {
                            internetPort = service.external_port;
                            lanPort = service.internal_port;
                        }
                        else if (bSecurity == true && service.service_name == "Secured WebAdministration")
                        {
                            internetPort = service.external_port;
                            lanPort = service.internal_port;
                        }
                    });
                });
            }
            // On failure the domain is empty and the ports keep their defaults.
            return new Tuple<string, long, long> (domain_name, internetPort, lanPort);
        }

        /// <summary>
        /// tokenInfoURI is used as the full address with an empty path. Returns the user's email,
        /// or an empty string on failure.
        /// </summary>
        public async Task<string> GetZENRATECCloudTokenInfo(string tokenInfoURI)
        {
            var response = await this.restClient.Execute<ZENRATECCloudTokenInfoResponseEntity>(tokenInfoURI, string.Empty).ConfigureAwait(false);
            if (response.ServiceOperationResult == ServiceOperationResult.Success && response.Data != null)
            {
                return response.Data.user.email;
            }
            return string.Empty;
        }

        /// <summary>
        /// Like GetZENRATECCloudTokenInfo, but returns the first and last name, or two empty
        /// strings.
        /// </summary>
        public async Task<Tuple<string, string>> GetZENRATECCloudAccountInfo(string accountInfoURI)
        {
            var response = await this.restClient.Execute<ZENRATECCloudAccountInfoResponseEntity>(accountInfoURI, string.Empty).ConfigureAwait(false);
            if (response.ServiceOperationResult == ServiceOperationResult.Success && response.Data != null)
            {
                return new Tuple<string, string>(response.Data.result.first_name, response.Data.result.last_name);
            }
            return new Tuple<string, string>(string.Empty, string.Empty);
        }

        /// <summary>
        /// Posts the access token to the sign-out endpoint.
        /// </summary>
        public async Task<bool> LogoutQID(string accessToken)
        {
            var baseUri = CloudBaseUri;
            var path = "oauth/signout";

            var requestContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("access_token", accessToken)
                });

            var response = await this.restClient.Execute<ZENRATECCloudSignOutResponseEntity>(requestContent, baseUri, path).ConfigureAwait(false);
            // Returns false only when the call succeeded but the body carries an error. Any other
            // outcome, including a non-success result, returns true.
            if (response.ServiceOperationResult == ServiceOperationResult.Success && (response.Data != null && response.Data.error != null))
            {
                return false;
            }
            return true;
        }
    }
}
