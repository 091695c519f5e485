namespace DRAVANIX.Client.EventAggregator
{
    /// <summary>
    /// Provides a handler for a property changing event
    /// </summary>
    /// <param name="NewValue">The value the property is being set to</param>
    /// <param name="Cancel">Whether or not to cancel the change</param>
    public delegate void PropertyChangingEventHandler(object NewValue, out bool Cancel);
}
