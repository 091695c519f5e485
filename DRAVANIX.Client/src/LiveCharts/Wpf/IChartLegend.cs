using System.ComponentModel;
using System.Collections.Generic;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Defines the behavior of a custom wpf chart legend
    /// </summary>
    public interface IChartLegend: INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the series.
        /// </summary>
        /// <value>
        /// The series.
        /// </value>
        List<SeriesViewModel> Series { get; set; }
    }
}
