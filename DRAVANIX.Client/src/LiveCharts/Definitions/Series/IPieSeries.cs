namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Defines how a pie behaves
    /// </summary>
    public interface IPieSeries
    {
        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>
        /// The view.
        /// </value>
        ISeriesView View { get; }
    }
}
