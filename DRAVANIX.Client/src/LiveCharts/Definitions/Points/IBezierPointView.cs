using LiveCharts.Dtos;

namespace LiveCharts.Definitions.Points
{
    /// <summary>
    /// 4 point view behavior
    /// </summary>
    public interface IBezierPointView : IChartPointView
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        BezierData Data { get; set; }
    }
}
