namespace LiveCharts
{
    /// <summary>
    /// Specifies the location for the legend
    /// <br/>
    /// <para>Note: This Enum it no longer used, since LiveCharts V0.9.7, instead of using this enum, 
    /// you just have to add the Chart.Legend node in you chart, see CartesianChart for more information on how to use the LegendLocation</para>
    /// </summary>
    public enum LegendLocation
    {
        /// <summary>
        /// No Legend
        /// </summary>
        None,
        /// <summary>
        /// Legend will be located at the top of the chart
        /// </summary>
        Top,
        /// <summary>
        /// Legend will be located below the chart
        /// </summary>
        Bottom,
        /// <summary>
        /// Legend will be located at left, all the chart content will share the same row.
        /// </summary>
        Left,
        /// <summary>
        /// Legend will be located at right, all the chart content will share the same row.
        /// </summary>
        Right
    }
}
