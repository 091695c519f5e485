using LiveCharts.Wpf;

namespace LiveCharts.Definitions.Charts
{
    /// <summary>
    /// Defines the behavior of a cartesian chart
    /// </summary>
    public interface ICartesianChart : IChartView
    {
        /// <summary>
        /// Gets or sets a collection of visual elements aside the chart series
        /// <br/>
        /// <para>Note: to set a VisualElement use chart.VisualElements.Add(visual).</para>
        /// </summary>
        /// <value>
        /// The visual elements.
        /// </value>
        VisualElementsCollection VisualElements { get; set; }
    }
}
