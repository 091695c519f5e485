namespace DRAVANIX.Protocol
{
    /// <summary>
    /// The "error" codes of the NAS's VPN-client API replies (the table in
    /// Tier2CommunicationManager.FetchErrorMessageForErrorCode).
    /// </summary>
    public enum CommonV1ResponseCodes
    {
        Success = 0,
        /// <summary>
        /// "incorrect client config": the uploaded OpenVPN configuration was refused.
        /// </summary>
        OpenVPN_Process_Or_Configuration = 23
    }
}
