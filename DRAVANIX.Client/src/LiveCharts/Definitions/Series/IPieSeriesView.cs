using LiveCharts.Dtos;

namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Pie series behavior
    /// </summary>
    public interface IPieSeriesView : ISeriesView
    {
        /// <summary>
        /// Gets or sets the push out.
        /// </summary>
        /// <value>
        /// The push out.
        /// </value>
        double PushOut { get; set; }
    }
}
