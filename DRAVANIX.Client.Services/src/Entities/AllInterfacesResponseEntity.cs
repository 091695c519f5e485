/*
 * Reply shape with data, error and total.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DRAVANIX.Client.Services.Entities
{
    public class NASInterfaces
    {
        /// <summary>
        /// Newtonsoft collects every key of data here, since no other member is declared to match
        /// one.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> fields { get; set; }
    }

    public class AllInterfacesResponseEntity
    {
        public NASInterfaces data { get; set; }
        public int error { get; set; }
        public int total { get; set; }
    }
}
