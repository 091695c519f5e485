/*
 * Splits two long bandwidth series, download and upload, into 72-value slides for a chart, and
 * keeps the axis scale, the labels and the time caption in step with the slide shown. Each full
 * series arrives through its own event-aggregator subscription. Each handler stores the whole
 * series, jumps to the slide holding its last positive value and pushes that slide to the series
 * exposed by ScrollableView. The Next and Previous commands move the shared 1-based slideCount and
 * cut a new slide from the stored series, filling indexes past the end with zeros. After a slide
 * changes, its largest value picks the unit and the y-axis range, and the buttons and caption are
 * recomputed from downloadCollection and slideCount.
 */
using AutoMapper;
using LiveCharts;
using Prism.Commands;
using DRAVANIX.Client.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DRAVANIX.Client.ViewModels
{
    public class ScrollableViewModel : Base.ViewModelBase
    {
        #region Launching Variables
        private Func<double, string> _formatter;
        private Func<double, string> yFormatter;
        private double yAxisSteps;
        private double yAxisMaxValue;

        /// <summary>
        /// Width of the From/To window in x-axis units. Whenever OnPropertyChanged clamps either
        /// end, it resets the other end so that To - From equals this width.
        /// </summary>
        public double ScrollRange = 5;

        private double _from;
        private double _to;
        private double xaxisSection = 0;
        /// <summary>
        /// 1-based number of the slide on screen, shared by both refresh handlers and both
        /// commands. Slide n covers indexes 72*(n-1) through 72*n-1 of the full series.
        /// </summary>
        private int slideCount = 1;
        private Visibility showNextSlideButton;
        private Visibility showPreviousSlideButton;
        private string timeDurationDisplay;
        /// <summary>
        /// Largest value on the current upload slide. RefreshUploadStaticGraphValues saves it so
        /// that the download handler can scale the y-axis to whichever series peaks higher.
        /// </summary>
        private double maxSpeedUpload = 0.0;
        /// <summary>
        /// currentTime is the end of the newest slide's time span. leftTime and rightTime are the
        /// caption's bounds, and UpdateDisplayTimeDuration derives both from currentTime.
        /// </summary>
        private DateTime
            currentTime,
            leftTime,
            rightTime;

        /// <summary>
        /// Full download series as last received. DownloadStaticGraphCollection holds only the
        /// slide cut from it.
        /// </summary>
        private LiveCharts.ChartValues<double> downloadCollection = new ChartValues<double>();
        private LiveCharts.ChartValues<double> uploadStaticGraphCollection;

        private LiveCharts.ChartValues<double> uploadCollection = new ChartValues<double>();
        /// <summary>
        /// Headroom above the peak: the y-axis maximum is the peak times 1.1.
        /// </summary>
        private readonly double multiPlicationFactor = 1.1;
        private readonly string BPS = " bps";
        private readonly string KBPS = " kbps";
        private readonly string MBPS = " mbps";
        private readonly string GBPS = " gbps";
        /// <summary>
        /// Unit thresholds and divisors. Peaks below 1024 show as bps. Below 1024^2 they show as
        /// kbps divided by 1024, below 1024^3 as mbps divided by 1024^2, and otherwise as gbps
        /// divided by 1024^3.
        /// </summary>
        private readonly float conversionFactorBytes = 1024;
        private readonly double conversionFactorKBytes = Math.Pow(1024, 2);
        private readonly double conversionFactorMBytes = Math.Pow(1024, 3);
        private LiveCharts.ChartValues<double> downloadStaticGraphCollection = new ChartValues<double>();

        public double XaxisSection
        {
            get { return xaxisSection; }
            set { SetProperty(ref xaxisSection, value); }
        }

       
        public Visibility ShowNextSlideButton
        {
            get { return showNextSlideButton; }
            set { SetProperty(ref showNextSlideButton, value); }
        }

        public Visibility ShowPreviousSlideButton
        {
            get { return showPreviousSlideButton; }
            set { SetProperty(ref showPreviousSlideButton, value); }
        }

        public string TimeDurationDisplay
        {
            get { return timeDurationDisplay; }
            set { SetProperty(ref timeDurationDisplay, value); }
        }

        public object Mapper { get; set; }

        public LiveCharts.ChartValues<double> UploadStaticGraphCollection
        {
            get { return uploadStaticGraphCollection; }
            set { SetProperty(ref uploadStaticGraphCollection, value); }
        }

        public LiveCharts.ChartValues<double> DownloadStaticGraphCollection
        {
            get { return downloadStaticGraphCollection; }
            set { SetProperty(ref downloadStaticGraphCollection, value); }
        }
        #endregion

        #region Public Variables


       
        public double From
        {
            get { return _from; }
            set { _from = value; OnPropertyChanged("From"); }
        }

       
        public double To
        {
            get { return _to; }
            set { _to = value; OnPropertyChanged("To"); }
        }

        public double YAxisMaxValue
        {
            get { return yAxisMaxValue; }
            set { SetProperty(ref yAxisMaxValue, value); }
        }

        public double YAxisSteps
        {
            get { return yAxisSteps; }
            set { SetProperty(ref yAxisSteps, value); }
        }

        public Func<double, string> YFormatter
        {
            get { return yFormatter; }
            set { SetProperty(ref yFormatter, value); }
        }



        public Func<double, string> Formatter
        {
            get { return _formatter; }
            set { _formatter = value; OnPropertyChanged("Formatter"); }
        }



        /// <summary>
        /// This class raises its own event from OnPropertyChanged, and only From, To and Formatter
        /// use it. The other properties notify through SetProperty instead.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Keeps the From/To window inside the current upload slide before raising PropertyChanged.
        /// Example: with 72 values and ScrollRange 5, setting To to 80 gives From 67 and To 72, and
        /// setting From to -3 gives From 0 and To 5. A value already in range changes only its own
        /// end.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // Both clamps read UploadStaticGraphCollection.Count, so From and To need an upload
            // slide to have been assigned before they are set.
            if (propertyName == "To")
            {
                if (_to < ScrollRange)
                {
                    _to = ScrollRange;
                    _from = 0;
                }

                if (_to > UploadStaticGraphCollection.Count)
                {
                    _to = UploadStaticGraphCollection.Count;
                    _from = UploadStaticGraphCollection.Count - ScrollRange;
                }
            }
            else if (propertyName == "From")
            {
                if (_from < 0)
                {
                    _from = 0;
                    _to = ScrollRange;
                }

                if (_from > UploadStaticGraphCollection.Count - ScrollRange)
                {
                    _from = UploadStaticGraphCollection.Count - ScrollRange;
                    _to = UploadStaticGraphCollection.Count;
                }
            }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Public Commands
        public ICommand PreviousGraphSlideCommand { get; private set; }

        public ICommand NextGraphSlideCommand { get; private set; }
        #endregion

        #region Constructor
        public ScrollableViewModel()
        {
            PreviousGraphSlideCommand = new DelegateCommand(ExecutePreviousGraphSlideCommand);
            NextGraphSlideCommand = new DelegateCommand(ExecuteNextGraphSlideCommand);
            // Both handlers write slideCount, so whichever series event arrives last decides the
            // slide shown.
            this.EventAggregator.GetEvent<EventAggregator.RefreshDownloadStaticGraphValuesEvent>().Subscribe(RefreshDownloadStaticGraphValues);
            this.EventAggregator.GetEvent<EventAggregator.RefreshUploadStaticGraphValuesEvent>().Subscribe(RefreshUploadStaticGraphValues);

            // Uses the standard numeric format N, which groups digits and uses the culture's
            // default number of decimals.
            Formatter = value => value.ToString("N");
            
            // Writes the backing fields directly, so the clamping in OnPropertyChanged does not
            // run while UploadStaticGraphCollection is still null.
            _from = 0;
            _to = ScrollRange;
            currentTime = DateTime.Now;

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Advances one slide in both series. Example: with 72 values shown on slide 1, startValues
        /// is 72, slideCount becomes 2, and indexes 72 through 143 are copied from each full
        /// series.
        /// </summary>
        private void ExecuteNextGraphSlideCommand()
        {
            try
            {
                // Uses the shown slide's length times the slide number before the increment, which
                // gives the first index of the next slide when slides hold 72 values.
                int startValues = DownloadStaticGraphCollection.Count * slideCount;

                slideCount++;

                var filteredDownloadValues = new LiveCharts.ChartValues<double>();

                for(int i= startValues; i < startValues + 72; ++i)
                {
                    // ElementAtOrDefault yields 0 past the end, so a partial last slide is filled
                    // with zeros up to 72 values. A stored 0 also takes this branch and stays 0.
                    if (downloadCollection.ElementAtOrDefault(i) != 0) {
                        filteredDownloadValues.Add(downloadCollection[i]);
                    }
                    else
                    {
                        filteredDownloadValues.Add(0);
                    }

                }

                DownloadStaticGraphCollection = filteredDownloadValues;

                var filteredUploadValues = new LiveCharts.ChartValues<double>();

                for (int i = startValues; i < startValues + 72; ++i)
                {
                    if (uploadCollection.ElementAtOrDefault(i) != 0)
                    {
                        filteredUploadValues.Add(uploadCollection[i]);
                    }
                    else
                    {
                        filteredUploadValues.Add(0);
                    }
                    
                }

                UploadStaticGraphCollection = filteredUploadValues;


                UpdateVisibilityOfButtons();

                UpdateDisplayTimeDuration();

                ScrollableView.DownloadSeries.Values = filteredDownloadValues;
                // IsEnabled is toggled rather than set, so its value alternates on every slide
                // update.
                ScrollableView.DownloadSeries.IsEnabled = !ScrollableView.DownloadSeries.IsEnabled;

                ScrollableView.UploadSeries.Values = filteredUploadValues;
                ScrollableView.UploadSeries.IsEnabled = !ScrollableView.UploadSeries.IsEnabled;

                // Both new slides hold 72 values, so Max never runs on an empty list. An all-zero
                // slide skips rescaling and keeps the previous unit and axis range.
                if (filteredDownloadValues.Count > 0)
                {
                    double maxSpeed = filteredDownloadValues.Max();
                    if (filteredUploadValues.Max() > maxSpeed)
                    {
                        maxSpeed = filteredUploadValues.Max();
                    }

                    if (maxSpeed > 0)
                    {
                        SetFormatterForLabels(maxSpeed);
                        SetXAxisSection();
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception stops the remaining steps and is not rethrown. Steps already done,
                // including the slideCount change, remain in effect.
                string s = ex.Message;
            }
        }

        /// <summary>
        /// With 72 or fewer download values there is only one slide, so both buttons hide. The
        /// Previous button shows on every slide except the first.
        /// </summary>
        private void UpdateVisibilityOfButtons()
        {
            if(downloadCollection.Count > 72)
            {

                // A partial last page counts as a page: 150 or 216 values give 3 pages, so Next
                // hides on page 3.
                if((downloadCollection.Count + 71)/72 > slideCount)
                {
                    ShowNextSlideButton = System.Windows.Visibility.Visible;
                }
                else
                {
                    ShowNextSlideButton = System.Windows.Visibility.Hidden;
                }

                if (slideCount != 1)
                {
                    ShowPreviousSlideButton = System.Windows.Visibility.Visible;
                }
                else
                {
                    ShowPreviousSlideButton = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                ShowNextSlideButton = System.Windows.Visibility.Hidden;
                ShowPreviousSlideButton = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Steps back one slide by decrementing slideCount first, then copying the 72 indexes that
        /// end at DownloadStaticGraphCollection.Count * slideCount. Example: from slide 3 with 72
        /// values shown, slideCount becomes 2 and indexes 72 through 143 are copied.
        /// </summary>
        private void ExecutePreviousGraphSlideCommand()
        {
            try
            {

                slideCount--;

                // This method does not reassign DownloadStaticGraphCollection or
                // UploadStaticGraphCollection. Their counts, which this arithmetic and
                // SetXAxisSection read, still come from the slide built earlier.
                int startValues = DownloadStaticGraphCollection.Count * slideCount;

                var filteredDownloadValues = new LiveCharts.ChartValues<double>();
                for (int i = startValues - 72; i < startValues; ++i)
                {
                    if (downloadCollection.ElementAtOrDefault(i) != 0)
                    {
                        filteredDownloadValues.Add( downloadCollection[i] );
                    }
                    else
                    {
                        filteredDownloadValues.Add(0);
                    }

                }

                var filteredUploadValues = new LiveCharts.ChartValues<double>();
                for (int i = (startValues-72); i < startValues; ++i)
                {
                   
                    if (uploadCollection.ElementAtOrDefault(i) != 0)
                    {
                        filteredUploadValues.Add( uploadCollection[i] );
                    }
                    else
                    {
                        filteredUploadValues.Add(0);
                    }
                }

                UpdateVisibilityOfButtons();

                UpdateDisplayTimeDuration();

                ScrollableView.DownloadSeries.Values = filteredDownloadValues;
                ScrollableView.DownloadSeries.IsEnabled = !ScrollableView.DownloadSeries.IsEnabled;

                ScrollableView.UploadSeries.Values = filteredUploadValues;
                ScrollableView.UploadSeries.IsEnabled = !ScrollableView.UploadSeries.IsEnabled;
                if (filteredDownloadValues.Count > 0)
                {
                    double maxSpeed = filteredDownloadValues.Max();
                    if (filteredUploadValues.Max() > maxSpeed)
                    {
                        maxSpeed = filteredUploadValues.Max();
                    }

                    if (maxSpeed > 0)
                    {
                        SetFormatterForLabels(maxSpeed);
                        SetXAxisSection();
                    }
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;                
            }
        }
       
        /// <summary>
        /// Ignores null or empty input. Otherwise it keeps the whole series, moves to the slide
        /// holding the last positive value and restamps currentTime, so the caption counts back
        /// from the moment of this refresh.
        /// </summary>
        private void RefreshDownloadStaticGraphValues(LiveCharts.ChartValues<double> downloadGraphCollection)
        {
            if (downloadGraphCollection != null && downloadGraphCollection.Count > 0)
            {
                downloadCollection = downloadGraphCollection;

                // LastOrDefault returns the last positive value, and IndexOf returns the first
                // index holding that value. With no positive value, 0 is looked up instead.
                // Example: a result of 150 gives slideCount 150/72+1 = 3.
                int lastNonZeroIndex = downloadCollection.IndexOf(downloadCollection.LastOrDefault(x=> x > 0));

                slideCount = (lastNonZeroIndex / 72)+1;

                DownloadStaticGraphCollection = GetPageValues(downloadGraphCollection, slideCount);
               
               
                currentTime = DateTime.Now;

                UpdateVisibilityOfButtons();

                UpdateDisplayTimeDuration();

                ScrollableView.DownloadSeries.Values = DownloadStaticGraphCollection;
                ScrollableView.DownloadSeries.IsEnabled = !ScrollableView.DownloadSeries.IsEnabled;

                // Scales the y-axis to the larger of this slide's peak and the upload peak saved
                // by the last upload refresh.
                if(DownloadStaticGraphCollection.Count > 0)
                {
                    double maxSpeed = DownloadStaticGraphCollection.Max();
                    if (maxSpeedUpload > maxSpeed)
                    {
                        maxSpeed = maxSpeedUpload;
                    }

                    if (maxSpeed > 0)
                    {
                        SetFormatterForLabels(maxSpeed);
                        SetXAxisSection();
                    }
                }

              
            }
        }

        /// <summary>
        /// Handles the upload series like the download handler, with three differences. It does not
        /// restamp currentTime or the caption, and it does not rescale the y-axis. It stores the
        /// slide's peak in maxSpeedUpload for the next download refresh to use.
        /// </summary>
        private void RefreshUploadStaticGraphValues(LiveCharts.ChartValues<double> graphCollection)
        {
            if (graphCollection != null && graphCollection.Count > 0)
            {
                int lastNonZeroIndex = graphCollection.IndexOf(graphCollection.LastOrDefault(x => x > 0));
                slideCount = (lastNonZeroIndex / 72) + 1;
                uploadCollection = graphCollection;

                UploadStaticGraphCollection = GetPageValues(graphCollection, slideCount);

                UpdateVisibilityOfButtons();

                ScrollableView.UploadSeries.Values = UploadStaticGraphCollection;
                ScrollableView.UploadSeries.IsEnabled = !ScrollableView.UploadSeries.IsEnabled;
                // GetPageValues returns a non-empty list for non-empty input, so Max does not
                // throw here.
                maxSpeedUpload = UploadStaticGraphCollection.Max();


            }
        }

        /// <summary>
        /// Cuts slide slideCount out of graphCollection, using a slide size of 72, or the whole
        /// count when there are 72 or fewer values. Example: 150 values and slide 3 copy indexes
        /// 144 through 149 and add 66 zeros for indexes 150 through 215, giving 72 values. Empty
        /// input returns an empty list.
        /// </summary>
        private LiveCharts.ChartValues<double> GetPageValues(LiveCharts.ChartValues<double> graphCollection, int slideCount)
        {

            LiveCharts.ChartValues<double> chartValues = new LiveCharts.ChartValues<double>();

            if (graphCollection.Count > 0)
            {
                int noOfElements = 0;

                if (graphCollection.Count > 72)
                {
                    noOfElements = 72;
                }
                else
                {
                    noOfElements = graphCollection.Count;
                }
                int i = noOfElements*(slideCount - 1);
                for (; i < noOfElements * (slideCount-1) + noOfElements; i++)
                {
                    if (graphCollection.ElementAtOrDefault(i)!=0)
                    {
                        chartValues.Add(graphCollection[i]);
                    }
                    else
                    {
                        chartValues.Add(0);
                    }
                }
            }
            
           
            return chartValues;

        }
        /// <summary>
        /// Builds the caption from currentTime and treats each 72-value slide as six hours.
        /// </summary>
        public void UpdateDisplayTimeDuration()
        {

            rightTime = currentTime;


            if (downloadCollection.Count > 72)
            {
                int noOfSets = downloadCollection.Count / 72;

                // Example: 144 values make 2 slides. Slide 1 runs from 12 hours to 6 hours before
                // currentTime, and slide 2 covers the last 6 hours. noOfSets rounds down, so a
                // partial last slide is not counted.
                TimeSpan leftTimeValue = new TimeSpan(((noOfSets  - slideCount+1) * 6), 0, 0);
                leftTime = currentTime - leftTimeValue;

                TimeSpan additionValue = new TimeSpan(6, 0, 0);
                rightTime = leftTime + additionValue;
            }
            else
            {
                // With 72 or fewer values, the span depends on the count in groups of six. 6 to 11
                // values give 30 minutes, 12 to 17 give one hour, and 72 gives six hours. Any
                // other count keeps leftTime from the previous call, while rightTime stays at
                // currentTime.
                int noOfSets = downloadCollection.Count / 6;

                if (noOfSets == 1)
                {
                    TimeSpan leftTimeValue = new TimeSpan(0, 30, 0);
                    leftTime = currentTime - leftTimeValue;
                }

                if (noOfSets == 2)
                {
                    TimeSpan leftTimeValue = new TimeSpan(1, 0, 0);
                    leftTime = currentTime - leftTimeValue;

                }

                if (noOfSets == 12)
                {
                    TimeSpan leftTimeValue = new TimeSpan(6, 0, 0);
                    leftTime = currentTime - leftTimeValue;
                }
            }

            // hh and tt format the time on a 12-hour clock with an AM/PM designator.
            TimeDurationDisplay = leftTime.ToString("dd MMM yy-hh:mm tt") + " - " + rightTime.ToString("dd MMM yy-hh:mm tt");

        }

        /// <summary>
        /// Only upload slide lengths of 6, 12, 72, 144 and 288 move the section. For those it is
        /// placed at count - 0.5, so 72 values give 71.5, half a step past the last index 71. Any
        /// other length leaves XaxisSection unchanged.
        /// </summary>
        private void SetXAxisSection()
        {
            int totalCount = UploadStaticGraphCollection.Count;

            if(totalCount == 6)
            {
                XaxisSection = totalCount - 0.5;
            }
            if (totalCount == 12)
            {
                XaxisSection = totalCount - 0.5;
            }

            if (totalCount == 72)
            {
                XaxisSection = totalCount - 0.5;
            }

            if (totalCount == 144)
            {
                XaxisSection = totalCount - 0.5;
            }

            if (totalCount == 288)
            {
                XaxisSection = totalCount - 0.5;
            }
        }

        /// <summary>
        /// Picks the unit from the peak. Example: 5,000,000 is at least 1024^2 but below 1024^3, so
        /// labels use mbps and divide by 1,048,576, and that value reads 4.77 mbps.
        /// </summary>
        public void SetFormatterForLabels(double maxSpeed)
        {
            if (maxSpeed < conversionFactorBytes)
            {
                SetConversionFactors(BPS, maxSpeed);
            }
            else if (maxSpeed < conversionFactorKBytes)
            {
                SetConversionFactors(KBPS, maxSpeed, conversionFactorBytes);
            }
            else if (maxSpeed < conversionFactorMBytes)
            {
                SetConversionFactors(MBPS, maxSpeed, conversionFactorKBytes);
            }
            else
            {
                SetConversionFactors(GBPS, maxSpeed, conversionFactorMBytes);
            }
        }

        /// <summary>
        /// Sets the axis maximum, the step and the label formatter together. The label lambda keeps
        /// this call's unit and divisor until the next call. Example: a peak of 900 in bps gives a
        /// maximum of 990, a step of round((990 - 10) / 9, 2) = 108.89, and labels such as 990.00
        /// bps.
        /// </summary>
        private void SetConversionFactors(string conversionUnit, double maxSpeed, double conversionFactor = 1)
        {
            YAxisMaxValue = Math.Round(maxSpeed * multiPlicationFactor, 2);
            YAxisSteps = Math.Round((YAxisMaxValue - 10) / 9, 2);
            YFormatter = val => string.Format("{0:0.00}", val / conversionFactor) + conversionUnit;
        }
        #endregion
    }
}
