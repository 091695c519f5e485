/*
 * Modes for the NAS setup page; Default is 999, apart from 0–4.
 */
namespace DRAVANIX.Client.Constants
{
    public enum NASSetupPageMode
    {
        AddManually = 0,
        SaveDiscovered = 1,
        EditDiscovered = 2,
        EditImportedFromQID = 3,
        EditAddedManually = 4,
        Default = 999
    }
}
