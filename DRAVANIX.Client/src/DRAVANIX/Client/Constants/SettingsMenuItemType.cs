/*
 * Entries of the settings menu; each Description repeats its member name exactly, and values run 0
 * to 4.
 */
using System.ComponentModel;

namespace DRAVANIX.Client.Constants
{
    public enum SettingsMenuItemType
    {
        [Description("Connection")]
        Connection,

        [Description("Region")]
        Region,

        [Description("DNS")]
        DNS,

        [Description("Logs")]
        Logs,

        [Description("ManageQID")]
        ManageQID,
    }
}
