/*
 * Describes the XML reply rooted at QDocRoot that XmlSerializer turns into a
 * DRAVANIXServiceEnabledStatusResponse object graph. The root class holds flat string fields plus
 * nested model, firmware, customLogo and func objects, and func in turn nests ownContent, one
 * qItem and that item's attr block. XmlRoot only counts on the type handed to the serializer; for
 * the nested types the XmlElement on the parent property fixes the tag. Each leaf is a string, so
 * callers parse numbers and flags themselves, and any element the reply omits leaves its property
 * null.
 */
using System;
using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// Has the same members as Model_SurroundingNASDiscovery but is a separate type, so objects
    /// from the two replies cannot be passed between them without copying the fields.
    /// </summary>
    [XmlRoot(ElementName="model")]
    public class Model_QVNPNServiceEnabledResponse {
        [XmlElement(ElementName="modelName")]
        public string ModelName { get; set; }
        [XmlElement(ElementName="internalModelName")]
        public string InternalModelName { get; set; }
        [XmlElement(ElementName="platform")]
        public string Platform { get; set; }
        [XmlElement(ElementName="platform_ex")]
        public string Platform_ex { get; set; }
        [XmlElement(ElementName="customModelName")]
        public string CustomModelName { get; set; }
        [XmlElement(ElementName="displayModelName")]
        public string DisplayModelName { get; set; }
        [XmlElement(ElementName="sas_model")]
        public string Sas_model { get; set; }
        [XmlElement(ElementName="storage_v2")]
        public string Storage_v2 { get; set; }
        [XmlElement(ElementName="encryptfsSupported")]
        public string EncryptfsSupported { get; set; }
    }

    /// <summary>
    /// Version, number, build and patch arrive as separate strings, so comparing builds means
    /// parsing them rather than comparing text, where "10" sorts before "9".
    /// </summary>
    [XmlRoot(ElementName="firmware")]
    public class Firmware_QVNPNServiceEnabledResponse {
        [XmlElement(ElementName="version")]
        public string Version { get; set; }
        [XmlElement(ElementName="number")]
        public string Number { get; set; }
        [XmlElement(ElementName="build")]
        public string Build { get; set; }
        [XmlElement(ElementName="patch")]
        public string Patch { get; set; }
        [XmlElement(ElementName="buildTime")]
        public string BuildTime { get; set; }
    }

    /// <summary>
    /// Has the same two logo fields as CustomLogo, but is declared as its own type so the root
    /// property can carry it.
    /// </summary>
    [XmlRoot(ElementName="customLogo")]
    public class CustomLogo_QVNPNServiceEnabledResponse {
        [XmlElement(ElementName="customFrontLogo")]
        public string CustomFrontLogo { get; set; }
        [XmlElement(ElementName="customLoginLogo")]
        public string CustomLoginLogo { get; set; }
    }

    /// <summary>
    /// Each ElementName must equal the tag exactly, because XmlSerializer matches names
    /// case-sensitively; the tags mix camelCase and underscores, so force_visible would be missed
    /// if it were written as forceVisible.
    /// </summary>
    [XmlRoot(ElementName="attr")]
    public class Attr {
        [XmlElement(ElementName="displayName")]
        public string DisplayName { get; set; }
        [XmlElement(ElementName="QPKGFile")]
        public string QPKGFile { get; set; }
        [XmlElement(ElementName="date")]
        public string Date { get; set; }
        [XmlElement(ElementName="version")]
        public string Version { get; set; }
        [XmlElement(ElementName="installPath")]
        public string InstallPath { get; set; }
        [XmlElement(ElementName="configPath")]
        public string ConfigPath { get; set; }
        [XmlElement(ElementName="shell")]
        public string Shell { get; set; }
        [XmlElement(ElementName="enable")]
        public string Enable { get; set; }
        [XmlElement(ElementName="installed")]
        public string Installed { get; set; }
        /// <summary>
        /// Ports arrive as text, so a caller turning ServPort, WebPort, WebServerPort or SslPort
        /// into a number must handle empty or non-numeric values.
        /// </summary>
        [XmlElement(ElementName="servPort")]
        public string ServPort { get; set; }
        [XmlElement(ElementName="webPort")]
        public string WebPort { get; set; }
        [XmlElement(ElementName="webUI")]
        public string WebUI { get; set; }
        [XmlElement(ElementName="provider")]
        public string Provider { get; set; }
        [XmlElement(ElementName="author")]
        public string Author { get; set; }
        [XmlElement(ElementName="visible")]
        public string Visible { get; set; }
        [XmlElement(ElementName="force_visible")]
        public string Force_visible { get; set; }
        [XmlElement(ElementName="task_info")]
        public string Task_info { get; set; }
        [XmlElement(ElementName="sysApp")]
        public string SysApp { get; set; }
        [XmlElement(ElementName="desktop")]
        public string Desktop { get; set; }
        [XmlElement(ElementName="winW")]
        public string WinW { get; set; }
        [XmlElement(ElementName="winH")]
        public string WinH { get; set; }
        [XmlElement(ElementName="winminW")]
        public string WinminW { get; set; }
        [XmlElement(ElementName="winminH")]
        public string WinminH { get; set; }
        [XmlElement(ElementName="winmaxW")]
        public string WinmaxW { get; set; }
        [XmlElement(ElementName="winmaxH")]
        public string WinmaxH { get; set; }
        [XmlElement(ElementName="class")]
        public string Class { get; set; }
        [XmlElement(ElementName="store")]
        public string Store { get; set; }
        [XmlElement(ElementName="status")]
        public string Status { get; set; }
        [XmlElement(ElementName="webServerPort")]
        public string WebServerPort { get; set; }
        [XmlElement(ElementName="webServerEnable")]
        public string WebServerEnable { get; set; }
        [XmlElement(ElementName="sslEnable")]
        public string SslEnable { get; set; }
        [XmlElement(ElementName="sslPort")]
        public string SslPort { get; set; }
        [XmlElement(ElementName="userDataPath")]
        public string UserDataPath { get; set; }
        [XmlElement(ElementName="openIn")]
        public string OpenIn { get; set; }
        [XmlElement(ElementName="addOn")]
        public string AddOn { get; set; }
        [XmlElement(ElementName="boot_run_status")]
        public string Boot_run_status { get; set; }
        [XmlElement(ElementName="needConfiguration")]
        public string NeedConfiguration { get; set; }
        [XmlElement(ElementName="fw_ver_max")]
        public string Fw_ver_max { get; set; }
        [XmlElement(ElementName="fw_ver_min")]
        public string Fw_ver_min { get; set; }
        [XmlElement(ElementName="have_to_update")]
        public string Have_to_update { get; set; }
    }


    /// <summary>
    /// Pairs an item name with its attr block; a missing attr element leaves Attr null, so callers
    /// check it before reading its fields.
    /// </summary>
    [XmlRoot(ElementName="qItem")]
    public class QItem {
        [XmlElement(ElementName="name")]
        public string Name { get; set; }
        [XmlElement(ElementName="attr")]
        public Attr Attr { get; set; }
    }

    /// <summary>
    /// The property is a single QItem rather than a list, so only one qItem is modelled under
    /// ownContent, unlike the nas list in the discovery reply.
    /// </summary>
    [XmlRoot(ElementName="ownContent")]
    public class OwnContent_QVNPNServiceEnabledResponse {
        [XmlElement(ElementName="qItem")]
        public QItem QItem { get; set; }
    }

    [XmlRoot(ElementName="func")]
    public class Func_QVNPNServiceEnabledResponse {
        [XmlElement(ElementName="name")]
        public string Name { get; set; }
        [XmlElement(ElementName="ownContent")]
        public OwnContent_QVNPNServiceEnabledResponse OwnContent { get; set; }
    }

    /// <summary>
    /// The version attribute on QDocRoot lands in Version, while AuthPassed and the other flags
    /// stay as the server's text.
    /// </summary>
    [XmlRoot(ElementName="QDocRoot")]
    public class DRAVANIXServiceEnabledStatusResponse {
        [XmlElement(ElementName="authPassed")]
        public string AuthPassed { get; set; }
        [XmlElement(ElementName="model")]
        public Model_QVNPNServiceEnabledResponse Model { get; set; }
        [XmlElement(ElementName="firmware")]
        public Firmware_QVNPNServiceEnabledResponse Firmware { get; set; }
        [XmlElement(ElementName="sp")]
        public string Sp { get; set; }
        [XmlElement(ElementName="rfs_bits")]
        public string Rfs_bits { get; set; }
        [XmlElement(ElementName="specVersion")]
        public string SpecVersion { get; set; }
        [XmlElement(ElementName="hostname")]
        public string Hostname { get; set; }
        /// <summary>
        /// The ElementName string must match the tag the server sends letter for letter; changing
        /// it, even to another spelling, makes this property stay null.
        /// </summary>
        [XmlElement(ElementName="DemoSiteSuppurt")]
        public string DemoSiteSuppurt { get; set; }
        [XmlElement(ElementName="customLogo")]
        public CustomLogo_QVNPNServiceEnabledResponse CustomLogo { get; set; }
        [XmlElement(ElementName="func")]
        public Func_QVNPNServiceEnabledResponse Func { get; set; }
        [XmlElement(ElementName="QNAPDDNS")]
        public string QNAPDDNS { get; set; }
        [XmlElement(ElementName="UPNPC")]
        public string UPNPC { get; set; }
        /// <summary>
        /// XmlAttribute reads version from the QDocRoot start tag itself, not from a child element.
        /// </summary>
        [XmlAttribute(AttributeName="version")]
        public string Version { get; set; }
    }
}
