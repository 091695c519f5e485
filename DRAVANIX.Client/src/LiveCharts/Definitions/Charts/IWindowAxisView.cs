namespace LiveCharts.Definitions.Charts
{
    /// <summary>
    /// Window axis view behavior
    /// </summary>
    public interface IWindowAxisView : IAxisView
    {
        /// <summary>
        /// Sets the selected window.
        /// </summary>
        /// <param name="window">The window.</param>
        void SetSelectedWindow(IAxisWindow window);
    }
}
