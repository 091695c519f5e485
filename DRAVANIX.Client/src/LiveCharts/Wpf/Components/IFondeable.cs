using System.Windows.Media;

namespace LiveCharts.Wpf.Components
{
    /// <summary>
    /// Defines a Fondeable UI element, these elements 
    /// </summary>
    public interface IFondeable
    {
        /// <summary>
        /// Gets the point foreground.
        /// </summary>
        /// <value>
        /// The foreground.
        /// </value>
        Brush PointForeground { get; }
    }
}
