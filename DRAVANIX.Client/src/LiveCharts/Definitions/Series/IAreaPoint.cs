namespace LiveCharts.Definitions.Series
{
    /// <summary>
    /// Area point behavior
    /// </summary>
    public interface IAreaPoint
    {
        /// <summary>
        /// Gets the point diameter.
        /// </summary>
        /// <returns></returns>
        double GetPointDiameter();
    }
}
