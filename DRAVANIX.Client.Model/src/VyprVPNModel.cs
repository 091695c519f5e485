using System.Collections.Generic;

namespace DRAVANIX.Client.Model
{
    /// <summary>
    /// The VyprVPN servers a NAS offers, and the UDP port lists of their OpenVPN service.
    /// </summary>
    public class VyprVPNModel
    {
        public List<UserCountryModel> VyprVPNServers { get; set; }
        public List<List<int>> Port { get; set; }
    }
}
