namespace LiveCharts.Configurations
{
    /// <summary>
    /// Defines a point evaluator behavior
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IPointEvaluator<in T>
    {
        /// <summary>
        /// Set the actual x and actual y from a given object
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="point"></param>
        void Evaluate(int key, T value, ChartPoint point);
    }
}
