using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// Represents entry of <see cref="LoginResponseEntity"/>
    /// </summary>
    [XmlRoot(ElementName = "QDocRoot")]
    public class LoginResponseEntity
    {
        /// <summary>
        /// Gets or sets the do quick.
        /// </summary>
        /// <value>
        /// The do quick.
        /// </value>
        [XmlElement(ElementName = "doQuick")]
        public string DoQuick { get; set; }

        /// <summary>
        /// Gets or sets the is_booting.
        /// </summary>
        /// <value>
        /// The is booting.
        /// </value>
        [XmlElement(ElementName = "is_booting")]
        public string Is_booting { get; set; }

        /// <summary>
        /// Gets or sets the mediaReady.
        /// </summary>
        /// <value>
        /// The media ready.
        /// </value>
        [XmlElement(ElementName = "mediaReady")]
        public string MediaReady { get; set; }

        /// <summary>
        /// Gets or sets the SMBFW.
        /// </summary>
        /// <value>
        /// The SMBFW.
        /// </value>
        [XmlElement(ElementName = "SMBFW")]
        public string SMBFW { get; set; }

        /// <summary>
        /// Gets or sets the authentication passed.
        /// </summary>
        /// <value>
        /// The authentication passed.
        /// </value>
        [XmlElement(ElementName = "authPassed")]
        public string AuthPassed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is admin.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is admin; otherwise, <c>false</c>.
        /// </value>
        [XmlElement(ElementName = "isAdmin")]
        public string IsAdmin { get; set; }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        [XmlElement(ElementName = "user")]
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        [XmlElement(ElementName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the groupname.
        /// </summary>
        /// <value>
        /// The groupname.
        /// </value>
        [XmlElement(ElementName = "groupname")]
        public string Groupname { get; set; }

        /// <summary>
        /// Gets or sets the userid.
        /// </summary>
        /// <value>
        /// The userid.
        /// </value>
        [XmlElement(ElementName = "userid")]
        public string Userid { get; set; }

        /// <summary>
        /// Gets or sets the type of the user.
        /// </summary>
        /// <value>
        /// The type of the user.
        /// </value>
        [XmlElement(ElementName = "userType")]
        public string UserType { get; set; }

        /// <summary>
        /// Gets or sets the force_change_pw.
        /// </summary>
        /// <value>
        /// The force_change_pw
        /// </value>
        [XmlElement(ElementName = "force_change_pw")]
        public string Force_change_pw { get; set; }

        /// <summary>
        /// Gets or sets the pw_expiry_date.
        /// </summary>
        /// <value>
        /// The pw_expiry_date.
        /// </value>
        [XmlElement(ElementName = "pw_expiry_date")]
        public string Pw_expiry_date { get; set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        [XmlElement(ElementName = "model")]
        public Model Model { get; set; }

        /// <summary>
        /// Gets or sets the firmware.
        /// </summary>
        /// <value>
        /// The firmware.
        /// </value>
        [XmlElement(ElementName = "firmware")]
        public Firmware Firmware { get; set; }

        /// <summary>
        /// Gets or sets the sp.
        /// </summary>
        /// <value>
        /// The sp.
        /// </value>
        [XmlElement(ElementName = "sp")]
        public string Sp { get; set; }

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
        public CustomLogo CustomLogo { get; set; }

        /// <summary>
        /// Gets or sets the gqMaster.
        /// </summary>
        /// <value>
        /// The gqMaster.
        /// </value>
        [XmlElement(ElementName = "gqMaster")]
        public string GqMaster { get; set; }

        /// <summary>
        /// Gets or sets the HTTPHost.
        /// </summary>
        /// <value>
        /// The HTTPHost.
        /// </value>
        [XmlElement(ElementName = "HTTPHost")]
        public string HTTPHost { get; set; }

        /// <summary>
        /// Gets or sets the web access port.
        /// </summary>
        /// <value>
        /// The web access port.
        /// </value>
        [XmlElement(ElementName = "webAccessPort")]
        public string WebAccessPort { get; set; }

        /// <summary>
        /// Gets or sets the QWebPort.
        /// </summary>
        /// <value>
        /// The QWebPort.
        /// </value>
        [XmlElement(ElementName = "QWebPort")]
        public string QWebPort { get; set; }

        /// <summary>
        /// Gets or sets the webFSEnabled.
        /// </summary>
        /// <value>
        /// The webFSEnabled.
        /// </value>
        [XmlElement(ElementName = "webFSEnabled")]
        public string WebFSEnabled { get; set; }

        /// <summary>
        /// Gets or sets the QMultimediaEnabled.
        /// </summary>
        /// <value>
        /// The QMultimediaEnabled.
        /// </value>
        [XmlElement(ElementName = "QMultimediaEnabled")]
        public string QMultimediaEnabled { get; set; }

        /// <summary>
        /// Gets or sets the MSV2Supported.
        /// </summary>
        /// <value>
        /// The MSV2Supported.
        /// </value>
        [XmlElement(ElementName = "MSV2Supported")]
        public string MSV2Supported { get; set; }

        /// <summary>
        /// Gets or sets the MSV2WebEnabled.
        /// </summary>
        /// <value>
        /// The MSV2WebEnabled.
        /// </value>
        [XmlElement(ElementName = "MSV2WebEnabled")]
        public string MSV2WebEnabled { get; set; }

        /// <summary>
        /// Gets or sets the MSV2URL.
        /// </summary>
        /// <value>
        /// The MSV2URL.
        /// </value>
        [XmlElement(ElementName = "MSV2URL")]
        public string MSV2URL { get; set; }

        /// <summary>
        /// Gets or sets the QDownloadEnabled.
        /// </summary>
        /// <value>
        /// The QDownloadEnabled.
        /// </value>
        [XmlElement(ElementName = "QDownloadEnabled")]
        public string QDownloadEnabled { get; set; }

        /// <summary>
        /// Gets or sets the DSV2Supported.
        /// </summary>
        /// <value>
        /// The DSV2Supported.
        /// </value>
        [XmlElement(ElementName = "DSV2Supported")]
        public string DSV2Supported { get; set; }

        /// <summary>
        /// Gets or sets the DSV3Supported.
        /// </summary>
        /// <value>
        /// The DSV3Supported.
        /// </value>
        [XmlElement(ElementName = "DSV3Supported")]
        public string DSV3Supported { get; set; }

        /// <summary>
        /// Gets or sets the DSV2URL.
        /// </summary>
        /// <value>
        /// The DSV2URL.
        /// </value>
        [XmlElement(ElementName = "DSV2URL")]
        public string DSV2URL { get; set; }

        /// <summary>
        /// Gets or sets the QWebEnabled.
        /// </summary>
        /// <value>
        /// The QWebEnabled.
        /// </value>
        [XmlElement(ElementName = "QWebEnabled")]
        public string QWebEnabled { get; set; }

        /// <summary>
        /// Gets or sets the QWebSSLEnabled.
        /// </summary>
        /// <value>
        /// The q web SSL enabled.
        /// </value>
        [XmlElement(ElementName = "QWebSSLEnabled")]
        public string QWebSSLEnabled { get; set; }

        /// <summary>
        /// Gets or sets the QWebSSLPort.
        /// </summary>
        /// <value>
        /// The q web SSL port.
        /// </value>
        [XmlElement(ElementName = "QWebSSLPort")]
        public string QWebSSLPort { get; set; }

        /// <summary>
        /// Gets or sets the NVREnabled.
        /// </summary>
        /// <value>
        /// The NVREnabled.
        /// </value>
        [XmlElement(ElementName = "NVREnabled")]
        public string NVREnabled { get; set; }

        /// <summary>
        /// Gets or sets the NVRURL.
        /// </summary>
        /// <value>
        /// The NVRURL.
        /// </value>
        [XmlElement(ElementName = "NVRURL")]
        public string NVRURL { get; set; }

        /// <summary>
        /// Gets or sets the NVRVER.
        /// </summary>
        /// <value>
        /// The NVRVER.
        /// </value>
        [XmlElement(ElementName = "NVRVER")]
        public string NVRVER { get; set; }

        /// <summary>
        /// Gets or sets the WFM2.
        /// </summary>
        /// <value>
        /// The WFM2.
        /// </value>
        [XmlElement(ElementName = "WFM2")]
        public string WFM2 { get; set; }

        /// <summary>
        /// Gets or sets the wfmPortEnabled.
        /// </summary>
        /// <value>
        /// The wfmPortEnabled.
        /// </value>
        [XmlElement(ElementName = "wfmPortEnabled")]
        public string WfmPortEnabled { get; set; }

        /// <summary>
        /// Gets or sets the wfmPort.
        /// </summary>
        /// <value>
        /// The wfmPort.
        /// </value>
        [XmlElement(ElementName = "wfmPort")]
        public string WfmPort { get; set; }

        /// <summary>
        /// Gets or sets the wfmSSLEnabled.
        /// </summary>
        /// <value>
        /// The wfmSSLEnabled.
        /// </value>
        [XmlElement(ElementName = "wfmSSLEnabled")]
        public string WfmSSLEnabled { get; set; }

        /// <summary>
        /// Gets or sets the wfmSSLPort.
        /// </summary>
        /// <value>
        /// The wfmSSLPort.
        /// </value>
        [XmlElement(ElementName = "wfmSSLPort")]
        public string WfmSSLPort { get; set; }

        /// <summary>
        /// Gets or sets the wfmURL.
        /// </summary>
        /// <value>
        /// The wfmURL.
        /// </value>
        [XmlElement(ElementName = "wfmURL")]
        public string WfmURL { get; set; }

        /// <summary>
        /// Gets or sets the QMusicsEnabled.
        /// </summary>
        /// <value>
        /// The QMusicsEnabled.
        /// </value>
        [XmlElement(ElementName = "QMusicsEnabled")]
        public string QMusicsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the QMusicsURL.
        /// </summary>
        /// <value>
        /// The QMusicsURL.
        /// </value>
        [XmlElement(ElementName = "QMusicsURL")]
        public string QMusicsURL { get; set; }

        /// <summary>
        /// Gets or sets the QVideosEnabled.
        /// </summary>
        /// <value>
        /// The q videos enabled.
        /// </value>
        [XmlElement(ElementName = "QVideosEnabled")]
        public string QVideosEnabled { get; set; }

        /// <summary>
        /// Gets or sets the QVideosURL.
        /// </summary>
        /// <value>
        /// The q videos URL.
        /// </value>
        [XmlElement(ElementName = "QVideosURL")]
        public string QVideosURL { get; set; }

        /// <summary>
        /// Gets or sets the QPhotosEnabled.
        /// </summary>
        /// <value>
        /// The QPhotosEnabled.
        /// </value>
        [XmlElement(ElementName = "QPhotosEnabled")]
        public string QPhotosEnabled { get; set; }

        /// <summary>
        /// Gets or sets the QPhotosURL.
        /// </summary>
        /// <value>
        /// The QPhotosURL.
        /// </value>
        [XmlElement(ElementName = "QPhotosURL")]
        public string QPhotosURL { get; set; }

        /// <summary>
        /// Gets or sets the stunnelEnabled.
        /// </summary>
        /// <value>
        /// The stunnelEnabled.
        /// </value>
        [XmlElement(ElementName = "stunnelEnabled")]
        public string StunnelEnabled { get; set; }

        /// <summary>
        /// Gets or sets the stunnelPort.
        /// </summary>
        /// <value>
        /// The stunnelPort.
        /// </value>
        [XmlElement(ElementName = "stunnelPort")]
        public string StunnelPort { get; set; }

        /// <summary>
        /// Gets or sets the forceSSL.
        /// </summary>
        /// <value>
        /// The forceSSL.
        /// </value>
        [XmlElement(ElementName = "forceSSL")]
        public string ForceSSL { get; set; }

        /// <summary>
        /// Gets or sets the HDAROOT_ALMOST_FULL.
        /// </summary>
        /// <value>
        /// The HDAROOT_ALMOST_FULL.
        /// </value>
        [XmlElement(ElementName = "HDAROOT_ALMOST_FULL")]
        public string HDAROOT_ALMOST_FULL { get; set; }

        /// <summary>
        /// Gets or sets the passwd constraints.
        /// </summary>
        /// <value>
        /// The passwd constraints.
        /// </value>
        [XmlElement(ElementName = "passwdConstraints")]
        public PasswdConstraints PasswdConstraints { get; set; }

        /// <summary>
        /// Gets or sets the quick start.
        /// </summary>
        /// <value>
        /// The quick start.
        /// </value>
        [XmlElement(ElementName = "quickStart")]
        public string QuickStart { get; set; }

        /// <summary>
        /// Gets or sets the connet_info.
        /// </summary>
        /// <value>
        /// The connet_info.
        /// </value>
        [XmlElement(ElementName = "connet_info")]
        public Connet_info Connet_info { get; set; }

        /// <summary>
        /// Gets or sets the ts.
        /// </summary>
        /// <value>
        /// The ts.
        /// </value>
        [XmlElement(ElementName = "ts")]
        public string Ts { get; set; }

        /// <summary>
        /// Gets or sets the fw notice.
        /// </summary>
        /// <value>
        /// The fw notice.
        /// </value>
        [XmlElement(ElementName = "fwNotice")]
        public string FwNotice { get; set; }

        /// <summary>
        /// Gets or sets the suid.
        /// </summary>
        /// <value>
        /// The suid.
        /// </value>
        [XmlElement(ElementName = "SUID")]
        public string SUID { get; set; }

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
        /// Gets or sets the ps type.
        /// </summary>
        /// <value>
        /// The ps type.
        /// </value>
        [XmlElement(ElementName = "psType")]
        public string PsType { get; set; }

        /// <summary>
        /// Gets or sets the standard_massage.
        /// </summary>
        /// <value>
        /// The standard_massage.
        /// </value>
        [XmlElement(ElementName = "standard_massage")]
        public string Standard_massage { get; set; }

        /// <summary>
        /// Gets or sets the standard_color.
        /// </summary>
        /// <value>
        /// The standard_color.
        /// </value>
        [XmlElement(ElementName = "standard_color")]
        public string Standard_color { get; set; }

        /// <summary>
        /// Gets or sets the standard_size.
        /// </summary>
        /// <value>
        /// The standard_size.
        /// </value>
        [XmlElement(ElementName = "standard_size")]
        public string Standard_size { get; set; }

        /// <summary>
        /// Gets or sets the standard_bg_style.
        /// </summary>
        /// <value>
        /// The standard_bg_style.
        /// </value>
        [XmlElement(ElementName = "standard_bg_style")]
        public string Standard_bg_style { get; set; }

        /// <summary>
        /// Gets or sets the show version.
        /// </summary>
        /// <value>
        /// The show version.
        /// </value>
        [XmlElement(ElementName = "showVersion")]
        public string ShowVersion { get; set; }

        /// <summary>
        /// Gets or sets the show_link.
        /// </summary>
        /// <value>
        /// The show_link.
        /// </value>
        [XmlElement(ElementName = "show_link")]
        public string Show_link { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Represents entry of <see cref="Model"/>
    /// </summary>
    [XmlRoot(ElementName = "model")]
    public class Model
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
}
