/*
 * Two selectable tabs: SavedProfilesTab is 0 and the second is 1.
 */
namespace DRAVANIX.Client.Constants
{
    public enum SelectedTab
    {
        SavedProfilesTab,
        MyZenratecCloudTab
    }
}
