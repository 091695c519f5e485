/*
 * Builds a historical speed chart from stored logs for a chosen time window and, optionally, one
 * saved NAS entry. On navigation it reads the NAS list from the navigation parameters, reloads
 * every quadrant and speed log through ISavedNASEntryManager, and filters the speed logs to the
 * window. It then groups them into five-minute buckets and publishes one upload and one download
 * series as events, along with formatted averages. NavigationContext must be set by OnNavigatedTo
 * before any refresh, because SetLogValues reads its parameters. A subscribed event carrying a bar
 * value is handled by ShowSelectedNASOnStaticGraph, which finds the matching quadrant log and
 * shows per-NAS average speeds in a message box.
 */
using LiveCharts.Configurations;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Properties;
using DRAVANIX.Client.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DRAVANIX.Client.ViewModels
{
    public class StaticSpeedGraphViewModel : Base.ViewModelBase
    {
        #region Fields
        string ipAddress;
        /// <summary>
        /// Maps an entry id to a list of names; the first name of the first entry seeds
        /// SelectedNASEntry.
        /// </summary>
        Dictionary<long, List<string>> listNAS = null;
        /// <summary>
        /// Key is a NAS name and Value its id; an id of 0 means the refresh does not filter by NAS.
        /// </summary>
        KeyValuePair<string, long> selectedNASEntry;
        ComboBoxItem selectedTimePeriod;
        int selectedIndexTimePeriod;
        ISavedNASEntryManager savedNASManager;
        /// <summary>
        /// Both caches are reloaded by SetLogValues on every refresh, and the bar lookup in
        /// ShowSelectedNASOnStaticGraph reads them instead of reloading.
        /// </summary>
        List<QuadrantLogModel> allQuadrantLogs;
        List<SpeedLogModel> allSpeedLogs;
        LiveCharts.SeriesCollection staticGraphCollection = null;
        Visibility isLogDataAvailable;
        Visibility isGraphVisible;
        readonly string BPS = " bps";
        readonly string KBPS = " kbps";
        readonly string MBPS = " mbps";
        readonly string GBPS = " gbps";
        /// <summary>
        /// Unit thresholds for SetFormatterForLabels are 1024, 1024^2 and 1024^3; a value is
        /// divided by the threshold one step below the range it falls in.
        /// </summary>
        readonly float conversionFactorBytes = 1024;
        readonly double conversionFactorKBytes = Math.Pow(1024, 2);
        readonly double conversionFactorMBytes = Math.Pow(1024, 3);
        string averageUploadDataSpeed;
        string averageDownloadDataSpeed;
        bool isConnected;
        private NavigationContext NavigationContext;
        #endregion

        #region Properties

        /// <summary>
        /// CollectionStaticGraphSeries
        /// </summary>
        public LiveCharts.SeriesCollection StaticGraphCollection
        {
            get { return staticGraphCollection; }
            set { SetProperty(ref staticGraphCollection, value); }
        }

        public string IPAddress
        {
            get { return ipAddress; }
            set
            {
                SetProperty(ref ipAddress, value);
            }
        }

        public ComboBoxItem SelectedTimePeriod
        {
            get { return selectedTimePeriod; }
            set
            {
                SetProperty(ref selectedTimePeriod, value);
            }
        }

        public Dictionary<long, List<string>> ListNAS
        {
            get { return listNAS; }
            set
            {
                SetProperty(ref listNAS, value);
            }
        }

        public KeyValuePair<string, long> SelectedNASEntry
        {
            get { return selectedNASEntry; }
            set
            {
                SetProperty(ref selectedNASEntry, value);
            }
        }

        public int SelectedIndexTimePeriod
        {
            get { return selectedIndexTimePeriod; }
            set
            {
                SetProperty(ref selectedIndexTimePeriod, value);
            }
        }

        public ICommand RefreshLiveChartDataCommand { get; private set; }

        public Visibility IsLogDataAvailable
        {
            get { return isLogDataAvailable; }
            set { SetProperty(ref isLogDataAvailable, value); }
        }

        public Visibility IsGraphVisible
        {
            get { return isGraphVisible; }
            set { SetProperty(ref isGraphVisible, value); }
        }
        public string AverageUploadDataSpeed
        {
            get { return averageUploadDataSpeed; }
            set { SetProperty(ref averageUploadDataSpeed, value); }
        }

        public string AverageDownloadDataSpeed
        {
            get { return averageDownloadDataSpeed; }
            set { SetProperty(ref averageDownloadDataSpeed, value); }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                SetProperty(ref isConnected, value);
            }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public StaticSpeedGraphViewModel(ISavedNASEntryManager savedNASManager)
        {
            this.savedNASManager = savedNASManager;
            // The command reruns the whole reload, filter and plot sequence, and because it calls
            // SetLogValues it needs NavigationContext already set by OnNavigatedTo.
            RefreshLiveChartDataCommand = new DelegateCommand(ExecuteRefreshLiveChartDataCommand);
            allQuadrantLogs = new List<QuadrantLogModel>();
            allSpeedLogs = new List<SpeedLogModel>();

            StaticGraphCollection = new LiveCharts.SeriesCollection();
            SelectedIndexTimePeriod = 0;

            var gradientBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1)
            };
            gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(33, 148, 241),
                0));
            gradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));

            // The event payload is a speed value, which is matched against quadrant averages
            // rather than used as an id.
            this.EventAggregator.GetEvent<ShowSelectedNASOnStaticGraphEvent>().Subscribe(ShowSelectedNASOnStaticGraph);
        }


        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            UpdateViewStack("");
            // Stored before the refresh because SetLogValues reads its parameters; the time period
            // index is also reset to the first option on each navigation.
            NavigationContext = navigationContext;
            SelectedIndexTimePeriod = 0;
            ExecuteRefreshLiveChartDataCommand();
        }

        private void SetLogValues()
        {
            var parameters = NavigationContext.Parameters;
            // The NAS list parameter is optional; when it is absent, the previous ListNAS and
            // SelectedNASEntry stay in place.
            if (parameters.Any(p => p.Key == "ListNASForConnectionLogParam"))
            {
                ListNAS = (Dictionary<long, List<string>>)(parameters["ListNASForConnectionLogParam"]);
                // Defaults the selection to the first dictionary entry, using its first name as
                // the key and its id as the value.
                SelectedNASEntry = new KeyValuePair<string, long>(ListNAS.FirstOrDefault().Value.FirstOrDefault(), ListNAS.FirstOrDefault().Key);
            }
            allQuadrantLogs = savedNASManager.GetAllQuadrantLog();
            allSpeedLogs = savedNASManager.GetAllSpeedGraphLog();
            // The plotted series are delivered through events in PlotStaticGraph rather than added
            // to this collection.
            StaticGraphCollection.Clear();
        }
        private void ExecuteRefreshLiveChartDataCommand()
        {
            SetLogValues();
            var filterTime = GetFilteredTime();
            DateTime endTime = DateTime.Now;
            // The window is inclusive at both ends; for example, "1 hour" at time T keeps logs
            // stamped from T minus one hour through T.
            DateTime startTime = endTime - filterTime;
            var filterSpeedList = new List<SpeedLogModel>();
            foreach (var item in allSpeedLogs)
            {
                if (item.TimeStamp != null)
                {
                    // TimeStamp is read as DateTime ticks; logs with no timestamp are skipped
                    // entirely.
                    DateTime date = new DateTime((long)item.TimeStamp);
                    // A selected id of 0 keeps every NAS; otherwise a log must also match the
                    // selected name, compared by NasName rather than by id.
                    if (SelectedNASEntry.Value == 0)
                    {
                        if (date <= endTime && date >= startTime)
                            filterSpeedList.Add(item);
                    }
                    else
                    {
                        if (date <= endTime && date >= startTime && item.NasName == SelectedNASEntry.Key)
                            filterSpeedList.Add(item);
                    }
                }
            }
            // startTime becomes the start of the first bucket, and PlotStaticGraph advances its
            // own copy of it.
            PlotStaticGraph(filterSpeedList, filterTime, startTime);
        }

        private TimeSpan GetFilteredTime()
        {
            var timeSpan = new TimeSpan(168, 0, 0);
            // Requires SelectedTimePeriod to be set with a string Tag; matching is
            // case-insensitive through ToLower, and any unlisted tag keeps the default of 168
            // hours (7 days).
            switch (((String)SelectedTimePeriod.Tag).ToLower())
            {
                case "30 mins":
                    timeSpan = new TimeSpan(0, 30, 0);
                    break;
                case "1 hour":
                    timeSpan = new TimeSpan(1, 0, 0);
                    break;
                case "6 hours":
                    timeSpan = new TimeSpan(6, 0, 0);
                    break;
                case "12 hours":
                    timeSpan = new TimeSpan(12, 0, 0);
                    break;
                case "1 day":
                    timeSpan = new TimeSpan(24, 0, 0);
                    break;
                case "2 days":
                    timeSpan = new TimeSpan(48, 0, 0);
                    break;
                case "3 days":
                    timeSpan = new TimeSpan(72, 0, 0);
                    break;
                case "4 days":
                    timeSpan = new TimeSpan(96, 0, 0);
                    break;
                case "5 days":
                    timeSpan = new TimeSpan(120, 0, 0);
                    break;
                case "6 days":
                    timeSpan = new TimeSpan(144, 0, 0);
                    break;
                case "7 days":
                    timeSpan = new TimeSpan(168, 0, 0);
                    break;
            }
            return timeSpan;
        }

        private void PlotStaticGraph(List<SpeedLogModel> logModel, TimeSpan filterTime, DateTime actualTimeDuration)
        {
            try
            {
                //Step1: Make list of quadrant log id
                List<Int64> plottedQuadrantLogIds = new List<Int64>();
                // dataSeriesList collects upload (Tx) points and dataSeriesDownloadList collects
                // download (Rx) points; every add below touches both, so the two series always
                // have the same length.
                List<double> dataSeriesList = new List<double>();
                List<double> dataSeriesDownloadList = new List<double>();
                // Cleared first so that an empty refresh shows no averages left over from an
                // earlier one.
                AverageDownloadDataSpeed = string.Empty;
                AverageUploadDataSpeed = string.Empty;

                if (logModel.Count > 0)
                {
                    //Step 2: Calculated iteration to show log as per 5 minute interval. to add as per time stamp
                    //Take actual 5 mins Timespan
                    TimeSpan fiveMinuteInterval = new TimeSpan(0, 5, 0);
                    //Suppose someone chose 30 mins then 30mins/5mins = 6 so this loop will execute 6 times to show log as per 5 mins interval
                    long numberOfFiveMinuteIterations = filterTime.Ticks / fiveMinuteInterval.Ticks;
                    //Now start the loop and check if any time between @actualTime and @actualTime + 5 mins then add in final list
                    for (int i = 0; i < numberOfFiveMinuteIterations; i++)
                    {
                        bool isEmpty = true;
                        // Both bucket ends are inclusive, so a log stamped exactly on a boundary
                        // falls in two buckets; plottedQuadrantLogIds stops its quadrant from
                        // being plotted twice.
                        var listOfLogs = logModel.Where(x => x.TimeStamp >= actualTimeDuration.Ticks && x.TimeStamp <= (actualTimeDuration.Ticks + fiveMinuteInterval.Ticks)).ToList();
                        if (listOfLogs.Count >= 1)
                        {
                            //Step 3: from logModel which is a filtered list, Having same quadrant id
                            var dataLogs = listOfLogs.Select(x => x.QuadrantLogId).Distinct().ToList();
                            // One point is added per quadrant not seen in an earlier bucket, so a
                            // bucket can contribute several points and a series can be longer than
                            // the bucket count; for example, 1 hour gives 12 buckets, but two new
                            // quadrants in one bucket make 13 points.
                            foreach (var item in dataLogs)
                            {
                                //checking whether same id has multiple speed logs, we iterate until list size because we want avg speed
                                if (!plottedQuadrantLogIds.Contains((long)item))
                                {
                                    isEmpty = false;
                                    plottedQuadrantLogIds.Add((Int64)item);
                                    //Adding averaga speed of that quadrant log in a collection
                                    dataSeriesList.Add((double)allQuadrantLogs.Where(x => x.Id == item).First().TxAvgSpeed);
                                    dataSeriesDownloadList.Add((double)allQuadrantLogs.Where(x => x.Id == item).First().RxAvgSpeed);

                                }
                            }
                        }
                        else
                        {
                            // A bucket with no logs still adds one zero point per series, so empty
                            // time stays visible on the chart.
                            isEmpty = false;
                            dataSeriesList.Add(0);
                            dataSeriesDownloadList.Add(0);
                        }
                        // Reached when the bucket had logs but every quadrant in it was already
                        // plotted; a zero point is added so the bucket still appears.
                        if (isEmpty)
                        {
                            dataSeriesList.Add(0);
                            dataSeriesDownloadList.Add(0);
                        }
                        actualTimeDuration = actualTimeDuration + fiveMinuteInterval;
                    }
                    // Any log in the window shows the graph, even if every point ends up zero.
                    IsLogDataAvailable = Visibility.Hidden;
                    IsGraphVisible = Visibility.Visible;
                }
                else
                {
                    IsLogDataAvailable = Visibility.Visible;
                    IsGraphVisible = Visibility.Hidden;
                }

                // Zero points are left out of the averages; for example, download points 0, 2048
                // and 4096 average to 3072, shown as "3 kbps". With no positive point, the text
                // stays empty.
                AverageDownloadDataSpeed = dataSeriesDownloadList != null && dataSeriesDownloadList.Any(u => u > 0) ? SetFormatterForLabels(dataSeriesDownloadList.Where(d => d > 0).Average()) : string.Empty;
                AverageUploadDataSpeed = dataSeriesList != null && dataSeriesList.Any(u => u > 0) ? SetFormatterForLabels(dataSeriesList.Where(d => d > 0).Average()) : string.Empty;

                //Publishing the graph values
                this.EventAggregator.GetEvent<RefreshUploadStaticGraphValuesEvent>().Publish(new LiveCharts.ChartValues<double>(dataSeriesList));
                // The chart receives both series only through these two events, upload first and
                // then download, not through StaticGraphCollection.
                this.EventAggregator.GetEvent<RefreshDownloadStaticGraphValuesEvent>().Publish(new LiveCharts.ChartValues<double>(dataSeriesDownloadList));

            }
            catch (Exception ex)
            {
                // Any exception stops the plot before publishing, and the properties keep whatever
                // values were set before the failure.
                var msg = ex.Message;
            }

        }

        public string SetFormatterForLabels(double maxSpeed)
        {
            // Example: 1536 gives "1.5 kbps" and 3,145,728 gives "3 mbps"; values under 1024 are
            // shown unscaled, rounded to two decimals.
            if (maxSpeed < conversionFactorBytes)
            {
                return Math.Round(maxSpeed, 2) + BPS;
            }
            else if (maxSpeed < (conversionFactorKBytes))
            {
                return Math.Round((maxSpeed / conversionFactorBytes), 2) + KBPS;
            }
            else if (maxSpeed < (conversionFactorMBytes))
            {
                return Math.Round((maxSpeed / conversionFactorKBytes), 2) + MBPS;
            }
            else
            {
                return Math.Round((maxSpeed / conversionFactorMBytes), 2) + GBPS;
            }
        }

        public async void ShowSelectedNASOnStaticGraph(double selectedBar)
        {
            // Matching uses exact decimal equality against either average, since the event carries
            // only the bar's value; the first matching quadrant is used, and if none matches
            // nothing is shown.
            var selectedQuadrant = allQuadrantLogs.Where(x => x.RxAvgSpeed == (decimal)selectedBar || x.TxAvgSpeed == (decimal)selectedBar).FirstOrDefault();
            var selectedQuadrant2 = allQuadrantLogs.Where(x => x.RxAvgSpeed == (decimal)selectedBar || x.TxAvgSpeed == (decimal)selectedBar).ToList();

            char uploadArrow = '\u2191';
            char downloadArrow = '\u2193';



            if (selectedQuadrant != null)
            {
                List<SpeedLogModel> listLogs = new List<SpeedLogModel>();
                // The speed logs under the quadrant are grouped by NAS entry, so each entry gets
                // one line in the message.
                var speedLogsInThatQudrant = this.allSpeedLogs.Where(x => x.QuadrantLogId == selectedQuadrant.Id).ToList();
                var listSpeedLogsGrouped = speedLogsInThatQudrant.GroupBy(s => s.NasEntryId).ToList();
                listSpeedLogsGrouped.ForEach(group =>
                {
                    // A null speed counts as 0 in the sum but still counts in the divisor; for
                    // example, Rx values of 100 and null average to 50. The name is taken from the
                    // first log in the group.
                    var avgCounter = speedLogsInThatQudrant.Where(u => u.NasEntryId == group.Key).Count();
                    listLogs.Add(new SpeedLogModel
                    {
                        RxAvgSpeed = speedLogsInThatQudrant.Where(u => u.NasEntryId == group.Key).Sum(t => t.RxAvgSpeed ?? 0) / avgCounter,
                        TxAvgSpeed = speedLogsInThatQudrant.Where(u => u.NasEntryId == group.Key).Sum(t => t.TxAvgSpeed ?? 0) / avgCounter,
                        NasName = speedLogsInThatQudrant.Where(u => u.NasEntryId == group.Key).First().NasName
                    });
                }
                );
                string titleMessage = "";
                string displayMessage = string.Empty;
                // More than one entry uses the multi-NAS format with the count filled in; one or
                // zero entries use the single-NAS text.
                titleMessage = listLogs.Count() > 1 ? string.Format(Strings.SpeedGraph_MultipleNasConnected, listLogs.Count()) : Strings.SpeedGraph_OneNasConnected;

                foreach (var item in listLogs)
                {
                    
                    // Each line reads the name, then a down arrow with the Rx average, then an up
                    // arrow with the Tx average, with both speeds formatted by
                    // SetFormatterForLabels.
                    displayMessage = displayMessage + item.NasName + "   "
                        + downloadArrow + " "
                        + SetFormatterForLabels((double)item.RxAvgSpeed) + "  "
                        + uploadArrow+" "
                        + SetFormatterForLabels((double)item.TxAvgSpeed)
                        + Environment.NewLine;
                }
                // The method is async void, so the publisher does not wait for the message box,
                // and an exception here is not returned to it.
                await ShowMessageBoxOnUIThread(displayMessage, MessageBoxTypeOptions.GenericMessage, titleMessage);

            }
        }
    }
}
