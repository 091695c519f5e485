namespace LiveCharts
{
    /// <summary>
    /// Specifies the position of the axis
    /// </summary>
    public enum AxisPosition
    {
        /// <summary>
        /// Axis will be located at left of y or bottom of x
        /// </summary>
        LeftBottom,
        /// <summary>
        /// Axis will be located at right of y or top of x
        /// </summary>
        RightTop
    }
}
