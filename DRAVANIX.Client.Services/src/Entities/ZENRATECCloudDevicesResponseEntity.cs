/*
 * Mirrors the cloud device-list reply for Newtonsoft: a message, an int code and a list of device
 * results. Each result nests network info, model and firmware data, installed packages with their
 * services, permission flags and local services. Package is shared with the package-list reply, so
 * changing it affects both replies.
 */
using System.Collections.Generic;
using System;

namespace DRAVANIX.Client.Services.Entities
{

    #region Device Response Result Structures
    public class LanIp
    {
        public string name { get; set; }
        public string ipv4 { get; set; }
    }

    public class WanIp
    {
        public string ipv4 { get; set; }
    }

    public class LanGateway
    {
        public string name { get; set; }
        public string ipv4 { get; set; }
    }

    public class Info
    {
        /// <summary>
        /// Each LAN entry carries a name and an IPv4 string, while WAN entries carry only the IPv4
        /// string.
        /// </summary>
        public IList<LanIp> lan_ips { get; set; }
        public IList<WanIp> wan_ips { get; set; }
        public string agent_version { get; set; }
        public string fw_model_name { get; set; }
        public string firmware_build_number { get; set; }
        public string fw_serial_number { get; set; }
        public LanGateway lan_gateway { get; set; }
        public string device_type { get; set; }
        public string mac_address { get; set; }
        public string firmware_number { get; set; }
        public string model_name { get; set; }
        public string hw_serial_number { get; set; }
        public string firmware_version { get; set; }
        public string host_name { get; set; }
    }

    public class ModelInfo
    {
        public string name { get; set; }
        public string latest_fw_build_number { get; set; }
        /// <summary>
        /// Typed as object, so a string, a number or null all bind; code that reads it must check
        /// the runtime type.
        /// </summary>
        public object latest_fw_patch_version { get; set; }
        public string img_url_ipv6 { get; set; }
        public string latest_fw_version { get; set; }
        public string img_url { get; set; }
        public string fw_model_name { get; set; }
    }

    public class Package
    {
        public string status { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Non-nullable DateTime: a JSON null here throws during deserialization, while a missing
        /// key leaves DateTime.MinValue.
        /// </summary>
        public DateTime installed_date { get; set; }
        public string version { get; set; }
        public IList<Service> services { get; set; }
        public string id { get; set; }
    }

    public class Service
    {
        public string status { get; set; }
        public string protocol { get; set; }
        public string service_name { get; set; }
        /// <summary>
        /// Both port fields are non-nullable ints, so a null port fails deserialization and a
        /// missing one reads as 0.
        /// </summary>
        public int internal_port { get; set; }
        public string uri { get; set; }
        public string access_mode { get; set; }
        public int external_port { get; set; }
        public string transport { get; set; }
    }

    public class Permissions
    {
        public bool private_package_service { get; set; }
        public bool private_local_service { get; set; }
        public bool basic_info { get; set; }
        public bool protected_package_service { get; set; }
        public bool remote_access { get; set; }
        public bool public_package_service { get; set; }
        public bool public_local_service { get; set; }
    }

    public class LocalService
    {
        public string protocol { get; set; }
        public string service_name { get; set; }
        public int internal_port { get; set; }
        public bool enabled { get; set; }
        public string uri { get; set; }
        /// <summary>
        /// The @ only escapes the private keyword; the JSON key that Newtonsoft matches is plain
        /// private.
        /// </summary>
        public bool @private { get; set; }
        public bool published { get; set; }
        public int external_port { get; set; }
    }

    /// <summary>
    /// Has no members, so any avatars object is accepted and its contents are discarded.
    /// </summary>
    public class Avatars
    {
    }

    public class ZENRATECCloudDevicesResponseEntityResult
    {
        public Info info { get; set; }
        public bool rebind_by_device_name { get; set; }
        public string user_id { get; set; }
        public string access_control_mode { get; set; }
        public ModelInfo model_info { get; set; }
        public DateTime created_at { get; set; }
        public Avatars avatars { get; set; }
        public DateTime updated_at { get; set; }
        public string device_name { get; set; }
        public string domain_name { get; set; }
        public string token { get; set; }
        public IList<Package> packages { get; set; }
        public bool remote_access_supported { get; set; }
        /// <summary>
        /// Typed as object like latest_fw_patch_version, so any JSON value binds.
        /// </summary>
        public object access_code { get; set; }
        public bool starred { get; set; }
        public Permissions permissions { get; set; }
        public IList<LocalService> local_services { get; set; }
        public string device_id { get; set; }
        /// <summary>
        /// A separate, nullable key from updated_at; it stays null when the reply omits it.
        /// </summary>
        public DateTime? update_at { get; set; }
    }
    #endregion

    public class ZENRATECCloudDevicesResponseEntity
    {
        public string message { get; set; }
        public int code { get; set; }
        /// <summary>
        /// Stays null, not empty, when the reply has no result key.
        /// </summary>
        public IList<ZENRATECCloudDevicesResponseEntityResult> result { get; set; }
    }
}
