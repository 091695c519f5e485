using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// Represents entry of Email Emergency Response
    /// </summary>
    [XmlRoot(ElementName = "QDocRoot")]
    public class EmergencyEmailResponseEntity
    {
        /// <summary>
        /// Gets or sets the send result.
        /// </summary>
        /// <value>
        /// The send result.
        /// </value>
        [XmlElement(ElementName = "send_result")]
        public string SendResult { get; set; }

        /// <summary>
        /// Gets or sets the emergency try limit.
        /// </summary>
        /// <value>
        /// The emergency try limit.
        /// </value>
        [XmlElement(ElementName = "emergency_try_limit")]
        public string EmergencyTryLimit { get; set; }

        /// <summary>
        /// Gets or sets the emergency try count.
        /// </summary>
        /// <value>
        /// The emergency try count.
        /// </value>
        [XmlElement(ElementName = "emergency_try_count")]
        public string EmergencyTryCount { get; set; }
    }
}
