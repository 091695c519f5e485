/*
 * Plain VPN service settings: an enabled flag, authentication and encryption indexes, a type, a
 * pre-shared key, compression and gateway flags, and a port.
 */
namespace DRAVANIX.Client.Model
{
    public class VPNServiceSettings
    {
        public bool IsEnabled { get; set; }
        public int AuthIndex { get; set; }
        public int EncryptIndex { get; set; }
        public int VPNType { get; set; }
        public string PSK { get; set; }
        public bool CompressFlag { get; set; }
        public bool SetGateway { get; set; }
        public int VPNPort { get; set; }
    }
}
