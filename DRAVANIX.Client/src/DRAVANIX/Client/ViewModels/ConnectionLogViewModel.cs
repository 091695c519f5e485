/*
 * View model for a connection log screen that keeps a selected source name, log type and time
 * period, and reloads logs when one of them changes. Each reload builds a ConnectionLogFilter,
 * asks ISavedNASEntryManager for matching entries and replaces the bound collection, skipping the
 * query if the filter matches the last one sent. Sources arrive through a navigation parameter and
 * through SourceUpdatedCommand, and a command carrying exactly one source switches to live mode.
 * In live mode, reloads come from RefreshConnectionLogEvent, whose start time sets the filter
 * window.
 */
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Constants;

namespace DRAVANIX.Client.ViewModels
{
    public class ConnectionLogViewModel : ViewModelBase
    {
        private ISavedNASEntryManager savedNASManager;

        /// <summary>
        /// Replaced from the "ListNASForConnectionLogParam" navigation parameter in OnNavigatedTo.
        /// </summary>
        private Dictionary<long, List<string>> listNAS;

        private KeyValuePair<string, long> selectedNASEntry;

        private ComboBoxItem selectedTimePeriod;

        private KeyValuePair<string, string> selectedLogType;

        private ObservableCollection<ConnectionLogModel> connectionLogEntries;

        /// <summary>
        /// Last filter passed to the manager; IsSameFilter compares against it to avoid repeating
        /// an identical query.
        /// </summary>
        private ConnectionLogFilter filterPersisted;

        int selectedIndexTimePeriod;

        /// <summary>
        /// True when SourceUpdatedCommand received exactly one entry; it stops SelectedNASEntry
        /// from querying and sends ExcludeLiveLogs as false.
        /// </summary>
        private bool isLiveLog;

        /// <summary>
        /// Set while SourceUpdatedCommandExecute resets SelectedLogType, so that setter does not
        /// start its own query.
        /// </summary>
        private bool stopfilter;
        #region properties

        public ObservableCollection<ConnectionLogModel> ConnectionLogEntries
        {
            get
            {
                return connectionLogEntries;
            }
            set
            {
                SetProperty(ref connectionLogEntries, value);
            }
        }

        public ICommand SourceUpdatedCommand { get; private set; }

        public Dictionary<long, List<string>> ListNAS
        {
            get { return listNAS; }
            set { SetProperty(ref listNAS, value); }
        }
        public Dictionary<string, string> LogTypeEnumValues
        {
            // Rebuilt on every read from the values and descriptions of ConnectionLogEntryType.
            get { return EnumsHelper.GetEnumAndDescriptionValues(typeof(ConnectionLogEntryType)); }
        }
        public KeyValuePair<string, string> SelectedLogType
        {
            get { return selectedLogType; }
            set
            {
                SetProperty(ref selectedLogType, value);
                if (!stopfilter)
                    GetAllConnectionLogs();
            }
        }
        public string GMTString { get; set; }

        public ComboBoxItem SelectedTimePeriod
        {
            get { return selectedTimePeriod; }
            set
            {
                SetProperty(ref selectedTimePeriod, value);
                if (!stopfilter)
                    GetAllConnectionLogs();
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

        public KeyValuePair<string, long> SelectedNASEntry
        {
            get { return selectedNASEntry; }
            set {
                SetProperty(ref selectedNASEntry, value);
                // In live mode, choosing an entry does not query; reloads then come from
                // RefreshConnectionLogEvent.
                if (!isLiveLog)
                {
                    GetAllConnectionLogs();
                }                
            }
        }

        public bool IsAnyLogAvailable
        {
            get { return ConnectionLogEntries.Any(); }
        }
        #endregion

        public ConnectionLogViewModel(ISavedNASEntryManager savedNASManager)
        {
            this.savedNASManager = savedNASManager;
            SourceUpdatedCommand = new DelegateCommand<Dictionary<string, long>>(SourceUpdatedCommandExecute);
            ConnectionLogEntries = new ObservableCollection<ConnectionLogModel>();
            CalculateTimeGMT();
            SelectedIndexTimePeriod = 0;
            // The same subscription is made again in OnNavigatedTo and removed in OnNavigatedFrom.
            EventAggregator.GetEvent<RefreshConnectionLogEvent>().Subscribe(RefreshConnectionLog);
        }

        private void CalculateTimeGMT()
        {
            // Example: at UTC+5:30 this gives "   GMT  +5:30"; at UTC-3:30 Hours is -3 and Minutes
            // is -30, so the output is "-3:30", because only the minutes go through Math.Abs.
            var timeOffset = DateTime.Now.Subtract(DateTime.UtcNow);
            GMTString = string.Format("   GMT  {0}:{1}", timeOffset.Hours > 0 ? "+" + timeOffset.Hours.ToString() : timeOffset.Hours.ToString(), Math.Abs(timeOffset.Minutes));
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            EventAggregator.GetEvent<RefreshConnectionLogEvent>().Subscribe(RefreshConnectionLog);

            UpdateViewStack("");

            NavigationParameters navigationParameters = navigationContext.Parameters;
            SelectedIndexTimePeriod = 0;
            // Only when this parameter is present is live mode turned off and ListNAS replaced.
            if (navigationParameters.Any(p => p.Key == "ListNASForConnectionLogParam"))
            {
                isLiveLog = false;
                ListNAS = (Dictionary<long, List<string>>)navigationParameters["ListNASForConnectionLogParam"];
            }
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            EventAggregator.GetEvent<RefreshConnectionLogEvent>().Unsubscribe(RefreshConnectionLog);
        }

        private void RefreshConnectionLog(DateTime liveConnectionLogTimeStart)
        {
            GetAllConnectionLogs(liveConnectionLogTimeStart);
        }

        private void SourceUpdatedCommandExecute(Dictionary<string, long> listNAS)
        {
            // A null or empty dictionary changes nothing.
            if (listNAS != null && listNAS.Any())
            {
                isLiveLog = listNAS.Count() == 1 ? true : false;
                if (!isLiveLog)
                {
                    // The log type goes back to its first value without a query; the
                    // SelectedNASEntry assignment below then runs a single query with that type.
                    stopfilter = true;
                    SelectedLogType = LogTypeEnumValues.First();
                    stopfilter = false;
                }
                // Only the first entry is selected, even when several were passed.
                SelectedNASEntry = new KeyValuePair<string, long>(listNAS.First().Key, listNAS.First().Value);
            }
        }
        
        private void GetAllConnectionLogs(DateTime? liveConnectionLogTimeStart = null)
        {
            // With no selected name, nothing is queried, but the IsAnyLogAvailable notification
            // below is still raised.
            if (!string.IsNullOrWhiteSpace(SelectedNASEntry.Key))
            {                
                // Logtype is the enum value parsed from the selected key's name, or 0 when no type
                // is selected; ExcludeLiveLogs is true outside live mode.
                var filterCurrent = new ConnectionLogFilter()
                {
                    TimePeriod = GetTimeSpanFromFilter(liveConnectionLogTimeStart),
                    Logtype = (!string.IsNullOrWhiteSpace(SelectedLogType.Key)) ? (int)Enum.Parse(typeof(ConnectionLogEntryType), SelectedLogType.Key) : 0,
                    NasEntryName = SelectedNASEntry.Key,
                    ExcludeLiveLogs = !isLiveLog
                };
                // For a live refresh, TimePeriod is measured from DateTime.Now, so it differs on
                // nearly every call and the query usually runs.
                if (filterPersisted == null || (filterPersisted != null && !IsSameFilter(filterCurrent)))
                {
                    filterPersisted = filterCurrent;
                    var connectionLogs = savedNASManager.GetFilteredConnectionLogs(filterCurrent);
                    // A null result keeps the current list on screen, though filterPersisted
                    // already holds the new filter.
                    if (connectionLogs != null)
                    {
                        // The collection is replaced as a whole rather than cleared and refilled.
                        ConnectionLogEntries = null;
                        ConnectionLogEntries = new ObservableCollection<ConnectionLogModel>(connectionLogs);
                    }
                }
            }
            // Raised by hand because IsAnyLogAvailable is derived from ConnectionLogEntries and
            // has no setter.
            RaisePropertyChanged("IsAnyLogAvailable");
        }

        private bool IsSameFilter(ConnectionLogFilter filterCurrent)
        {
            // Compares only log type, source name and time span; ExcludeLiveLogs takes no part in
            // the match.
            return filterPersisted.Logtype == filterCurrent.Logtype && filterPersisted.NasEntryName == filterCurrent.NasEntryName && filterPersisted.TimePeriod.CompareTo(filterCurrent.TimePeriod) == 0;
        }

        private TimeSpan GetTimeSpanFromFilter(DateTime? liveConnectionLogTimeStart = null)
        {
            // 168 hours is seven days, returned when no period is selected or the tag matches none
            // of the cases.
            TimeSpan time = new TimeSpan(168, 0, 0);

            if (liveConnectionLogTimeStart !=null)
            {
                // The live window is the time elapsed since the given start; a start ten minutes
                // ago yields 00:10:00.
                return DateTime.Now.Subtract(Convert.ToDateTime(liveConnectionLogTimeStart));
            }
            else if(SelectedTimePeriod != null)
            {
                // The tag is lowercased before matching, so "1 Hour" selects the one-hour case.
                switch (((string)SelectedTimePeriod.Tag).ToLower())
                {
                    case "30 min":
                        time = new TimeSpan(0, 30, 0);
                        break;
                    case "1 hour":
                        time = new TimeSpan(1, 0, 0);
                        break;
                    case "6 hours":
                        time = new TimeSpan(6, 0, 0);
                        break;
                    case "12 hours":
                        time = new TimeSpan(12, 0, 0);
                        break;
                    case "1 day":
                        time = new TimeSpan(24, 0, 0);
                        break;
                    case "2 days":
                        time = new TimeSpan(48, 0, 0);
                        break;
                    case "3 days":
                        time = new TimeSpan(72, 0, 0);
                        break;
                    case "4 days":
                        time = new TimeSpan(96, 0, 0);
                        break;
                    case "5 days":
                        time = new TimeSpan(120, 0, 0);
                        break;
                    case "6 days":
                        time = new TimeSpan(144, 0, 0);
                        break;
                    case "7 days":
                        time = new TimeSpan(168, 0, 0);
                        break;
                }
            }
            return time;
        }
    }
}
