namespace LiveCharts
{
    /// <summary>
    /// LiveCharts updater state
    /// </summary>
    public enum UpdaterState
    {
        /// <summary>
        /// Updater running state
        /// </summary>
        Running,
        /// <summary>
        /// Updater paused state
        /// </summary>
        Paused
    }
}
