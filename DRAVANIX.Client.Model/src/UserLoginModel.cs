namespace DRAVANIX.Client.Model
{
    /// <summary>
    /// The sign-in form of a second-hop VPN service; its fields live on UserLoginViewModel.
    /// </summary>
    public class UserLoginModel : Base.ModelBase
    {
    }
}
