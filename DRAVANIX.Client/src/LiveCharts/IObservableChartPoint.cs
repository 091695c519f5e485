using System;

namespace LiveCharts
{
    /// <summary>
    /// Defines an observable point
    /// </summary>
    /// <remarks>Instead use INotifyPropertyChanged, if this interface is used, LiveCharts will use the PointChanged to notify changes</remarks>
    [Obsolete("Use INotifyPropertyChangedInstead")]
    public interface IObservableChartPoint
    {
        /// <summary>
        /// Notifies when the state of this object has changed
        /// </summary>
        event Action PointChanged;
    }
}
