/*
 * Lists NAS devices found on the network so one can be picked and passed on to setup. Discovery is
 * started through the saved-NAS manager with a callback; each reported device is deduplicated by
 * MAC address into a master bag. The visible collection is then rebuilt from that bag, filtered by
 * the search text and sorted by name. A semaphore makes callbacks run one at a time.
 * IsRefreshButtonEnabled also acts as a run flag: while it is false, navigating in or refreshing
 * asks the manager to refresh the current process instead of starting a new discovery.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core.EventArgs;
using DRAVANIX.Core.Common;
namespace DRAVANIX.Client.ViewModels
{
    public class DiscoveredNASViewModel : ViewModelBase
    {

        /// <summary>
        /// Every distinct device reported in the current run; DiscoveredDevices is only a filtered,
        /// sorted copy rebuilt from here, and a new bag replaces this one when a run starts.
        /// </summary>
        private ConcurrentBag<NASEntryModel> allDiscoveredDevices;
        /// <summary>
        /// Holds the reference of the callback executed after NAS discovery.
        /// </summary>
        private EventHandler<DiscoverCompletedEventArgs> discoverCompletedCallback;
        /// <summary>
        /// Holds the reference of the list of discovered NAS devices.
        /// </summary>
        private ObservableCollection<NASEntryModel> discoveredDevices;
        /// <summary>
        /// Holds the reference of the currently selected NAS entry in he list.
        /// </summary>
        private NASEntryModel selectedNASEntry;
        /// <summary>
        /// Holds the reference of the NAS manager.
        /// </summary>
        private ISavedNASEntryManager savedNASManager;
        /// <summary>
        /// One slot, so only one NASDiscoveryCompleted runs at a time; otherwise two callbacks with
        /// the same MAC could both pass the duplicate check and both be added.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        private bool isNoNASFound;
        /// <summary>
        /// True when no discovery is running; OnNavigatedTo and the refresh command read it to
        /// choose between DiscoverNAS and RefreshNasDiscoverProcess.
        /// </summary>
        private bool isRefreshButtonEnabled;
        private bool isSaveButtonEnabled;
        private string searchText;

        /// <summary>
        /// Holds the reference of the currently selected NAS entry in the list.
        /// </summary>
        public NASEntryModel SelectedNASEntry
        {
            get => selectedNASEntry;
            set
            {
                SetProperty(ref selectedNASEntry, value);
                // Next's enabled state is computed from IsLoading and IsNoNASFound, not from the
                // selection; a missing selection is handled when Next runs.
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        /// <summary>
        /// Gets the holds the reference of the list of discovered NAS devices.
        /// </summary>
        public ObservableCollection<NASEntryModel> DiscoveredDevices
        {
            // Created lazily so bindings and Clear/AddRange calls never meet null.
            get => discoveredDevices ?? (discoveredDevices = new ObservableCollection<NASEntryModel>());
            set { SetProperty(ref discoveredDevices, value); }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                SetProperty(ref searchText, value);
                // Every change rebuilds the visible list at once, so clearing the text also
                // restores the full sorted list.
                UpdateSearchResults();
            }
        }

        public bool IsRefreshButtonEnabled
        {
            get { return isRefreshButtonEnabled; }
            set
            {
                SetProperty(ref isRefreshButtonEnabled, value);
            }
        }
        public bool IsSaveButtonEnabled
        {
            get { return isSaveButtonEnabled; }
            set
            {
                SetProperty(ref isSaveButtonEnabled, value);
            }
        }

        /// <summary>
        /// Back is disabled only while loading with results still expected, e.g. IsLoading true and
        /// IsNoNASFound false gives false.
        /// </summary>
        public bool IsBackButtonEnabled => IsNextButtonEnabled || IsNoNASFound;

        public bool IsNoNASFound
        {
            get { return isNoNASFound; }
            set
            {
                SetProperty(ref isNoNASFound, value);
                // Both computed properties read this flag, so their change notices are raised with
                // it.
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
                RaisePropertyChanged(nameof(IsBackButtonEnabled));
            }
        }

        /// <summary>
        /// Example: IsLoading false and isNoNASFound false gives true; either one flipping disables
        /// Next.
        /// </summary>
        public bool IsNextButtonEnabled => !IsLoading && !isNoNASFound;


        #region Command

        /// <summary>
        /// Holds the reference of the next command.
        /// </summary>
        public DelegateCommand NextNASSetupViewCommand { get; private set; }
        /// <summary>
        /// Holds the reference of the back command.
        /// </summary>
        public DelegateCommand BackViewCommand { get; private set; }

        /// <summary>
        /// Holds the reference of the refresh command.
        /// </summary>
        public DelegateCommand RefreshDiscoverCommand { get; private set; }

        public DelegateCommand SortDiscoveredNASCommand { get; private set; }
        #endregion

        public DiscoveredNASViewModel(ISavedNASEntryManager savedNASManager)
        {
            this.savedNASManager = savedNASManager;

            #region InitializeCommand

            NextNASSetupViewCommand = new DelegateCommand(NextNASSetupViewCommandExecute);
            BackViewCommand = new DelegateCommand(BackViewCommandExecute);
            RefreshDiscoverCommand = new DelegateCommand(RefreshDiscoverCommandExecute);
            SortDiscoveredNASCommand = new DelegateCommand(SortDiscoveredNASCommandExecute);

            #endregion
            allDiscoveredDevices = new ConcurrentBag<NASEntryModel>();
            // Starting true marks that no run is active, so the first OnNavigatedTo calls
            // DiscoverNAS.
            IsRefreshButtonEnabled = true;
        }

        /// <summary>
        /// Rebuilds from all devices by name, ignoring SearchText, so any filter on screen is
        /// dropped.
        /// </summary>
        private void SortDiscoveredNASCommandExecute()
        {
            this.DiscoveredDevices.Clear();
            this.DiscoveredDevices.AddRange(allDiscoveredDevices.OrderBy(nas => nas.Name));
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            UpdateViewStack(String.Empty);

            // A false value means a run is still in progress from an earlier visit, so it is
            // refreshed instead of restarted.
            if (IsRefreshButtonEnabled)
            {
                DiscoverNAS();
            }
            else
            {
                RefreshNasDiscoverProcess();
            }
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Goes through the setter, which rebuilds the full unfiltered list for the next visit.
            SearchText = string.Empty;
        }

        private void RefreshDiscoverCommandExecute()
        {
            // Without a network connection nothing is started and only an error dialog is shown.
            if (GenericHelper.IsConnectedToNetwork())
            {
                if (IsRefreshButtonEnabled)
                {
                    SearchText = string.Empty;
                    DiscoverNAS();
                }
                else
                {
                    RefreshNasDiscoverProcess();
                }
            }
            else
            {
                // The dialog is shown through the application dispatcher so it runs on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        var dialogService = Container.Resolve<IDialogService>();
                        dialogService.ShowConfirmationBoxAsDialog(Strings.NoInternet_DiscoveryErrorMessage);
                    }));
            }
        }

        /// <summary>
        /// Called to refresh the discovery of NAS entries.
        /// </summary>
        private void DiscoverNAS()
        {
            try
            {
                // Resets flags and clears old results before calling the manager; disabling
                // Refresh marks the run as in progress.
                this.IsNoNASFound = false;
                IsLoading = true;
                ProgressText = Strings.DiscoveringNAS_Discovery;
                IsRefreshButtonEnabled = false;
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
                allDiscoveredDevices = new ConcurrentBag<NASEntryModel>();
                DiscoveredDevices = new ObservableCollection<NASEntryModel>();
                // Kept in a field so the handler passed to the manager stays referenced by this
                // object.
                discoverCompletedCallback = (s, e) => NASDiscoveryCompleted(s, e);
                savedNASManager.Discover(discoverCompletedCallback);
            }
            catch (Exception)
            {
                // If starting fails, loading ends and Refresh is re-enabled so a later visit
                // starts a new discovery.
                IsLoading = false;
                IsRefreshButtonEnabled = true;
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        /// <summary>
        /// Same reset as DiscoverNAS, but the manager is asked to refresh its process and no
        /// callback is passed; the only handler this class gives the manager is the one set in
        /// DiscoverNAS.
        /// </summary>
        private void RefreshNasDiscoverProcess()
        {
            try
            {
                this.IsNoNASFound = false;
                IsLoading = true;
                ProgressText = Strings.DiscoveringNAS_Discovery;
                IsRefreshButtonEnabled = false;
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
                allDiscoveredDevices = new ConcurrentBag<NASEntryModel>();
                DiscoveredDevices = new ObservableCollection<NASEntryModel>();
                savedNASManager.RefreshDiscoverProcess();
            }
            catch (Exception ex)
            {
                Logger.LogError("RefreshNasDiscoverProcess Exception: {0}-{1}",
                    ex.Message,
                    ex.StackTrace);
                IsLoading = false;
                IsRefreshButtonEnabled = true;
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        /// <summary>
        /// Called once per manager result, each carrying at most one device; async void, so every
        /// failure is caught here and the UI flags are reset.
        /// </summary>
        private async void NASDiscoveryCompleted(object sender, DiscoverCompletedEventArgs e)
        {
            try
            {
                await semaphore.WaitAsync();
                if (e != null && e.Error == null)
                {
                    //Get the NAS entry model
                    var discoveredNAS = e.DiscoveredDevice;
                    //Check if any NAS entry model is found.
                    if (discoveredNAS != null && !allDiscoveredDevices.Any(d => d.MACAddress == discoveredNAS.MACAddress))
                    {
                        allDiscoveredDevices.Add(discoveredNAS);
                        // The first new device hides the progress indicator so the list shows
                        // while discovery goes on.
                        IsLoading = false;
                        ProgressText = string.Empty;
                        var action = new Action(() =>
                        {
                            DiscoveredDevices.Add(discoveredNAS);
                            UpdateSearchResults();
                        });
                        // The bound collection is changed on the UI thread; awaiting keeps the
                        // semaphore held until the add and re-filter finish.
                        await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, action);
                    }
                    //No NAS device was found.
                    else if (discoveredNAS == null && e.IsFinalResult)
                    {
                        // A final result with no device ends the run. IsNoNASFound follows the
                        // visible, possibly filtered list, while Save follows the full bag: three
                        // devices hidden by the search text give IsNoNASFound true and Save true.
                        IsRefreshButtonEnabled = true;
                        IsNoNASFound = !DiscoveredDevices.Any();
                        IsSaveButtonEnabled = allDiscoveredDevices.Any();
                        IsLoading = false;
                        ProgressText = string.Empty;
                    }
                }
                else
                {
                    // An error or missing event data ends the run without changing the found and
                    // save flags.
                    IsRefreshButtonEnabled = true;
                    IsLoading = false;
                    ProgressText = string.Empty;
                }
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
                RaisePropertyChanged(nameof(IsBackButtonEnabled));
            }
            catch (Exception)
            {
                IsLoading = false;
                IsRefreshButtonEnabled = true;
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
                RaisePropertyChanged(nameof(IsBackButtonEnabled));
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Updates search results as per search text
        /// </summary>
        private void UpdateSearchResults()
        {
            try
            {
                // The selection is captured by MAC before Clear, so it can be restored after the
                // rebuild.
                string selectedMacAddress = this.SelectedNASEntry == null ? string.Empty : this.SelectedNASEntry.MACAddress;
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    IsLoading = true;
                    DiscoveredDevices.Clear();
                    // Lower-casing both sides gives a case-insensitive substring match, e.g. text
                    // "nas" matches "MyNAS-01".
                    this.DiscoveredDevices.AddRange(allDiscoveredDevices.Where(device => device.Name.ToLower().Contains(searchText.ToLower())).OrderBy(nas => nas.Name));
                }
                else
                {
                    this.DiscoveredDevices.Clear();
                    this.DiscoveredDevices.AddRange(this.allDiscoveredDevices.OrderBy(nas => nas.Name));
                }
                // If the selected device is filtered out, SelectedNASEntry is left as it was, not
                // cleared.
                if(!string.IsNullOrEmpty(selectedMacAddress))
                {
                    var resumeSelection =  DiscoveredDevices.FirstOrDefault(entry => entry.MACAddress == selectedMacAddress);
                    if(resumeSelection != null)
                    {
                        SelectedNASEntry = resumeSelection;
                    }
                }
                RaisePropertyChanged(nameof(IsNextButtonEnabled));
                // An empty visible list, including a search that matches nothing, sets
                // IsNoNASFound, which disables Next.
                this.IsNoNASFound = !this.DiscoveredDevices.Any();
            }
            finally
            {
                // Runs even if the rebuild throws, so the loading flag set for filtering never
                // stays on.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Called when the NextNASSetupViewCommandExecute
        /// </summary>
        private void NextNASSetupViewCommandExecute()
        {
            var parameters = new NavigationParameters();
            if (SelectedNASEntry != null)
            {
                // Marks the entry as discovered before it goes to the setup view in SaveDiscovered
                // mode.
                SelectedNASEntry.NASEntryType = (long)DRAVANIX.Core.Constants.NASEntryTypeEnum.Discovered;
                parameters.Add(NavigationParamKeys.SelectedNASEntry, SelectedNASEntry);
                parameters.Add(NavigationParamKeys.NASSetupPageMode, NASSetupPageMode.SaveDiscovered);
                // Publishes the target and source view names, then navigates the main region with
                // the parameters.
                this.EventAggregator.GetEvent<ViewNavigatedEvent>()
                    .Publish(new Tuple<string, string>(ViewNames.NASSetupView, ViewNames.DiscoveredNASView));
                this.RegionManager.RequestNavigate(RegionNames.MainRegion,
                    new Uri(ViewNames.NASSetupView, UriKind.Relative), NavigationCompleted,
                    parameters);
            }
            else
            {
                // Without a selection nothing navigates; a dialog asks the user to pick a device.
                var dialogService = Container.Resolve<IDialogService>();
                dialogService.ShowConfirmationBoxAsDialog(Strings.DiscoverNAS_Next_WithoutSelection);
            }
        }
    }
}
