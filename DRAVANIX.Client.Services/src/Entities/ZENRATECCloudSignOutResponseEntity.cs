/*
 * Sign-out reply with string error and error_description, both null when absent.
 */
namespace DRAVANIX.Client.Services.Entities
{
    public class ZENRATECCloudSignOutResponseEntity
    {
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
