using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// Model node of Authentication Response
    /// </summary>
    [XmlRoot(ElementName = "model")]
    public class AuthenticateModel
    {
        /// <summary>
        /// Gets or sets the name of the model.
        /// </summary>
        /// <value>
        /// The name of the model.
        /// </value>
        [XmlElement(ElementName = "modelName")]
        public string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the name of the internal model.
        /// </summary>
        /// <value>
        /// The name of the internal model.
        /// </value>
        [XmlElement(ElementName = "internalModelName")]
        public string InternalModelName { get; set; }

        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        /// <value>
        /// The platform.
        /// </value>
        [XmlElement(ElementName = "platform")]
        public string Platform { get; set; }

        /// <summary>
        /// Gets or sets the platform ex.
        /// </summary>
        /// <value>
        /// The platform ex.
        /// </value>
        [XmlElement(ElementName = "platform_ex")]
        public string Platform_ex { get; set; }

        /// <summary>
        /// Gets or sets the name of the custom model.
        /// </summary>
        /// <value>
        /// The name of the custom model.
        /// </value>
        [XmlElement(ElementName = "customModelName")]
        public string CustomModelName { get; set; }

        /// <summary>
        /// Gets or sets the name of the display model.
        /// </summary>
        /// <value>
        /// The name of the display model.
        /// </value>
        [XmlElement(ElementName = "displayModelName")]
        public string DisplayModelName { get; set; }

        /// <summary>
        /// Gets or sets the sas_model.
        /// </summary>
        /// <value>
        /// The sas_model.
        /// </value>
        [XmlElement(ElementName = "sas_model")]
        public string Sas_model { get; set; }

        /// <summary>
        /// Gets or sets the storage_v2.
        /// </summary>
        /// <value>
        /// The storage_v2.
        /// </value>
        [XmlElement(ElementName = "storage_v2")]
        public string Storage_v2 { get; set; }

        /// <summary>
        /// Gets or sets the encryptfs supported.
        /// </summary>
        /// <value>
        /// The encryptfs supported.
        /// </value>
        [XmlElement(ElementName = "encryptfsSupported")]
        public string EncryptfsSupported { get; set; }
    }

    /// <summary>
    /// Response Entity of Authentication
    /// </summary>
    [XmlRoot(ElementName = "QDocRoot")]
    public class AuthenticationResponseEntity
    {
        /// <summary>
        /// Gets or sets the qtoken.
        /// </summary>
        /// <value>
        /// The qtoken.
        /// </value>
        [XmlElement(ElementName = "qtoken")]
        public string Qtoken { get; set; }

        /// <summary>
        /// Gets or sets the authentication passed.
        /// </summary>
        /// <value>
        /// The authentication passed.
        /// </value>
        [XmlElement(ElementName = "authPassed")]
        public string AuthPassed { get; set; }

        /// <summary>
        /// Gets or sets the authentication sid.
        /// </summary>
        /// <value>
        /// The authentication sid.
        /// </value>
        [XmlElement(ElementName = "authSid")]
        public string AuthSid { get; set; }

        /// <summary>
        /// Gets or sets the is admin.
        /// </summary>
        /// <value>
        /// The is admin.
        /// </value>
        [XmlElement(ElementName = "isAdmin")]
        public string IsAdmin { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the is booting.
        /// </summary>
        /// <value>
        /// The is booting.
        /// </value>
        [XmlElement(ElementName = "is_booting")]
        public string Is_booting { get; set; }

        /// <summary>
        /// Gets or sets the media ready.
        /// </summary>
        /// <value>
        /// The media ready.
        /// </value>
        [XmlElement(ElementName = "mediaReady")]
        public string MediaReady { get; set; }

        /// <summary>
        /// Gets or sets the error value.
        /// </summary>
        /// <value>
        /// The error value.
        /// </value>
        [XmlElement(ElementName = "errorValue")]
        public string ErrorValue { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        [XmlElement(ElementName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        [XmlElement(ElementName = "content")]
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        [XmlElement(ElementName = "model")]
        public AuthenticateModel Model { get; set; }

        /// <summary>
        /// Gets or sets the need2 sv.
        /// </summary>
        /// <value>
        /// The need2 sv.
        /// </value>
        [XmlElement(ElementName = "need_2sv")]
        public string Need2SV { get; set; }

        /// <summary>
        /// Gets or sets the lost phone.
        /// </summary>
        /// <value>
        /// The lost phone.
        /// </value>
        [XmlElement(ElementName = "lost_phone")]
        public string LostPhone { get; set; }

        /// <summary>
        /// Gets or sets the emergency try count.
        /// </summary>
        /// <value>
        /// The emergency try count.
        /// </value>
        [XmlElement(ElementName = "emergency_try_count")]
        public string EmergencyTryCount { get; set; }

        /// <summary>
        /// Gets or sets the emergency try limit.
        /// </summary>
        /// <value>
        /// The emergency try limit.
        /// </value>
        [XmlElement(ElementName = "emergency_try_limit")]
        public string EmergencyTryLimit { get; set; }
    }
}
