/*
 * Plain bundle of connection inputs. Every value is a string, including the port and the gateway
 * setting, so numeric or yes/no settings travel as text.
 */
namespace DRAVANIX.Client.Model
{
    public class QTHConnectionParameters
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public string DeviceInfo { get; set; }

        public string PreSharedKey { get; set; }
        public string DNS { get; set; }
        public string VPNPort { get; set; }
        public string RedirectGateway { get; set; }

        public string TapAdapterId { get; set; }


    };
}
