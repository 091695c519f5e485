/*
 * Items of the taskbar icon's context menu, each tagged with LocalizedDescription for its label
 * key in Strings. Values are implicit, from 0 for Connect to 7 for Disconnect.
 */
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Client.Helpers;


namespace DRAVANIX.Client.Constants
{
    public enum TaskBarIconContextMenuEnum
    {
        [LocalizedDescription("Button_Connect", typeof(Strings))]
        Connect,
        [LocalizedDescription("Taskbar_Connected", typeof(Strings))]
        Connected,        
        [LocalizedDescription("Taskbar_ChooseNetwork", typeof(Strings))]
        ChooseNetwork,
        [LocalizedDescription("Taskbar_ShowMain", typeof(Strings))]
        ShowMain,
        /// <summary>
        /// This key is the bare word Settings, without the Taskbar_ or Button_ prefix the other
        /// keys use.
        /// </summary>
        [LocalizedDescription("Settings", typeof(Strings))]
        Settings,
        [LocalizedDescription("Taskbar_Quit", typeof(Strings))]
        Quit,
        [LocalizedDescription("Taskbar_CheckUpdate", typeof(Strings))]
        CheckUpdates,
        [LocalizedDescription("Button_Disconnect", typeof(Strings))]
        Disconnect
    }
}
