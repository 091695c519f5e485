// Stand-in for LiveCharts.Wpf (not served here): the chart and series controls the client's views
// place, holding their series and values; they draw nothing.
using System.Windows;
using System.Windows.Controls;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Wpf
{
    public class SeriesViewModel
    {
        public string Title { get; set; }
    }

    public class TooltipData
    {
        public SeriesViewModel SenderSeries { get; set; }
    }

    public abstract class Series : FrameworkElement, ISeriesView
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            "Values", typeof(IChartValues), typeof(Series), new PropertyMetadata(null));

        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }
    }

    public class ColumnSeries : Series
    {
    }

    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            "Series", typeof(SeriesCollection), typeof(CartesianChart), new PropertyMetadata(null));

        public CartesianChart()
        {
            SetCurrentValue(SeriesProperty, new SeriesCollection());
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        /// <summary>A click on a point; nothing is drawn here, so it is never raised.</summary>
        public event LiveCharts.Events.DataClickHandler DataClick;
    }
}
