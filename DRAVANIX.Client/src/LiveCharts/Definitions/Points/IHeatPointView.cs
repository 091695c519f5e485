using LiveCharts.Dtos;

namespace LiveCharts.Definitions.Points
{
    /// <summary>
    /// Heat map cell visual. On top of the base point view it carries a color and its own width and
    /// height.
    /// </summary>
    public interface IHeatPointView : IChartPointView
    {
        /// <summary>
        /// Gets or sets the color components.
        /// </summary>
        /// <value>
        /// The color components.
        /// </value>
        CoreColor ColorComponents { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        double Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        double Height { get; set; }
    }
}
