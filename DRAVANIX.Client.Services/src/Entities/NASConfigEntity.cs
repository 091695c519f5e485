/*
 * Shapes JSON replies for a NAS configuration list and a privilege lookup, read by Json.NET into
 * lowercase properties. NASConfigResponseEntity carries a list of Datum records plus an error
 * code; NASQVPNPrivilge carries a total, an error code and a bag of unnamed fields.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    public class Datum
    {
        /// <summary>
        /// The first fields are plain value types, so a missing key reads as 0 or false and a JSON
        /// null throws during deserialization, while the nullable fields below take null.
        /// </summary>
        public int auth { get; set; }
        public bool enable { get; set; }
        public bool enable_dns { get; set; }
        public int enc { get; set; }
        public string ip_pool { get; set; }
        public string manual_dns { get; set; }
        public int maximum { get; set; }
        public string out_eif { get; set; }
        public int type { get; set; }
        public string psk { get; set; }
        public bool? compress { get; set; }
        public bool? gateway { get; set; }
        public int? port { get; set; }
        public string proto { get; set; }
        public string country_code { get; set; }
        public bool? custom_mask { get; set; }
        public int? index { get; set; }
        public int? last_error { get; set; }
        public string local_ip { get; set; }
        public int? mask { get; set; }
        public string pass { get; set; }
        public string profile { get; set; }
        public string real_ip { get; set; }
        public bool? reconnect { get; set; }
        public int? rx { get; set; }
        public string server_ip { get; set; }
        public bool? share { get; set; }
        public int? status { get; set; }
        public int? tx { get; set; }
        public int? uptime { get; set; }
        public string user { get; set; }
        public string vendor { get; set; }
    }

    public class NASConfigResponseEntity
    {
        public List<Datum> data { get; set; }
        public int error { get; set; }
    }

    public class PrivilgeData
    {
          /// <summary>
          /// JsonExtensionData collects every key that matches no member; with no other members
          /// here, the whole data object lands in fields, keyed by its JSON names.
          /// </summary>
          [Newtonsoft.Json.JsonExtensionData]
          public Dictionary<string,object> fields { get; set; }
    }

    public class NASQVPNPrivilge
    {
        public int? total { get; set; }
        public int error { get; set; }
        public PrivilgeData data { get; set; }
    }
}
