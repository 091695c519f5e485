/*
 * Holds the bindable state for a live speed chart: speed texts, axis limits and steps, a label
 * formatter, the series collection, the IP address, and flags for connection and image visibility.
 * Every setter except ChartWidth goes through SetProperty from the base class. The only behaviour
 * beyond storing values is a subscription, made at construction, that keeps IsConnected in step
 * with the back-button enable event.
 */
using LiveCharts.Configurations;
using Prism.Events;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Model;
using System;
using System.Timers;
using System.Windows;
using LiveCharts.Wpf;

namespace DRAVANIX.Client.ViewModels
{
    public class LiveSpeedGraphViewModel : ViewModelBase
    {
        #region Fields
        Func<double, string> yFormatter;
        private LiveCharts.SeriesCollection chartValues;
        private double xAxisMaxValue;
        private double yAxisMaxValue;
        private bool isConnected=false;
        string uploadSpeed;
        string downloadSpeed;
        double yAxisSteps;
        Visibility isImageVisible;
        string ipAddress;
        #endregion

        #region Properties
        /// <summary>
        /// Plain auto-property, so unlike the other properties its setter does not pass through
        /// SetProperty.
        /// </summary>
        public double ChartWidth { get; set; }

        public Visibility IsImageVisible
        {
            get { return isImageVisible; }
            set
            {
                SetProperty(ref isImageVisible, value);
            }
        }


        public string IPAddress
        {
            get { return ipAddress; }
            set
            {
                SetProperty(ref ipAddress, value);
            }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                SetProperty(ref isConnected, value);
            }
        }

        public string UploadSpeed
        {
            get { return uploadSpeed; }
            set
            {
                SetProperty(ref uploadSpeed, value);
            }
        }

        public string DownloadSpeed
        {
            get { return downloadSpeed; }
            set
            {
                SetProperty(ref downloadSpeed, value);
            }
        }

        public double XAxisMaxValue
        {
            get { return xAxisMaxValue; }
            set
            {
                SetProperty(ref xAxisMaxValue, value);
            }
        }

        public double YAxisMaxValue
        {
            get
            {
                return yAxisMaxValue;
            }
            set
            {
                SetProperty(ref yAxisMaxValue, value);
            }
        }

        public double YAxisSteps
        {
            get { return yAxisSteps; }
            set
            {
                SetProperty(ref yAxisSteps, value);
            }
        }

        public Func<double, string> YFormatter
        {
            get { return yFormatter; }
            set { SetProperty(ref yFormatter, value); }
        }

        public LiveCharts.SeriesCollection ChartValues
        {
            get
            {
                // Created on first read, so a reader never receives null even if the setter was
                // never used; a later set to null is replaced by a new empty collection on the
                // next read.
                if (chartValues == null)
                {
                    chartValues = new LiveCharts.SeriesCollection();
                }
                return chartValues;
            }
            set
            {
                SetProperty(ref chartValues, value);
            }
        }
        #endregion

        #region Constructor
        public LiveSpeedGraphViewModel()
        {
            // The event carries whether the back button should be enabled, and OnConnectionChanged
            // stores the inverse, so an enabled back button means not connected; EventAggregator
            // comes from the base class and must be non-null by the time this constructor body
            // runs.
            this.EventAggregator.GetEvent<EnableDisableBackButtonEvent>().Subscribe(OnConnectionChanged);
            // The image starts collapsed; nothing in this class makes it visible again.
            IsImageVisible = Visibility.Collapsed;
        }

        #endregion

        #region Methods
        private void OnConnectionChanged(bool isEnable)
        {
           // Example: a published true (back button enabled) sets IsConnected to false, and a
           // published false sets it to true.
           IsConnected = !isEnable;
        }
        #endregion
    }


}
