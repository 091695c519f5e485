namespace LiveCharts.Events
{
    /// <summary>
    /// Invoked when a point over is place at a chart, this delegate feeds the sender object and the ChartPoint. 
    /// <para>Note: you need to set a LiveCharts.DataHover property from a Series, to take advantage of this event.</para>
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="chartPoint">The chart point.</param>
    public delegate void DataHoverHandler(object sender, ChartPoint chartPoint);
}
