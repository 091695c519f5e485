/*
 * Gathers the relative paths and query parameter names for NAS endpoints as compile-time string
 * constants, grouped by endpoint family. NASCommunicationAPI.BaseUri supplies the host part, and
 * each family's path and parameter names then form the request. Several families redeclare the
 * same wire names, such as sid, so each struct can be used on its own. A renamed key must
 * therefore be changed in every copy.
 */
namespace DRAVANIX.Client.Services.NASCommunication
{
    public struct NASCommunicationAPI
    {
        /// <summary>
        /// string.Format puts the host into {0}, giving a plain HTTP address on port 8080 with no
        /// trailing slash.
        /// </summary>
        public const string BaseUri = "http://{0}:8080";
    }
    public struct SystemAPI
    {
        /// <summary>
        /// Each path ends in '?', so query pairs built from the names below follow it without
        /// another separator.
        /// </summary>
        public const string AuthenticationUri = "cgi-bin/authLogin.cgi?";
        public const string LogoutUri = "cgi-bin/authLogout.cgi?";

        public const string UserParam = "user";
        public const string PasswordEncodedParam = "pwd";
        public const string QtokenParam = "qtoken";
        public const string PasswordPlainParam = "plain_pwd";
        /// <summary>
        /// RememberMeParam and RemmeParam hold the same string, as do SessionId and SessionIdParam,
        /// so either name produces the same query key.
        /// </summary>
        public const string RememberMeParam = "remme";
        public const string ForceToCheckParam = "force_to_check_2sv";
        public const string ServiceParam = "service";
        public const string RemoteIPParam = "remote_ip";
        public const string DeviceParam = "device";
        public const string PrivilegeParam = "check_privilege";
        public const string SecurityAnswereParam = "security_answer";
        public const string SecurityCodeParam = "security_code";
        public const string ServiceKeyParam = "serviceKey";
        public const string RemmeParam = "remme";
        public const string SendMailParam = "send_mail";
        public const string GetQuestionParam = "get_question";
        public const string QLangParam = "q_lang";
        public const string SessionId = "sid";
        public const string LogoutParam = "logout";

        public const string SysInfoAPI = "cgi-bin/sysinfoReq.cgi?";
        public const string SessionIdParam = "sid";
        public const string AppsJSONParam = "appsjson";
    }

    public struct NASSysRequestAPI
    {
        public const string SysRequestAPI = "cgi-bin/sys/sysRequest.cgi?";
        public const string SubFunctionParam = "subfunc";
        public const string ApplyParam = "apply";
        public const string CountParam = "count";
        public const string SessionIdParam = "sid";
    }

    public struct NASAppRequestAPI
    {
        public const string AppRequestAPI = "cgi-bin/application/appRequest.cgi?";
        /// <summary>
        /// NASSysRequestAPI and NASAppRequestAPI each declare their own subfunc, apply and sid keys
        /// with identical spellings.
        /// </summary>
        public const string SubFunctionParam = "subfunc";
        public const string ItemNameParam = "item_name";
        public const string SessionIdParam = "sid";
        public const string ApplyParam = "apply";
        public const string IsZipParam = "isZip";
        public const string LangParam = "lang";
        public const string QnameParam = "qname";
    }

    public struct FileManagerAPI
    {
        public const string RequestAPI = "cgi-bin/filemanager/utilRequest.cgi?";
        public const string SessionIdParam = "sid";
        public const string FunctionParam = "func";
        public const string VolumnParam = "vol";
        public const string IsISOParam = "is_iso";
        public const string NodeParam = "node";

    }

    public struct NASDNSValidationRequestAPI
    {
        public const string DNSValidationRequestAPI = "/dravanix/misc/dns?";
        /// <summary>
        /// Also spelled the same as Tier2NASAPI.ParamIPAddress, which is a separate constant.
        /// </summary>
        public const string HostParam = "host";
        public const string SessionIdParam = "sid";
    }

    public struct Tier2NASAPI
    {
        /// <summary>
        /// Holds the same path as NASConfigAPI.ConfigAPI; the two are separate constants, so
        /// editing one leaves the other unchanged.
        /// </summary>
        public const string FetchTunnelsAPI = "dravanix/config/show?";
        public const string EnableTunnelAPI = "dravanix/config/connect?";
        public const string DisableTunnelAPI = "dravanix/config/disconnect?";
        public const string DeleteTunnelAPI = "dravanix/config/remove?";
        public const string AddTunnelAPI = "dravanix/config/add?";
        public const string EditTunnelAPI = "dravanix/config/modify?";
        public const string VyprVPNServersAPI = "dravanix/provider/goldenfrog?";
        public const string OpenVPNFileUploadAPI = "dravanix/config/check?";
        public const string OpenVPNClientProfileAPI = "/dravanix/config/import?";
        public const string VyprVPNLatencyAPI = "/dravanix/misc/ping?";
        public const string VirtualAccountAPI = "/dravanix/connection/temporary?";
        public const string GetAllInterfacesAPI = "/dravanix/misc/nic?";
        public const string DownloadOpenVPNFileAPI = "/dravanix/config/download?";

        public const string ParamSessionID = "sid";
        /// <summary>
        /// ParamType and ParamVPNType share the key type, and ParamIPAddress and ParamVyprVPNHost
        /// share host; each pair is a single key on the wire.
        /// </summary>
        public const string ParamType = "type";
        public const string ParamIndex = "index";
        public const string ParamVPNType = "type";
        public const string ParamName = "name";
        public const string ParamUsername = "user";
        public const string ParamPassword = "pass";
        public const string ParamIPAddress = "host";
        public const string ParamAuthentication = "auth";
        public const string ParamEncryption = "enc";
        public const string ParamIsShareable = "share";
        public const string ParamCanReconnect = "reconnect";
        public const string ParamUseDefaultGateway = "gateway";
        public const string ParamMaskLength = "mask";
        public const string ParamPreSharedKey = "psk";
        public const string ParamVyprVPNUsername = "username";
        public const string ParamVyprVPNPassword = "password";
        public const string ParamVyprVPNCa = "ca";
        public const string ParamVyprVPNCert = "cert";
        public const string ParamVyprVPNCrlVerify = "crl_verify";
        public const string ParamVyprVPNKey = "key";
        public const string ParamVyprVPNTls_Auth = "tls_auth";
        public const string ParamVyprVPNHost = "host";
        public const string ParamOpenVPNFile = "ovpn";
        public const string ParamMetadata = "metadata";
        public const string ParamMACAddress = "mac";
        public const string ParamDeviceName = "device";
        public const string ParamNAT = "nat";
        public const string ParamEnable = "enable";
        public const string ParamEnableDns = "enable_dns";
        public const string ParamPort = "port";
    }


    public struct NASConfigAPI
    {
        public const string GetDRAVANIXPrivilegeAPI = "dravanix/privilege/get?";
        public const string SetDRAVANIXPrivilegeAPI = "dravanix/privilege/set?";
        public const string ConfigAPI = "dravanix/config/show?";
        public const string SessionIdParam = "sid";
        public const string TypeParam = "type";
        public const string UserParam = "user[]";
        /// <summary>
        /// A format string for the user[] value: string.Format(UserValue, "admin") gives admin|23,
        /// with the suffix kept literally.
        /// </summary>
        public const string UserValue = "{0}|23";
    }

    public struct IPToCountryAPI
    {
        /// <summary>
        /// Both bases end in a slash, so the relative paths below, which start without one, join
        /// with a single slash.
        /// </summary>
        public const string BaseURI = "https://core.api.myqnapcloud.com/";
        public const string BaseURICN = "https://core.api.myqnapcloud.cn/";
        /// <summary>
        /// Same path as ZENRATECCloudDeviceAPI.RefreshTokenAPI but without the leading slash,
        /// matching this base.
        /// </summary>
        public const string oauthTokenAPI = "oauth/token";
        /// <summary>
        /// Unlike the NAS paths, this one has no trailing '?', so query text needs its own
        /// separator.
        /// </summary>
        public const string RequestURI = "v1.1/utility/geo/search";
    }
}
