namespace DRAVANIX.Client.Services.Entities
{
    using System.Xml.Serialization;

    /// <summary>
    /// Represents enry of get security question Response
    /// </summary>
    [XmlRoot(ElementName = "QDocRoot")]
    public class SecurityQuestionResponseEntity
    {
        /// <summary>
        /// Gets or sets the security question no.
        /// </summary>
        /// <value>
        /// The security question no.
        /// </value>
        [XmlElement(ElementName = "security_question_no")]
        public string SecurityQuestionNo { get; set; }

        /// <summary>
        /// Gets or sets the system question text.
        /// </summary>
        /// <value>
        /// The system question text.
        /// </value>
        [XmlElement(ElementName = "system_question_text")]
        public string SystemQuestionText { get; set; }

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
