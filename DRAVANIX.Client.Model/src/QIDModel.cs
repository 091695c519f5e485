/*
 * Account record of identifiers, tokens, names and flags. It derives from Prism's BindableBase,
 * but every property is an auto-property, so none of them raises change notifications.
 */
using Prism.Mvvm;

namespace DRAVANIX.Client.Model
{
    /// <summary>
    /// An entity for account view. 
    /// </summary>
    public class QIDModel : BindableBase
    {
        public long ID { get; set; }
        public string ZENRATECCloudID { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public bool IsInactive { get; set; }
        public string FirstName { get; set; } 
        public string LastName { get; set; }
        public bool IncludeInFilter { get; set; }
        public decimal? CreatedAt { get; set; }

    }
}
