/*
 * Plain status snapshot of a service: installed, enabled and error flags, a status string and
 * version text.
 */
namespace DRAVANIX.Client.Model
{
    public class NASServiceStatusModel
    {
        public bool IsInstalled { get; set; }
        public bool IsEnabled { get; set; }
        public string Status { get; set; }
        public bool IsServiceError { get; set; }
             
        public string Version { get; set; }
    }
}
