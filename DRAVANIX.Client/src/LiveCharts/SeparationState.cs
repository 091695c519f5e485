namespace LiveCharts
{
    /// <summary>
    /// Defines the separator element behavior
    /// </summary>
    public enum SeparationState
    {
        /// <summary>
        /// The element is visible, must be removed
        /// </summary>
        Remove,
        /// <summary>
        /// The element will remain visible, it should to be updated
        /// </summary>
        Keep,
        /// <summary>
        /// The element is new and must be added
        /// </summary>
        InitialAdd
    }
}
