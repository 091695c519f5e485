/*
 * Lists the orders a NAS device list can be sorted in, each linked through LocalizedDescription to
 * a label key in Strings.
 */
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Shared.Resources;

namespace DRAVANIX.Client.Constants
{
    public enum NASDevicesSortOptions
    {
        /// <summary>
        /// Values are implicit, running from 0 here to 5 for LANorWAN.
        /// </summary>
        [LocalizedDescription("NASDevicesSortOptions_NameAscending", typeof(Strings))]
        NameAscending,

        [LocalizedDescription("NASDevicesSortOptions_NameDescending", typeof(Strings))]
        NameDescending,

        [LocalizedDescription("NASDevicesSortOptions_LatencyAscending", typeof(Strings))]
        LatencyAscending,

        [LocalizedDescription("NASDevicesSortOptions_LatecyDescending", typeof(Strings))]
        LatecyDescending,

        [LocalizedDescription("NASDevicesSortOptions_RecentlyConnected", typeof(Strings))]
        RecentlyConnected,

        /// <summary>
        /// The key NASDevicesSortOptions_LANWANSort differs from the member name, unlike the other
        /// keys here.
        /// </summary>
        [LocalizedDescription("NASDevicesSortOptions_LANWANSort", typeof(Strings))]
        LANorWAN
    }
}
