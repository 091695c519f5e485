/*
 * Plain holder for one application entry, with identifiers, a display name, plain and secure URLs
 * and an icon URL.
 */
namespace DRAVANIX.Client.Model
{
    public class NASApplicationsModel
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public string DisplayName { get; set; }
        public string URL { get; set; }
        public string SecureURL { get; set; }
        public string IconURL { get; set; }
    }
}
