/*
 * Three login modes, numbered 0 to 2, with Default first.
 */
namespace DRAVANIX.Client.Constants
{
    public enum UserLoginMode
    {
        Default,
        VyprVPNLogin,
        SessionExpired
    }
}
