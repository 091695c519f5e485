/*
 * Describes the QDocRoot XML reply listing NAS devices found nearby, read by XmlSerializer into
 * SurroundingNASDiscoveryResponse. Besides model, firmware and logo blocks like those in the
 * service-status reply, func nests ownContent, which holds a count and a list of nas entries. Each
 * value stays a string, and omitted elements leave null properties.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// Has the same members as Model_QVNPNServiceEnabledResponse but is a separate type, so objects
    /// of the two are not interchangeable.
    /// </summary>
    [XmlRoot(ElementName="model")]
    public class Model_SurroundingNASDiscovery {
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
    /// Holds the firmware fields of the replying device, separate from the per-device version and
    /// build carried in each nas entry.
    /// </summary>
    [XmlRoot(ElementName="firmware")]
    public class Firmware_SurroundingNASDiscovery {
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
    /// Two logo strings, declared again for this reply.
    /// </summary>
    [XmlRoot(ElementName="customLogo")]
    public class CustomLogo_SurroundingNASDiscovery {
        [XmlElement(ElementName="customFrontLogo")]
        public string CustomFrontLogo { get; set; }
        [XmlElement(ElementName="customLoginLogo")]
        public string CustomLoginLogo { get; set; }
    }

    /// <summary>
    /// Port and APort are strings, so any numeric use needs parsing: "8080" parses to 8080, but an
    /// empty tag gives an empty string that fails that parse.
    /// </summary>
    [XmlRoot(ElementName="nas")]
    public class Nas_SurroundingNASDiscovery {
        [XmlElement(ElementName="name")]
        public string Name { get; set; }
        [XmlElement(ElementName="ip")]
        public string Ip { get; set; }
        [XmlElement(ElementName="port")]
        public string Port { get; set; }
        [XmlElement(ElementName="aType")]
        public string AType { get; set; }
        [XmlElement(ElementName="aPort")]
        public string APort { get; set; }
        [XmlElement(ElementName="modelName")]
        public string ModelName { get; set; }
        [XmlElement(ElementName="displayModelName")]
        public string DisplayModelName { get; set; }
        [XmlElement(ElementName="version")]
        public string Version { get; set; }
        [XmlElement(ElementName="build")]
        public string Build { get; set; }
        [XmlElement(ElementName="serialNum")]
        public string SerialNum { get; set; }
        [XmlElement(ElementName="myCloudHostName")]
        public string MyCloudHostName { get; set; }
        [XmlElement(ElementName="myCloudNasDomainNameServer")]
        public string MyCloudNasDomainNameServer { get; set; }
    }

    /// <summary>
    /// NasTotal is text, and nothing here ties it to the list length; callers that need the count
    /// of entries actually read can use the list's Count.
    /// </summary>
    [XmlRoot(ElementName="ownContent")]
    public class OwnContent_SurroundingNASDiscovery {
        [XmlElement(ElementName="nasTotal")]
        public string NasTotal { get; set; }
        /// <summary>
        /// XmlElement on a list means repeated nas tags sit directly under ownContent with no
        /// wrapper, and each nas tag adds one entry in document order.
        /// </summary>
        [XmlElement(ElementName="nas")]
        public List<Nas_SurroundingNASDiscovery> Nas { get; set; }
    }

    /// <summary>
    /// The device list is reached only through Func.OwnContent.Nas, so each link may be null when
    /// the reply leaves an element out.
    /// </summary>
    [XmlRoot(ElementName="func")]
    public class Func_SurroundingNASDiscovery {
        [XmlElement(ElementName="name")]
        public string Name { get; set; }
        [XmlElement(ElementName="ownContent")]
        public OwnContent_SurroundingNASDiscovery OwnContent { get; set; }
    }

    [XmlRoot(ElementName="QDocRoot")]
    public class SurroundingNASDiscoveryResponse {
        [XmlElement(ElementName="authPassed")]
        public string AuthPassed { get; set; }
        [XmlElement(ElementName="model")]
        public Model_SurroundingNASDiscovery Model { get; set; }
        [XmlElement(ElementName="firmware")]
        public Firmware_SurroundingNASDiscovery Firmware { get; set; }
        [XmlElement(ElementName="sp")]
        public string Sp { get; set; }
        [XmlElement(ElementName="rfs_bits")]
        public string Rfs_bits { get; set; }
        [XmlElement(ElementName="specVersion")]
        public string SpecVersion { get; set; }
        [XmlElement(ElementName="hostname")]
        public string Hostname { get; set; }
        [XmlElement(ElementName="DemoSiteSuppurt")]
        public string DemoSiteSuppurt { get; set; }
        [XmlElement(ElementName="customLogo")]
        public CustomLogo_SurroundingNASDiscovery CustomLogo { get; set; }
        [XmlElement(ElementName="func")]
        public Func_SurroundingNASDiscovery Func { get; set; }
        /// <summary>
        /// sleepSupport exists in this root but not in DRAVANIXServiceEnabledStatusResponse, so the
        /// two replies are not read through one type.
        /// </summary>
        [XmlElement(ElementName="sleepSupport")]
        public string SleepSupport { get; set; }
        [XmlAttribute(AttributeName="version")]
        public string Version { get; set; }
    }
}
