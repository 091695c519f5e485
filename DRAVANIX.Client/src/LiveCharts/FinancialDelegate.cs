namespace LiveCharts
{
    /// <summary>
    /// Financial delegate constructor
    /// </summary>
    /// <param name="current"></param>
    /// <param name="prior"></param>
    /// <returns></returns>
    public delegate bool FinancialDelegate(ChartPoint current, ChartPoint prior);
}
