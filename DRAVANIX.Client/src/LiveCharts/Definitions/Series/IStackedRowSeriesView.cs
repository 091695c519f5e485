namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Stacked row view behavior
    /// </summary>
    public interface IStackedRowSeriesView : ISeriesView, IStackModelableSeriesView
    {
        /// <summary>
        /// Gets or sets the max height of the row.
        /// </summary>
        /// <value>
        /// The max height of the row.
        /// </value>
        double MaxRowHeight { get; set; }

        /// <summary>
        /// Gets or sets the row padding.
        /// </summary>
        /// <value>
        /// The row padding.
        /// </value>
        double RowPadding { get; set; }
    }
}
