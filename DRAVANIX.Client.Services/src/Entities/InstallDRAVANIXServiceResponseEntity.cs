namespace DRAVANIX.Client.Services.Entities
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Response of Model node
    /// </summary>
    [XmlRoot(ElementName = "model")]
    public class Model_InstallDRAVANIXServiceResponse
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
    /// Response of Firmware node
    /// </summary>
    [XmlRoot(ElementName = "firmware")]
    public class Firmware_InstallDRAVANIXServiceResponse
    {
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [XmlElement(ElementName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        [XmlElement(ElementName = "number")]
        public string Number { get; set; }

        /// <summary>
        /// Gets or sets the build.
        /// </summary>
        /// <value>
        /// The build.
        /// </value>
        [XmlElement(ElementName = "build")]
        public string Build { get; set; }

        /// <summary>
        /// Gets or sets the patch.
        /// </summary>
        /// <value>
        /// The patch.
        /// </value>
        [XmlElement(ElementName = "patch")]
        public string Patch { get; set; }

        /// <summary>
        /// Gets or sets the build time.
        /// </summary>
        /// <value>
        /// The build time.
        /// </value>
        [XmlElement(ElementName = "buildTime")]
        public string BuildTime { get; set; }
    }

    /// <summary>
    /// Response of CustomLogo node
    /// </summary>
    [XmlRoot(ElementName = "customLogo")]
    public class CustomLogo_InstallDRAVANIXServiceResponse
    {
        /// <summary>
        /// Gets or sets the custom front logo.
        /// </summary>
        /// <value>
        /// The custom front logo.
        /// </value>
        [XmlElement(ElementName = "customFrontLogo")]
        public string CustomFrontLogo { get; set; }

        /// <summary>
        /// Gets or sets the custom login logo.
        /// </summary>
        /// <value>
        /// The custom login logo.
        /// </value>
        [XmlElement(ElementName = "customLoginLogo")]
        public string CustomLoginLogo { get; set; }
    }

    /// <summary>
    /// Represents entry of InstallDRAVANIXServiceResponse
    /// </summary>
    [XmlRoot(ElementName = "QDocRoot")]
    public class InstallDRAVANIXServiceResponse
    {
        /// <summary>
        /// Gets or sets the authentication passed.
        /// </summary>
        /// <value>
        /// The authentication passed.
        /// </value>
        [XmlElement(ElementName = "authPassed")]
        public string AuthPassed { get; set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        [XmlElement(ElementName = "model")]
        public Model_InstallDRAVANIXServiceResponse Model { get; set; }

        /// <summary>
        /// Gets or sets the firmware.
        /// </summary>
        /// <value>
        /// The firmware.
        /// </value>
        [XmlElement(ElementName = "firmware")]
        public Firmware_InstallDRAVANIXServiceResponse Firmware { get; set; }

        /// <summary>
        /// Gets or sets the sp.
        /// </summary>
        /// <value>
        /// The sp.
        /// </value>
        [XmlElement(ElementName = "sp")]
        public string Sp { get; set; }

        /// <summary>
        /// Gets or sets the rfs_bits.
        /// </summary>
        /// <value>
        /// The rfs_bits.
        /// </value>
        [XmlElement(ElementName = "rfs_bits")]
        public string Rfs_bits { get; set; }

        /// <summary>
        /// Gets or sets the specification version.
        /// </summary>
        /// <value>
        /// The specification version.
        /// </value>
        [XmlElement(ElementName = "specVersion")]
        public string SpecVersion { get; set; }

        /// <summary>
        /// Gets or sets the hostname.
        /// </summary>
        /// <value>
        /// The hostname.
        /// </value>
        [XmlElement(ElementName = "hostname")]
        public string Hostname { get; set; }

        /// <summary>
        /// Gets or sets the demo site suppurt.
        /// </summary>
        /// <value>
        /// The demo site suppurt.
        /// </value>
        [XmlElement(ElementName = "DemoSiteSuppurt")]
        public string DemoSiteSuppurt { get; set; }

        /// <summary>
        /// Gets or sets the custom logo.
        /// </summary>
        /// <value>
        /// The custom logo.
        /// </value>
        [XmlElement(ElementName = "customLogo")]
        public CustomLogo_InstallDRAVANIXServiceResponse CustomLogo { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        [XmlElement(ElementName = "result")]
        public List<string> Result { get; set; }

        /// <summary>
        /// Gets or sets the QNAPDDNS.
        /// </summary>
        /// <value>
        /// The QNAPDDNS.
        /// </value>
        [XmlElement(ElementName = "QNAPDDNS")]
        public string QNAPDDNS { get; set; }

        /// <summary>
        /// Gets or sets the UPNPC.
        /// </summary>
        /// <value>
        /// The UPNPC.
        /// </value>
        [XmlElement(ElementName = "UPNPC")]
        public string UPNPC { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }
    }
}
