using System;

namespace LiveCharts
{
    /// <summary>
    /// Specifies the position of the data label on wpf bar charts
    /// </summary>
    public enum BarLabelPosition
    {
        /// <summary>
        /// The data label will be positioned at top of each column, if its in a column chart, if the bar chart is horizontal then label will be located at left of bar
        /// </summary>
        Top,
        /// <summary>
        /// The data label will be positioned in the middle of each column, if the chart is horizontal, this mode is ignored
        /// </summary>
        [Obsolete("Instead use BarLabelPosition.Parallel")]
        Merged,
        /// <summary>
        /// The data label will be located at bottom of each column or between a column, labels will be oriented as the secondary axis
        /// </summary>
        Parallel,
        /// <summary>
        /// The data label will be located at bottom of each column or between a column, labels will be oriented as the primary axis
        /// </summary>
        Perpendicular
    }
}
