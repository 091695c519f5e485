namespace LiveCharts
{
    /// <summary>
    /// Specifies the points that will be to show with the tooltip
    /// </summary>
    public enum TooltipSelectionMode
    {
        /// <summary>
        /// Let LiveCharts analyze the DataTooltip position and automatically find the selection mode
        /// </summary>
        Auto,
        /// <summary>
        /// Will show only the sender point
        /// </summary>
        OnlySender,
        /// <summary>
        /// Will show points that share the same X value
        /// </summary>
        SharedXValues,
        /// <summary>
        /// Will show points that share the same Y value
        /// </summary>
        SharedYValues,
        /// <summary>
        /// Will show point that are in the same X value and same series
        /// </summary>
        SharedXInSeries,
        /// <summary>
        /// Will show point that are in the same Y value and same series
        /// </summary>
        SharedYInSeries
    }
}
