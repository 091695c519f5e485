namespace DRAVANIX.Client.Services.Entities
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Sub Entry of DNS Validation Respone
    /// </summary>
    public class DNSValidationData
    {
        /// <summary>
        /// check if exists 'status' key
        /// </summary>
        /// <value>
        /// The fields.
        /// </value>
        [JsonExtensionData]
        public Dictionary<string, object> fields { get; set; }
    }


    /// <summary>
    /// DNS Validation Response
    /// </summary>
    public class DNSValidationResponseEntity
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public DNSValidationData data { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public int error { get; set; }
    }
}
