namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Financial series view behavior
    /// </summary>
    public interface IFinancialSeriesView : ISeriesView
    {
        /// <summary>
        /// Gets or sets the max width of the columns
        /// </summary>
        /// <value>
        /// The max width of the column.
        /// </value>
        double MaxColumnWidth { get; set; }
    }
}
