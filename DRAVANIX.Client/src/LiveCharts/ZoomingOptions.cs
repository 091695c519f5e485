namespace LiveCharts
{
    /// <summary>
    /// Indicates the current zooming orientation
    /// </summary>
    public enum ZoomingOptions
    {
        /// <summary>
        /// There's not zooming available
        /// </summary>
        None,
        /// <summary>
        /// Zooming in X direction
        /// </summary>
        X,
        /// <summary>
        /// Zooming in Y direction
        /// </summary>
        Y,
        /// <summary>
        /// Zooming in 2D space
        /// </summary>
        Xy
    }
}
