/*
 * Plain VPN server settings: integer authentication and encryption codes, an enabled flag, a
 * server type and a pre-shared key.
 */
namespace DRAVANIX.Client.Model
{
    public class NASConfigModel
    {
        public int Authentication { get; set; }
        public int Encryption { get; set; }

        public bool ServerEnabled { get; set; }

        public int VPNServerType { get; set; }

        public string PreSharedKey { get; set; }
    }
}
