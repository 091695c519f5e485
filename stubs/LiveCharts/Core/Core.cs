// Stand-in for the LiveCharts chart library (not served here): the core types that the library files
// in DRAVANIX.Client/src/LiveCharts and the client name. Values collections really hold and report their
// values; the drawing parts are not rendered here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using LiveCharts.Definitions.Charts;
using LiveCharts.Definitions.Series;
using LiveCharts.Helpers;

namespace LiveCharts.Dtos
{
    /// <summary>
    /// Empty in this stub; the LiveCharts CorePoint carries an X and a Y.
    /// </summary>
    public class CorePoint
    {
    }

    /// <summary>
    /// Empty in this stub; in LiveCharts this rectangle carries its left, top, width and height.
    /// </summary>
    public class CoreRectangle
    {
    }

    public class CoreColor
    {
    }

    public class CoreGradientStop
    {
    }

    public class BezierData
    {
    }

    public class LabelEvaluation
    {
    }
}

namespace LiveCharts.Charts
{
    public abstract class ChartCore
    {
    }
}

namespace LiveCharts.Definitions.Charts
{
    public interface IChartView
    {
    }

    public interface IAxisView
    {
    }
}

namespace LiveCharts.Definitions.Series
{
    public interface ISeriesView
    {
        IChartValues Values { get; set; }
    }
}

namespace LiveCharts.Events
{
    public class RangeChangedEventArgs : EventArgs
    {
        public double Range { get; set; }
    }

    public class PreviewRangeChangedEventArgs : RangeChangedEventArgs
    {
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>A value a chart observes: setting it notifies.</summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        private double value;

        public ObservableValue()
        {
        }

        public ObservableValue(double value)
        {
            this.value = value;
        }

        public double Value
        {
            get { return value; }
            set
            {
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

namespace LiveCharts
{
    public class AxisCore
    {
    }

    public class SeparatorElementCore
    {
    }

    public interface IAxisWindow
    {
    }

    public class VisualElementsCollection : NoisyCollection<object>
    {
    }

    /// <summary>A value placed on a chart: its index as X and its value as Y.</summary>
    public class ChartPoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public int Key { get; set; }

        public object Instance { get; set; }

        public ISeriesView SeriesView { get; set; }
    }

    /// <summary>The points a values collection keeps for one series view.</summary>
    public class PointTracker
    {
        public Dictionary<object, ChartPoint> Indexed { get; } = new Dictionary<object, ChartPoint>();
    }

    /// <summary>An observable list that also reports the items added and removed at once.</summary>
    public class NoisyCollection<T> : ObservableCollection<T>, INoisyCollection
    {
        public NoisyCollection()
        {
        }

        public NoisyCollection(IEnumerable<T> items) : base(items)
        {
        }

        public event NoisyCollectionCollectionChanged<object> NoisyCollectionChanged;

        public void AddRange(IEnumerable<object> items)
        {
            InsertRange(Count, items);
        }

        public void InsertRange(int index, IEnumerable<object> collection)
        {
            List<object> items = collection.ToList();
            // Items go in one at a time, so each one raises its own change events; LiveCharts
            // reports an inserted range in one NoisyCollectionChanged.
            foreach (object item in items) InsertItem(index++, (T)item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            NoisyCollectionChanged?.Invoke(
                e.OldItems == null ? Enumerable.Empty<object>() : e.OldItems.Cast<object>(),
                e.NewItems == null ? Enumerable.Empty<object>() : e.NewItems.Cast<object>());
        }
    }

    /// <summary>The values of a series.</summary>
    public class ChartValues<T> : NoisyCollection<T>, IChartValues
    {
        private readonly Dictionary<ISeriesView, PointTracker> trackers = new Dictionary<ISeriesView, PointTracker>();

        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> collection) : base(collection)
        {
        }

        public void Initialize(ISeriesView seriesView)
        {
            GetTracker(seriesView);
        }

        public IEnumerable<ChartPoint> GetPoints(ISeriesView seriesView)
        {
            PointTracker tracker = GetTracker(seriesView);
            for (int index = 0; index < Count; index++)
            {
                T value = this[index];
                ChartPoint point;
                if (!tracker.Indexed.TryGetValue(index, out point))
                {
                    point = new ChartPoint { Key = index, SeriesView = seriesView };
                    tracker.Indexed[index] = point;
                }
                point.Instance = value;
                point.X = index;
                // X is always the index and Y the value itself here; LiveCharts takes both from
                // the mapper configured for the value type.
                point.Y = ToDouble(value);
                yield return point;
            }
        }

        public void InitializeStep(ISeriesView seriesView)
        {
            GetTracker(seriesView);
        }

        public void CollectGarbage(ISeriesView seriesView)
        {
            PointTracker tracker = GetTracker(seriesView);
            foreach (object key in tracker.Indexed.Keys.Where(k => (int)k >= Count).ToList())
                tracker.Indexed.Remove(key);
        }

        public PointTracker GetTracker(ISeriesView view)
        {
            PointTracker tracker;
            if (!trackers.TryGetValue(view, out tracker))
            {
                tracker = new PointTracker();
                trackers[view] = tracker;
            }
            return tracker;
        }

        private static double ToDouble(T value)
        {
            var observable = value as Defaults.ObservableValue;
            if (observable != null) return observable.Value;
            // A value that is neither an ObservableValue nor IConvertible becomes NaN here;
            // LiveCharts throws when a type has no mapper.
            return value is IConvertible ? Convert.ToDouble(value) : double.NaN;
        }
    }

    /// <summary>The series a chart shows.</summary>
    public class SeriesCollection : NoisyCollection<ISeriesView>
    {
    }
}
