namespace DRAVANIX.Client.Services.Entities
{
    using DRAVANIX.Client.Model;

    /// <summary>
    /// Setup Tunnel Request Entity
    /// </summary>
    public class TunnelRequestEntity
    {
        /// <summary>
        /// Gets or sets the sid.
        /// </summary>
        /// <value>
        /// The sid.
        /// </value>
        public string Sid { get; set; }

        /// <summary>
        /// Gets or sets the tunnel.
        /// </summary>
        /// <value>
        /// The tunnel.
        /// </value>
        public NASEntryModel Tunnel { get; set; }
    }
}
