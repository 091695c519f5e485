/*
 * Maps a customLogo XML element to two string properties, one per logo element; absent elements
 * stay null.
 */
using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    [XmlRoot(ElementName = "customLogo")]
	public class CustomLogo {
        [XmlElement(ElementName = "customFrontLogo")]
        public string CustomFrontLogo { get; set; }
        [XmlElement(ElementName = "customLoginLogo")]
        public string CustomLoginLogo { get; set; }
    }
}
