using LiveCharts.Dtos;

namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Line series view behavior
    /// </summary>
    public interface ILineSeriesView : ISeriesView
    {
        /// <summary>
        /// Gets or sets the line smoothness.
        /// </summary>
        /// <value>
        /// The line smoothness.
        /// </value>
        double LineSmoothness { get; set; }

        /// <summary>
        /// Gets or sets the area limit.
        /// </summary>
        /// <value>
        /// The area limit.
        /// </value>
        /// <remarks>
        /// Used to call the fill area path, if set to 1, the series will fill the area between the series 
        /// and the highest y.
        /// <br />
        /// if set to -1, the series will fill the area between the series and the lowest y.
        /// </remarks>
        double AreaLimit { get; set; }

        /// <summary>
        /// Occurs when this series starts a new segment, only available in wpf.
        /// </summary>
        /// <param name="atIndex">At index.</param>
        /// <param name="location">The location.</param>
        /// <remarks>Its implementation is iternal because right now its used to build area path, but this might change.</remarks>
        void StartSegment(int atIndex, CorePoint location);

        /// <summary>
        /// Occurs when this series ends a new segment, only available in wpf.
        /// </summary>
        /// <param name="atIndex">At index.</param>
        /// <param name="location">The location.</param>
        /// <remarks>Its implementation is iternal because right now its used to build area path, but this might change.</remarks>
        void EndSegment(int atIndex, CorePoint location);
    }
}
