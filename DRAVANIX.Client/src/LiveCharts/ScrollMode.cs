namespace LiveCharts
{
    /// <summary>
    /// Defines the current scrollable axes
    /// </summary>
    public enum ScrollMode
    {
        /// <summary>
        /// No scrolling
        /// </summary>
        None,
        /// <summary>
        /// Scrolling in x axis
        /// </summary>
        X,
        /// <summary>
        /// Scrolling in y axis
        /// </summary>
        Y,
        /// <summary>
        /// Scrolling both axes
        /// </summary>
        XY
    }
}
