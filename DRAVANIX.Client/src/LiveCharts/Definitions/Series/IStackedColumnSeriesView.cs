namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Stacked column series view behavior
    /// </summary>
    public interface IStackedColumnSeriesView : ISeriesView, IStackModelableSeriesView
    {
        /// <summary>
        /// Gets or sets the max column width.
        /// </summary>
        /// <value>
        /// The max column width.
        /// </value>
        double MaxColumnWidth { get; set; }

        /// <summary>
        /// Gets or sets the column padding.
        /// </summary>
        /// <value>
        /// The column padding.
        /// </value>
        double ColumnPadding { get; set; }
    }
}
