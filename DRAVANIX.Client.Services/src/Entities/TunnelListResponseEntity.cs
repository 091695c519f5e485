/*
 * Shapes JSON replies for OpenVPN settings and for tunnel listing, action, connection and
 * deletion. List and action replies share Tier2Tunnel, one as a list and one as a single record,
 * each beside an error code; the connection reply wraps a tunnel under a Tier2Tunnel key with no
 * error code.
 */
using System.Collections.Generic;

namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// Five string fields under the files key of the settings data, held as given with no parsing
    /// here.
    /// </summary>
    public class Files
    {
        public string ca { get; set; }
        public string cert { get; set; }
        public string crl_verify { get; set; }
        public string key { get; set; }
        public string tls_auth { get; set; }
    }

    public class Data
    {
        public bool auth_user_pass { get; set; }
        public bool compress { get; set; }
        public Files files { get; set; }
        public int port { get; set; }
        public string proto { get; set; }
        public string server_ip { get; set; }
    }

    public class OpenVPNSettingsResponseEntity
    {
        public Data data { get; set; }
        public int error { get; set; }
    }

    /// <summary>
    /// Every field is a string, even ones such as port, status or uptime that the other tunnel
    /// types hold as numbers, so callers parse them and must allow for empty text.
    /// </summary>
    public class Tier2Tunnel
    {
        public string auth { get; set; }
        public string country_code { get; set; }
        public string custom_mask { get; set; }
        public string enable { get; set; }
        public string enc { get; set; }
        public string gateway { get; set; }
        public string index { get; set; }
        public string last_error { get; set; }
        public string local_ip { get; set; }
        public string mask { get; set; }
        public string metadata { get; set; }
        public string pass { get; set; }
        public string profile { get; set; }
        public string psk { get; set; }
        public string real_ip { get; set; }
        public string reconnect { get; set; }
        public string rx_total { get; set; }
        public string server_ip { get; set; }
        public string share { get; set; }
        public string status { get; set; }
        public string tx_total { get; set; }
        public string type { get; set; }
        public string uptime { get; set; }
        public string user { get; set; }
        public string vendor { get; set; }
        public string dns_server { get; set; }
        public string port { get; set; }
    }

    public class TunnelsResponseEntity
    {
        public List<Tier2Tunnel> data { get; set; }
        public int error { get; set; }
    }

    public class TunnelActionResponseEntity
    {
        public Tier2Tunnel data { get; set; }
        public int error { get; set; }
    }

    public class TunnelConnectionResponseEntity
    {
        public Tier2Tunnel Tier2Tunnel { get; set; }
    }

    /// <summary>
    /// Carries only the error code; the type has no member for data, so any data in the reply is
    /// not read into it.
    /// </summary>
    public class TunnelDeletionResponse
    {
        public int error { get; set; }
    }
}
