namespace LiveCharts
{
    /// <summary>
    /// Indicates the panning orientation
    /// </summary>
    public enum PanningOptions
    {
        /// <summary>
        /// Panning option is not set
        /// </summary>
        Unset,
        /// <summary>
        /// There is not Panning axes
        /// </summary>
        None,
        /// <summary>
        /// Panning in x direction
        /// </summary>
        X,
        /// <summary>
        /// Panning in y direction
        /// </summary>
        Y,
        /// <summary>
        /// Panning in 2D space
        /// </summary>
        Xy
    }
}
