/*
 * Shapes the provider server list reply: servers with names, regions and coordinates, plus an
 * openvpn section.
 */
using System.Collections.Generic;

namespace DRAVANIX.Client.Services.Entities
{
    public class VyprVPNServerListResponseEntity
    {
        /// <summary>
        /// The capital D still binds a lower-case data key, because Newtonsoft falls back to
        /// case-insensitive name matching.
        /// </summary>
        public VyprVPNServerListResponse Data { get; set; }
        public int error { get; set; }
    }

    public class VyprVPNServer
    {
        public string country_code { get; set; }
        public string hostname { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string name { get; set; }
        public string region { get; set; }
    }

    public class Openvpn
    {
        public List<List<int>> udp { get; set; }
    }

    public class VyprVPNServerListResponse
    {
        public List<VyprVPNServer> servers { get; set; }
        public Openvpn openvpn { get; set; }
    }
}
