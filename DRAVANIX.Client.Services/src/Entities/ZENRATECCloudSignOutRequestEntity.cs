namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// The lower-case snake name matches the wire key, spelled like
    /// ZENRATECSignOutAPI.AccessTokenParam.
    /// </summary>
    public class ZENRATECCloudSignOutRequestEntity
    {
        public string access_token { get; set; }
    }
}
