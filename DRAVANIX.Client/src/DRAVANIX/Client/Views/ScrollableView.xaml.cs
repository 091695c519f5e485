/*
 * Code-behind for a LiveCharts column chart of upload and download values. The constructor exposes
 * both column series through static fields, a range change resets the axis label format on the
 * view model, and clicking a bar publishes that bar's value on the shared event aggregator.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using LiveCharts;
using LiveCharts.Events;
using LiveCharts.Wpf;
using DRAVANIX.Client.ViewModels;
using CommonServiceLocator;
using Prism.Events;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Model;
using LiveCharts.Defaults;
namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for ScrollableView.xaml
    /// </summary>
    public partial class ScrollableView : UserControl
    {
        /// <summary>
        /// Static, so each newly built view overwrites both fields with its own series; other code
        /// reaches the series of the last view constructed.
        /// </summary>
        public static ColumnSeries UploadSeries;
        public static ColumnSeries DownloadSeries;
        public ScrollableView()
        {
            InitializeComponent();
            UploadSeries = uploadColumnSeries;
            UploadSeries.IsEnabledChanged += UploadSeries_IsEnabledChanged;
            DownloadSeries = downloadColumnSeries;
            DownloadSeries.IsEnabledChanged += DownloadSeries_IsEnabledChanged;
        }

        private void DownloadSeries_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.downloadColumnSeries.Values = DownloadSeries.Values;
        }

        private void UploadSeries_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {    
            this.uploadColumnSeries.Values = UploadSeries.Values;
        }

        private void Axis_OnRangeChanged(RangeChangedEventArgs eventargs)
        {
            var vm = (ScrollableViewModel)this.DataContext;
            var currentRange = eventargs.Range;
            // Axis labels use the "N" number format, so 1234.5 appears as 1,234.50 under an en-US
            // culture.
            vm.Formatter = value =>value.ToString("N");
        }
        /// <summary>
        /// Displays the Details of the Selected Bar from the Chart
        /// </summary>
        /// <param name="chartPoint"></param>
        private void ChartOnDataClick(object sender, ChartPoint chartPoint)
        {
            IEventAggregator ea = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // Subscribers receive the clicked point's Y value, not its index or series.
            ea.GetEvent<ShowSelectedNASOnStaticGraphEvent>().Publish(chartPoint.Y);
        }
    }
}
