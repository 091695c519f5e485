using LiveCharts.Dtos;

namespace LiveCharts.Definitions.Points
{
    /// <summary>
    /// Rectangle point view behavior
    /// </summary>
    public interface IRectanglePointView : IChartPointView
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        CoreRectangle Data { get; set; }

        /// <summary>
        /// Gets or sets the zero reference.
        /// </summary>
        /// <value>
        /// The zero reference.
        /// </value>
        double ZeroReference { get; set; }
    }
}
