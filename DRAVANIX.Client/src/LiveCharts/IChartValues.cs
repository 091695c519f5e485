using System.Collections.Generic;
using LiveCharts.Definitions.Series;
using LiveCharts.Helpers;

namespace LiveCharts
{
    /// <summary>
    /// Defines a chart value behavior
    /// </summary>
    public interface IChartValues : INoisyCollection
    {
        /// <summary>
        /// Initializes the chart values
        /// </summary>
        /// <param name="seriesView"></param>
        void Initialize(ISeriesView seriesView);

        /// <summary>
        /// Gets all the points from this chart values
        /// </summary>
        /// <param name="seriesView"></param>
        /// <returns></returns>
        IEnumerable<ChartPoint> GetPoints(ISeriesView seriesView);

        /// <summary>
        /// Called when series view is set
        /// </summary>
        /// <param name="seriesView"></param>
        void InitializeStep(ISeriesView seriesView);

        /// <summary>
        /// Garbage collector, if specified, called at the end of the update cycle
        /// </summary>
        /// <param name="seriesView"></param>
        void CollectGarbage(ISeriesView seriesView);

        /// <summary>
        /// Gets a point tracker from specified view
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        PointTracker GetTracker(ISeriesView view);
    }
}
