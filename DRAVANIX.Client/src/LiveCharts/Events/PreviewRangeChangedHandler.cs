namespace LiveCharts.Events
{
    /// <summary>
    /// Occurs when this chart is about to update visual elements after mouse movements
    /// </summary>
    /// <param name="eventArgs">The <see cref="PreviewRangeChangedEventArgs" /> instance containing the event data.</param>
    public delegate void PreviewRangeChangedHandler(PreviewRangeChangedEventArgs eventArgs);
}
