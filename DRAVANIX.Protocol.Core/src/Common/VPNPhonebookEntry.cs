using DRAVANIX.Protocol.Core.Constants;

namespace DRAVANIX.Protocol.Core.Common
{
    /// <summary>
    /// The values a RAS phonebook entry is created from before it is dialed.
    /// </summary>
    public class VPNPhonebookEntry
    {
        public string PhoneBookpath { get; set; }

        /// <summary>
        /// Overwritten with the fixed entry name when the entry is written to the phonebook.
        /// </summary>
        public string EntryName { get; set; }

        /// <summary>
        /// The server's address or host name.
        /// </summary>
        public string PhoneNumber { get; set; }

        public string DeviceName { get; set; }

        public VPNProtocol VPNProtocol { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public EncryptionLevel EncryptionType { get; set; }

        /// <summary>
        /// Stored with the entry for L2TP only.
        /// </summary>
        public string PreSharedKey { get; set; }

        /// <summary>
        /// True sends all traffic through the tunnel (the remote default gateway).
        /// </summary>
        public bool GatewayRedirect { get; set; }
    }
}
