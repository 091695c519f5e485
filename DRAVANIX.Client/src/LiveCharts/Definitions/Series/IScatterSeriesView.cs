namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Defines the scatter series behavior
    /// </summary>
    public interface IScatterSeriesView : ISeriesView
    {
        /// <summary>
        /// Gets or sets the max point shape diameter.
        /// </summary>
        /// <value>
        /// The max point shape diameter.
        /// </value>
        double MaxPointShapeDiameter { get; set; }

        /// <summary>
        /// Gets or sets the min point shape diameter.
        /// </summary>
        /// <value>
        /// The min point shape diameter.
        /// </value>
        double MinPointShapeDiameter { get; set; }
    }
}
