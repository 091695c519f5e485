using LiveCharts.Dtos;
using LiveCharts.Charts;

namespace LiveCharts.Definitions.Charts
{
    /// <summary>
    /// Separator visual that live within axes, they are movable, visibles only while running an animation 
    /// </summary>
    public interface ISeparatorElementView
    {
        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        SeparatorElementCore Model { get; }

        /// <summary>
        /// Gets the label model.
        /// </summary>
        /// <value>
        /// The label model.
        /// </value>
        LabelEvaluation LabelModel { get; }

        /// <summary>
        /// Updates the label.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="axis">The axis.</param>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        LabelEvaluation UpdateLabel(string text, AxisCore axis, AxisOrientation source);

        /// <summary>
        /// Called to clear visual.
        /// </summary>
        /// <param name="chart">The chart.</param>
        void Clear(IChartView chart);

        /// <summary>
        /// Placing the visual in a point without animations
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="axis">The axis.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="axisIndex">Index of the axis.</param>
        /// <param name="toLabel">To label.</param>
        /// <param name="toLine">To line.</param>
        /// <param name="tab">The tab.</param>
        void Place(ChartCore chart, AxisCore axis, AxisOrientation direction, int axisIndex, double toLabel,
            double toLine, double tab);

        /// <summary>
        /// Removes this instance from chart
        /// </summary>
        /// <param name="chart"></param>
        void Remove(ChartCore chart);

        /// <summary>
        /// Moves this instance to a new location with an animation
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="axis"></param>
        /// <param name="direction"></param>
        /// <param name="axisIndex"></param>
        /// <param name="toLabel"></param>
        /// <param name="toLine"></param>
        /// <param name="tab"></param>
        void Move(ChartCore chart, AxisCore axis, AxisOrientation direction, int axisIndex, double toLabel, double toLine,
            double tab);

        /// <summary>
        /// Fades this separator in
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <param name="chart">The chart.</param>
        void FadeIn(AxisCore axis, ChartCore chart);

        /// <summary>
        /// Fades the out.
        /// </summary>
        /// <param name="chart">The chart.</param>
        void FadeOutAndRemove(ChartCore chart);
    }
}
