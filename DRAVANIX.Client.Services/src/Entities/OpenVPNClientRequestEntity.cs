namespace DRAVANIX.Client.Services.Entities
{
    using DRAVANIX.Client.Model;

    /// <summary>
    /// Entry of OpenVPN Request.
    /// Up/Down Request.
    /// </summary>
    public class OpenVPNClientRequestEntity
    {
        /// <summary>
        /// Gets or sets the open VPN settings.
        /// </summary>
        /// <value>
        /// The open VPN settings.
        /// </value>
        public OpenVPNSettingsResponseEntity OpenVPNSettings { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can reconnect.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can reconnect; otherwise, <c>false</c>.
        /// </value>
        public bool CanReconnect { get; set; }

        /// <summary>
        /// Gets or sets the name of the tunnel.
        /// </summary>
        /// <value>
        /// The name of the tunnel.
        /// </value>
        public string TunnelName { get; set; }

        /// <summary>
        /// Gets or sets the tunnel metadata.
        /// </summary>
        /// <value>
        /// The tunnel metadata.
        /// </value>
        public TunnelMetadataModel TunnelMetadata { get; set; }
    }
}
