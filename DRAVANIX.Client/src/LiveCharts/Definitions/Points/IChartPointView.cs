using LiveCharts.Charts;
using LiveCharts.Definitions.Series;
using LiveCharts.Dtos;

namespace LiveCharts.Definitions.Points
{
    /// <summary>
    /// Defines the behavior of a chart point visual
    /// </summary>
    public interface IChartPointView
    {
        /// <summary>
        /// Gets a value indicating whether this instance is new.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is new; otherwise, <c>false</c>.
        /// </value>
        bool IsNew { get; }

        /// <summary>
        /// Gets the valid area.
        /// </summary>
        /// <value>
        /// The valid area.
        /// </value>
        CoreRectangle ValidArea { get; }
        
        /// <summary>
        /// Draw or move the visual point
        /// </summary>
        /// <param name="previousDrawn">The previous drawn.</param>
        /// <param name="current">The current.</param>
        /// <param name="index">The index.</param>
        /// <param name="chart">The chart.</param>
        /// <remarks>This function can both draw or move the shape, if the shape shoul not be drawn then, the shape should be positioned in the current.X and pointBottom</remarks>
        void DrawOrMove(
            ChartPoint previousDrawn, 
            ChartPoint current, 
            int index,
            ChartCore chart);

        /// <summary>
        /// called to remove the visual from the chart
        /// </summary>
        /// <param name="chart"></param>
        void RemoveFromView(ChartCore chart);

        /// <summary>
        /// Call this function to trigger actions on the point level
        /// </summary>
        /// <param name="point">The chart point.</param>
        void OnHover(ChartPoint point);

        /// <summary>
        /// Called the pointer left the shape
        /// </summary>
        /// <param name="point">The point.</param>
        void OnHoverLeave(ChartPoint point);
    }
}
