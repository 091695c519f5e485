namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// Second-hop VPN protocols as EnumsHelper converts them from and to the NAS's protocol codes.
    /// </summary>
    public enum VPNType
    {
        OPENVPN,
        SOFTETHER_L2TP_IPSEC,
        SOFTETHER_OPENVPN,
        SSTP
    }

    /// <summary>
    /// Second-hop VPN encryptions as EnumsHelper converts them from the NAS's codes.
    /// </summary>
    public enum VPNEncType
    {
        AES128,
        AES192,
        AES256
    }

    /// <summary>
    /// Second-hop VPN authentications as EnumsHelper converts them from the NAS's codes.
    /// </summary>
    public enum VPNAuthType
    {
        USERNAME,
        USERNAMECERTIFICATE
    }

    /// <summary>
    /// Error codes the NAS's tunnel API returns with an OK HTTP status.
    /// </summary>
    public enum ErrorCodes
    {
        HTTP_ERROR_OK_DUPLICATE_TUNNELS = 6,
        HTTP_ERROR_OK_SESSION_ID_TIMEOUT = 39
    }
}
