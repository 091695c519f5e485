using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Shared.Resources;

namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// Different type of actions
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Connect action
        /// </summary>
        [LocalizedDescription("Button_Connect", typeof(Strings))]
        Connect,

        /// <summary>
        /// Install action
        /// </summary>
        [LocalizedDescription("Button_Install", typeof(Strings))]
        Install,

        /// <summary>
        /// Enable action
        /// </summary>
        [LocalizedDescription("Button_Enable", typeof(Strings))]
        Enable,

        /// <summary>
        /// Login action
        /// </summary>
        [LocalizedDescription("Button_Login", typeof(Strings))]
        Login
    }
}
