/*
 * Holds the cloud API bases, endpoint paths, query key names and service-name strings as
 * constants.
 */
namespace DRAVANIX.Client.Services.ServiceConstants.ZENRATECCloud
{
    public struct ZENRATECCloud
    {
        /// <summary>
        /// Neither base ends with a slash, while every ZENRATECCloudDeviceAPI path starts with one,
        /// so plain concatenation yields a single slash.
        /// </summary>
        public const string BaseUri = "https://core.api.myqnapcloud.com";
        public const string BaseUriCN = "https://core.api.myqnapcloud.cn";
        
        /// <summary>
        /// These spellings differ from the client_id and client_secret query keys below, so the two
        /// sets are not interchangeable.
        /// </summary>
        public const string clientIdKey = "ClientId";
        public const string clientSecretKey = "ClientSecret";
    }
    
    public struct ZENRATECCloudDeviceAPI
    {
        public const string RefreshTokenAPI = "/oauth/token";
        public const string DeviceAPIEndpoint = "/v1.1/device?";
        /// <summary>
        /// string.Format fills {0} with a device id, so an id d gives /v1.1/device/d/package?.
        /// </summary>
        public const string DevicePackagesEndpoint = "/v1.1/device/{0}/package?";
        public const string SearchDeviceAPI = "/v1.1/device/search?";
        public const string RefreshTokenParam = "refresh_token";
        public const string GrantTypeParam = "grant_type";
        public const string AccessTokenParam = "access_token";        
        public const string OffsetParam = "offset";
        public const string LimitParam = "limit";
        public const string DeviceNametParam = "device_name";
        public const string clientIdParam = "client_id";
        public const string clientSecretParam = "client_secret";

        public const string DRAVANIXServiceName = "DRAVANIX";
        public const string WebAdministration = "WEBADMINISTRATION";
        public const string SecuredWebAdministration = "SECURED WEBADMINISTRATION";
    }

    public struct ZENRATECSignOutAPI
    {
        public const string ZENRATECSignOutAPIEndpoint = "oauth/signout";
        public const string AccessTokenParam = "access_token";
    }
}
