/*
 * Enumerates three tunnel states, with one value shared by connecting and disconnecting.
 */
namespace DRAVANIX.Client.ViewModels
{
    public enum TunnelStatus
    {
        Disconnected,
        Connected,
        Connecting_Disconnecting,
    }
}
