/*
 * Holds the types for the QDocRoot XML reply read on logout, plus two small element types for
 * password constraints and connection info. LogoutResponseEntity keeps every child element as raw
 * text and takes the root's version attribute; absent elements stay null.
 */
using System;
using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// Four numbered constraint entries, each kept as the element's raw text with no meaning
    /// applied here.
    /// </summary>
    [XmlRoot(ElementName = "passwdConstraints")]
	public class PasswdConstraints {
        [XmlElement(ElementName = "passwdConstraint01")]
        public string PasswdConstraint01 { get; set; }
        [XmlElement(ElementName = "passwdConstraint02")]
        public string PasswdConstraint02 { get; set; }
        [XmlElement(ElementName = "passwdConstraint03")]
        public string PasswdConstraint03 { get; set; }
        [XmlElement(ElementName = "passwdConstraint04")]
        public string PasswdConstraint04 { get; set; }
    }

    /// <summary>
    /// Carries one connet_ip value; the tag and property names must stay as written to match the
    /// XML.
    /// </summary>
    [XmlRoot(ElementName = "connet_info")]
	public class Connet_info {
        [XmlElement(ElementName = "connet_ip")]
        public string Connet_ip { get; set; }
    }

    /// <summary>
    /// Each field is a string, so flags such as is_booting or mediaReady need parsing by the
    /// caller, and an empty element gives an empty string rather than null.
    /// </summary>
    [XmlRoot(ElementName = "QDocRoot")]
	public class LogoutResponseEntity {
        [XmlElement(ElementName = "doQuick")]
        public string DoQuick { get; set; }
        [XmlElement(ElementName = "is_booting")]
        public string Is_booting { get; set; }
        [XmlElement(ElementName = "mediaReady")]
        public string MediaReady { get; set; }
        [XmlElement(ElementName = "SMBFW")]
        public string SMBFW { get; set; }
        [XmlElement(ElementName = "ts")]
        public string Ts { get; set; }
        [XmlElement(ElementName = "fwNotice")]
        public string FwNotice { get; set; }
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }
        [XmlElement(ElementName = "content")]
        public string Content { get; set; }
        [XmlElement(ElementName = "psType")]
        public string PsType { get; set; }
        [XmlElement(ElementName = "standard_massage")]
        public string Standard_massage { get; set; }
        [XmlElement(ElementName = "standard_color")]
        public string Standard_color { get; set; }
        [XmlElement(ElementName = "standard_size")]
        public string Standard_size { get; set; }
        [XmlElement(ElementName = "standard_bg_style")]
        public string Standard_bg_style { get; set; }
        [XmlElement(ElementName = "showVersion")]
        public string ShowVersion { get; set; }
        [XmlElement(ElementName = "show_link")]
        public string Show_link { get; set; }
        /// <summary>
        /// Read from the version attribute on the QDocRoot start tag.
        /// </summary>
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }
    }
}
