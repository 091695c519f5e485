namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Stackable series behavior
    /// </summary>
    public interface IStackModelableSeriesView
    {
        /// <summary>
        /// Gets or sets the stacking mode.
        /// </summary>
        /// <value>
        /// The stacking mode.
        /// </value>
        StackMode StackMode { get; set; }
    }
}
