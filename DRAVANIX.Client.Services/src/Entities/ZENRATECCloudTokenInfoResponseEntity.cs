/*
 * Shapes the token-info reply: scope, client and user ids, the embedded User, and expires_in as an
 * int.
 */
namespace DRAVANIX.Client.Services.Entities
{
    public class User
    {
        public string display_name { get; set; }
        public string id { get; set; }
        public string email { get; set; }
    }

    public class ZENRATECCloudTokenInfoResponseEntity
    {
        public string scope { get; set; }
        public int expires_in { get; set; }
        public User user { get; set; }
        public string client_id { get; set; }
        public string user_id { get; set; }
    }
}
