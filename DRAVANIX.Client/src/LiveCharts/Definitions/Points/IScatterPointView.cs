namespace LiveCharts.Definitions.Points
{
    /// <summary>
    /// scatter point view
    /// </summary>
    public interface IScatterPointView : IChartPointView
    {
        /// <summary>
        /// Gets or sets the diameter.
        /// </summary>
        /// <value>
        /// The diameter.
        /// </value>
        double Diameter { get; set; }
    }
}
