namespace LiveCharts.Definitions.Charts
{
    /// <summary>
    /// logarithmic axis view behavior
    /// </summary>
    public interface ILogarithmicAxisView : IAxisView
    {
        /// <summary>
        /// Gets or sets the log base.
        /// </summary>
        /// <value>
        /// The log base.
        /// </value>
        double Base { get; set; }
    }
}
