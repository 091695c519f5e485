namespace LiveCharts.Helpers
{
    /// <summary>
    /// Period units
    /// </summary>
    public enum PeriodUnits
    {
        /// <summary>
        /// The milliseconds
        /// </summary>
        Milliseconds,
        /// <summary>
        /// The seconds
        /// </summary>
        Seconds,
        /// <summary>
        /// The minutes
        /// </summary>
        Minutes,
        /// <summary>
        /// The hours
        /// </summary>
        Hours,
        /// <summary>
        /// The days
        /// </summary>
        Days
    }
}
