/*
 * Pairs two LiveCharts observable values, for upload and download speed.
 */
using LiveCharts.Defaults;

namespace DRAVANIX.Client.Core
{
    public class NetworkSpeed
    {
        public ObservableValue uploadSpeed { get; set; }
        public ObservableValue downloadSpeed { get; set; }
    }
}
