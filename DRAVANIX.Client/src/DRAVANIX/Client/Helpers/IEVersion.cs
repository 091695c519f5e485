/*
 * Internet Explorer major versions, each value equal to its version number, with 0 for unknown.
 */
namespace DRAVANIX.Client.Helpers
{
    internal enum IEVersion
    {
        // ReSharper disable InconsistentNaming
        Version_unknown = 0,
        Version_IE5 = 5,
        Version_IE6 = 6,
        Version_IE7 = 7,
        Version_IE8 = 8,
        Version_IE9 = 9,
        Version_IE10 = 10,
        Version_IE11 = 11
    }
}
