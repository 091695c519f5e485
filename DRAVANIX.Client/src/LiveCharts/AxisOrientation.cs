namespace LiveCharts
{
    /// <summary>
    /// Axis orientations
    /// </summary>
    public enum AxisOrientation
    {
        /// <summary>
        /// none orientation
        /// </summary>
        None,
        /// <summary>
        /// The x
        /// </summary>
        X,
        /// <summary>
        /// The y
        /// </summary>
        Y,
    }
}
