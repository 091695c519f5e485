/*
 * Shapes JSON replies for one OpenVPN client record and for a latency table, each wrapped with an
 * error code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRAVANIX.Client.Services.Entities
{
    public class OpenVPNClientData
    {
        /// <summary>
        /// Unlike Datum, every value-type field here is non-nullable, so a missing key reads as 0
        /// or false and cannot be told apart from a real 0 or false, and a JSON null throws.
        /// </summary>
        public bool auth_user_pass { get; set; }
        public bool compress { get; set; }
        public string country_code { get; set; }
        public bool custom_mask { get; set; }
        public bool enable { get; set; }
        public int enc { get; set; }
        public bool gateway { get; set; }
        public int index { get; set; }
        public int last_error { get; set; }
        public string local_ip { get; set; }
        public int mask { get; set; }
        public string pass { get; set; }
        public int port { get; set; }
        public string profile { get; set; }
        public string proto { get; set; }
        public string real_ip { get; set; }
        public bool reconnect { get; set; }
        public int rx { get; set; }
        public string server_ip { get; set; }
        public bool share { get; set; }
        public int status { get; set; }
        public int tx { get; set; }
        public int type { get; set; }
        public int uptime { get; set; }
        public string user { get; set; }
        public string metadata { get; set; }
        public string vendor { get; set; }
    }
    public class OpenVPNClientResponseEntity
    {
       public OpenVPNClientData data { get; set; }
       public int error { get; set; }
    }

    public class VyprVPNLatency
    {
        /// <summary>
        /// All latency keys land in fields because the class has no named members, so keys found at
        /// run time are kept without declaring them.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> fields { get; set; }
    }
    public class VyprVPNLatencyResponseEntity
    {
        public VyprVPNLatency data { get; set; }
        public int error { get; set; }
    }
}
