namespace LiveCharts
{
    /// <summary>
    /// Specifies the orientation, primary orientation works horizontal when is column series or vertical when is a bar series. Column series is always plotted over X
    /// </summary>
    public enum SeriesOrientation
    {
        /// <summary>
        /// Will occupie all the cartesian chart 2D space
        /// </summary>
        All,
        /// <summary>
        /// To instruct the series to work as horizontal, aka column in wpf
        /// </summary>
        Horizontal,
        /// <summary>
        /// To instruct the series to work as vertical, aka bar in wpf
        /// </summary>
        Vertical
    }
}
