/*
 * Describes the application list reply: status, host name, language, an int proxy value and the
 * list of App entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRAVANIX.Client.Services.Entities.NASApplications
{
    public class App
    {
        public string id { get; set; }
        public string icon { get; set; }
        public string name { get; set; }
        public int display { get; set; }
        public string url { get; set; }
        public string surl { get; set; }
        public string l { get; set; }
        public int? mlrts { get; set; }
    }

    /// <summary>
    /// With XmlSerializer the root element must be QDocRoot, and the other member names are matched
    /// as spelled, in lower case.
    /// </summary>
    [XmlRoot(ElementName = "QDocRoot")]
    public class NASApplicationsListResponseEntity
    {
        public string status { get; set; }
        public string hostname { get; set; }
        public string lang { get; set; }
        public int proxy { get; set; }
        public List<App> apps { get; set; }        
    }
}
