/*
 * Country option with a name, code, flag path, coordinates, a server address and a fastest-server
 * flag. Only Latency goes through SetProperty, so it is the only property that notifies listeners.
 */
using DRAVANIX.Client.Model.Base;

namespace DRAVANIX.Client.Model
{
    public class UserCountryModel : ModelBase
    {
        private decimal? latency;

        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public decimal? Latency
        {
            get { return latency; }
            set { SetProperty(ref latency, value); }
        }
        public string FlagPath { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public string VyprVPNIPAddress { get; set; }
        public bool IsFastestServer { get; set; }
    }
}
