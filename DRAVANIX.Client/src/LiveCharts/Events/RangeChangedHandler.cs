namespace LiveCharts.Events
{
    /// <summary>
    /// Occurs when this chart just updated visual elements after a mouse movement
    /// </summary>
    /// <param name="eventArgs">The <see cref="RangeChangedEventArgs" /> instance containing the event data.</param>
    public delegate void RangeChangedHandler(RangeChangedEventArgs eventArgs);
}
