namespace LiveCharts.Events
{
    /// <summary>
    /// Updater tick event handler
    /// </summary>
    /// <param name="sender">The sender.</param>
    public delegate void UpdaterTickHandler(object sender);
}
