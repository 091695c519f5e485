using System.ComponentModel;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Defines the bahavior of a custom wpf chart tooltip
    /// </summary>
    public interface IChartTooltip: INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        TooltipData Data { get; set; }

        /// <summary>
        /// Gets or sets the selection mode.
        /// </summary>
        /// <value>
        /// The selection mode.
        /// </value>
        TooltipSelectionMode? SelectionMode { get; set; }
    }
}
