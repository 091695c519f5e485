/*
 * Shapes a JSON reply listing network interfaces and gateway entries under data, with error and
 * total values beside it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRAVANIX.Client.Services.Entities
{
    public class GwInfo
    {
        public int ifindex { get; set; }
        public string ifname { get; set; }
        public string display_name { get; set; }
        public string interface_type { get; set; }
        public int metric { get; set; }
    }

    public class Interface
    {
        public int ifindex { get; set; }
        public string ifname { get; set; }
        public string display_name { get; set; }
        public string interface_type { get; set; }
        /// <summary>
        /// Nullable fields take null when the key is absent or null, while ifindex above defaults
        /// to 0 when it is missing.
        /// </summary>
        public int? index { get; set; }
        public string metadata { get; set; }
        public string name { get; set; }
        public int? qts_port { get; set; }
        public int? type { get; set; }
        public string vendor { get; set; }
    }

    public class Tier2InterfacesResponseEntityData
    {
        public IList<GwInfo> gwInfo { get; set; }
        /// <summary>
        /// JsonProperty maps the JSON key interface onto interfaceList, since interface is a
        /// reserved word in C# and cannot be a plain member name.
        /// </summary>
        [JsonProperty(PropertyName ="interface")]
        public IList<Interface> interfaceList { get; set; }
    }

    public class Tier2InterfacesResponseEntity
    {
        public Tier2InterfacesResponseEntityData data { get; set; }
        public int error { get; set; }
        public int total { get; set; }
    }
}
