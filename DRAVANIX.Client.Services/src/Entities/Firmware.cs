/*
 * Maps a firmware XML element to five string fields for version, number, build, patch and build
 * time; it shares its shape with the reply-specific firmware types but is a separate class.
 */
using System;
using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    [XmlRoot(ElementName = "firmware")]
	public class Firmware
	{
        [XmlElement(ElementName = "version")]
        public string Version { get; set; }
        [XmlElement(ElementName = "number")]
        public string Number { get; set; }
        [XmlElement(ElementName = "build")]
        public string Build { get; set; }
        [XmlElement(ElementName = "patch")]
        public string Patch { get; set; }
        [XmlElement(ElementName = "buildTime")]
        public string BuildTime { get; set; }
    }
}
