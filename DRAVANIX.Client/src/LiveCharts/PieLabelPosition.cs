namespace LiveCharts
{
    /// <summary>
    /// Specifies the position of the data label for wpf pie charts
    /// </summary>
    public enum PieLabelPosition
    {
        /// <summary>
        /// The data label will be located at the middle radius of the pie
        /// </summary>
        InsideSlice,
        /// <summary>
        /// The data label will be located at the end of the pie
        /// </summary>
        OutsideSlice
    }
}
