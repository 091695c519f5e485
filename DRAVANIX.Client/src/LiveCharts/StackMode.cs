namespace LiveCharts
{
    /// <summary>
    /// Specifies how the values will be shown in a Stacked Mode, values are supported in bar, column, line and area series
    /// </summary>
    public enum StackMode
    {
        /// <summary>
        /// Stacked in values
        /// </summary>
        Values,
        /// <summary>
        /// Stacked in percentage
        /// </summary>
        Percentage
    }
}
