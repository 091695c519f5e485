/*
 * Shared base for NASEntryModel and Tier1InterfaceModel that adds enabled, interface, NAT, country
 * and icon state to ModelBase. Only IsEnabled, IsCountrySet and IconPath notify listeners through
 * SetProperty; the remaining auto-properties change without notification.
 */
namespace DRAVANIX.Client.Model
{
    public class Tier2Model : Base.ModelBase
    {
        private string iconPath;
        private bool isEnabled;
        private bool isCountrySet;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                SetProperty(ref isEnabled, value);
                
            }
        }
        public bool IsDefaultInterface { get; set; }
        public bool IsInterface { get; set; }
        public string NAT { get; set; }
        public bool IsCountrySet
        {
            get
            {
                return isCountrySet;
            }
            set
            {
                SetProperty(ref isCountrySet, value);
            }
        }
        public string IconPath
        {
            get { return iconPath; }
            set { SetProperty(ref iconPath, value); }
        }
    }
}
