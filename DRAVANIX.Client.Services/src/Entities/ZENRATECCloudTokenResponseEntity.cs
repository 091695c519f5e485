/*
 * Token reply holding the access and refresh tokens, the token type and an error string.
 */
namespace DRAVANIX.Client.Services.Entities
{
    public class ZENRATECCloudTokenResponseEntity
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string refresh_token { get; set; }
        public string error { get; set; }
    }
}
