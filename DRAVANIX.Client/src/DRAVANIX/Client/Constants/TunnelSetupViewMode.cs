/*
 * Whether the tunnel setup view adds a new tunnel or edits one.
 */
namespace DRAVANIX.Client.Constants
{
    public enum TunnelSetupViewMode
    {
        AddNewTunnel,
        EditTunnel
    }
}
