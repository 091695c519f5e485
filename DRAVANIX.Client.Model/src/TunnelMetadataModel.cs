/*
 * Plain tunnel description: port, ssl and tunnel type as integers, with coordinates and country
 * code as strings.
 */
namespace DRAVANIX.Client.Model
{
    public class TunnelMetadataModel
    {
        public int port { get; set; }

        public int ssl { get; set; }
        public int tunnelType { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string countryCode { get; set; }
    }
}
