/*
 * Backs the WPF screen that lists NAS profiles on two tabs: profiles saved locally and profiles
 * imported from logged-in cloud accounts. On navigation it loads the account list, the saved
 * profiles and the cloud profiles from ISavedNASEntryManager. For each tab it keeps a full
 * unfiltered list and a separate observable list that the view binds to. Search text, the filter
 * popup's account ticks, grouping, VPN flag and sort option all feed UpdateSearchResults, which
 * filters the full list and sorts it into the visible one through GetSortedCollection. Commands
 * publish a ViewNavigatedEvent and then navigate the main region to setup, discovery, import or
 * dashboard views, while latency pings, cloud refreshes and geolocation run asynchronously and
 * write back into the shared profile objects.
 */
using Unity;
using Prism.Commands;
using Prism.Regions;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Core;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.Logger;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core.Common;

namespace DRAVANIX.Client.ViewModels
{
    public class SelectNASViewModel : ViewModelBase
    {
        #region Declarations

        /// <summary>
        /// Index of the active tab, compared against SelectedTab values. Its setter switches the
        /// per-tab sort, rebuilds the sort options and resets the search.
        /// </summary>
        private int selectedTabIndex;
        private ICache cache;
        private ISavedNASEntryManager savedNASManager;
        private bool isPopupNASOperationsOpen;
        private bool isPopupFilterAndSortOpen;
        private bool isGroupEnabled;
        /// <summary>
        /// Stored as a number. The filter snapshot treats any value above zero as on, and restoring
        /// a snapshot writes back 1 or 0.
        /// </summary>
        private long isVPNEnabled;
        /// <summary>
        /// Set when latency pings first start, so saved-profile pings run at most once for this
        /// instance, even though FetchSavedNASEntries runs again after each removal.
        /// </summary>
        private bool isLatencySaved;
        private bool isGatewayRedirect;
        /// <summary>
        /// The sort chosen on each tab is kept separately, and SelectedTabIndex copies the matching
        /// one into selectedSortOption on every tab change.
        /// </summary>
        private NASDevicesSortOptions selectedSortOptionTabSaved;
        private NASDevicesSortOptions selectedSortOptionTabZENRATECCloud;
        /// <summary>
        /// The sort that GetSortedCollection applies to whichever tab is active.
        /// ApplyFilterCommandExecute also writes it to user settings.
        /// </summary>
        private NASDevicesSortOptions selectedSortOption;
        private ObservableCollection<NASEnumDisplayEntity> sortNASDevicesOptions;
        private ObservableCollection<QIDModel> zenratecCloudIds;
        /// <summary>
        /// Collects a cloud refresh's results across all accounts, including placeholder entries
        /// for accounts that returned nothing, and is handed to the import view.
        /// </summary>
        private List<NASEntryModel> cloudNASProfiles;
        /// <summary>
        /// Default collection view over the current NASEntriesZENRATECCloud instance; the account
        /// grouping is set on it.
        /// </summary>
        private ICollectionView view;
        /// <summary>
        /// Filtered and sorted list bound by the cloud tab. allNASEntriesZENRATECCloud below is the
        /// unfiltered source it is rebuilt from.
        /// </summary>
        private ObservableCollection<NASEntryModel> nasEntriesZENRATECCloud;
        /// <summary>
        /// Unfiltered cloud profiles for all logged-in accounts; every search and filter pass on
        /// the cloud tab starts from this list.
        /// </summary>
        private List<NASEntryModel> allNASEntriesZENRATECCloud;
        /// <summary>
        /// Visible saved-tab list; allSavedProfiles holds its unfiltered source.
        /// </summary>
        private ObservableCollection<NASEntryModel> nasEntriesSaved;
        private string searchText;
        private NASEntryModel selectNASDevice;
        #endregion

        #region Commands
        public ICommand AddManuallyCommand { get; set; }
        public ICommand LogoutQIDCommand { get; set; }
        public DelegateCommand SignInFromNewAccountCommand { get; set; }
        public DelegateCommand RefreshNASListCommand { get; private set; }
        public DelegateCommand DiscoverNASCommand { get; private set; }
        public DelegateCommand ApplyFilterCommand { get; private set; }
        public DelegateCommand CancelFilterCommand { get; private set; }
        public ICommand ConnectNASCommand { get; private set; }
        public DelegateCommand EditNASComamnd { get; private set; }
        public DelegateCommand RemoveNASCommand { get; private set; }
        public DelegateCommand FilterPopupOpenedCommand { get; private set; }
        public DelegateCommand FilterPopupClosedCommand { get; private set; }
        public ICommand DefaultGatewayChangeCommand { get; private set; }
        public ICommand RadioButtonSortCheckedCommand { get; private set; }
        public ICommand NASDeviceSelectedCommand { get; private set; }
        public ICommand NASQuickConnectCommand { get; private set; }
        #endregion
        #region Properties
        /// <summary>
        /// Grouping toggle from the filter popup. When it is on and at least one account is ticked,
        /// the cloud list is grouped by ZENRATECCloudID and limited to the ticked accounts.
        /// </summary>
        public bool IsGroupEnabled
        {
            get => isGroupEnabled;
            set
            {
                SetProperty(ref isGroupEnabled, value, nameof(IsGroupEnabled));
                // Turning grouping off unticks every account filter. The collection is replaced so
                // that bindings receive a change notification for ZENRATECCloudIds itself.
                if (!IsGroupEnabled && ZENRATECCloudIds != null && ZENRATECCloudIds.Any())
                {
                    var qids = ZENRATECCloudIds.ToList<QIDModel>();
                    qids.ForEach((c) => { c.IncludeInFilter = false; });
                    ZENRATECCloudIds.Clear();
                    ZENRATECCloudIds = new ObservableCollection<QIDModel>(qids);
                }
            }
        }

        public long IsVPNEnabled
        {
            get => isVPNEnabled;
            set
            {
                SetProperty(ref isVPNEnabled, value, nameof(IsVPNEnabled));
            }
        }

        /// <summary>
        /// The getter never returns null: a null backing list is replaced with an empty one on
        /// read. Setting the list also refreshes IsAnyNASAvailable.
        /// </summary>
        public List<NASEntryModel> AllNASEntriesZENRATECCloud
        {
            get
            {
                if (allNASEntriesZENRATECCloud == null)
                {
                    allNASEntriesZENRATECCloud = new List<NASEntryModel>();
                }
                return allNASEntriesZENRATECCloud;
            }
            set
            {
                SetProperty(ref allNASEntriesZENRATECCloud, value, nameof(AllNASEntriesZENRATECCloud));
                RaisePropertyChanged(nameof(IsAnyNASAvailable));
            }
        }


        public bool IsPopupNASOperationsOpen
        {
            get => isPopupNASOperationsOpen;
            set
            {
                SetProperty(ref isPopupNASOperationsOpen, value, nameof(IsPopupNASOperationsOpen));
            }
        }

        public bool IsPopupFilterAndSortOpen
        {
            get => isPopupFilterAndSortOpen;
            set
            {
                SetProperty(ref isPopupFilterAndSortOpen, value, nameof(IsPopupFilterAndSortOpen));
            }
        }

        public bool IsZENRATECCloudTabSelected => SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab;

        /// <summary>
        /// The cloud tab offers filtering and sorting and the saved tab only sorting, so the button
        /// label follows the tab.
        /// </summary>
        public string FilterPopupButtonText
        {
            get
            {
                return SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab ? Strings.SelectNAS_FilterTextSortandFilter : Strings.SelectNAS_FilterTextSort;
            }
        }

        public bool IsGatewayRedirect
        {
            get { return isGatewayRedirect; }
            set
            {
                SetProperty(ref isGatewayRedirect, value, nameof(IsGatewayRedirect));
            }
        }

        public ObservableCollection<QIDModel> ZENRATECCloudIds
        {
            get => zenratecCloudIds;
            set
            {
                SetProperty(ref zenratecCloudIds, value, nameof(ZENRATECCloudIds));
            }
        }

        public ICollectionView View
        {
            get => view;
            set
            {
                view = View;
                SetProperty(ref view, value, nameof(View));
            }
        }

        /// <summary>
        /// Replacing this list, rather than changing it in place, is what rebuilds View over the
        /// new collection and reapplies the account grouping. Every filter and sort pass on the
        /// cloud tab assigns a new collection here.
        /// </summary>
        public ObservableCollection<NASEntryModel> NASEntriesZENRATECCloud
        {
            get => nasEntriesZENRATECCloud;
            set
            {
                SetProperty(ref nasEntriesZENRATECCloud, value, nameof(NASEntriesZENRATECCloud));
                View = CollectionViewSource.GetDefaultView(NASEntriesZENRATECCloud);
                SetGroupProperty();
            }
        }

        /// <summary>
        /// Created on first read, like AllNASEntriesZENRATECCloud, so the getter never returns
        /// null.
        /// </summary>
        public ObservableCollection<NASEntryModel> NASEntriesSaved
        {
            get
            {
                if (nasEntriesSaved == null)
                {
                    nasEntriesSaved = new ObservableCollection<NASEntryModel>();
                }
                return nasEntriesSaved;
            }
            set
            {
                SetProperty(ref nasEntriesSaved, value, nameof(NASEntriesSaved));
            }
        }

        public NASEntryModel SelectedNASDevice
        {
            get => selectNASDevice;
            set
            {
                SetProperty(ref selectNASDevice, value, nameof(SelectedNASDevice));
            }
        }

        /// <summary>
        /// Looks at the visible, already filtered list of the current tab, so a search with no
        /// matches also makes this false.
        /// </summary>
        public bool IsAnyNASAvailable
        {
            get
            {
                return SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab ? (NASEntriesZENRATECCloud ?? new ObservableCollection<NASEntryModel>()).Any() : (NASEntriesSaved ?? new ObservableCollection<NASEntryModel>()).Any();
            }
        }

        /// <summary>
        /// Every set calls UpdateSearchResults, even when the text is unchanged, so assigning
        /// SearchText to itself re-runs filtering and sorting.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                SetProperty(ref searchText, value, nameof(SearchText));
                UpdateSearchResults(value);
            }
        }

        /// <summary>
        /// Always true on the cloud tab. On the saved tab it follows whether the filtered saved
        /// list has entries.
        /// </summary>
        public bool IsAnySearchResultAvailable => SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab || (NASEntriesSaved ?? new ObservableCollection<NASEntryModel>()).Any();

        public ObservableCollection<NASEnumDisplayEntity> SortNASDevicesOptions
        {
            get => sortNASDevicesOptions;
            set
            {
                SetProperty(ref sortNASDevicesOptions, value, nameof(SortNASDevicesOptions));
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return selectedTabIndex;
            }
            set
            {
                SetProperty(ref selectedTabIndex, value, nameof(SelectedTabIndex));
                // The sort stored for the new tab is selected before the option list is rebuilt,
                // so the IsChecked flags in SetNASDevicesDefaultSortOptions mark that tab's
                // choice.
                selectedSortOption = SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab ? selectedSortOptionTabZENRATECCloud : selectedSortOptionTabSaved;
                SetNASDevicesDefaultSortOptions();
                // Clearing the search runs UpdateSearchResults for the new tab, which rebuilds its
                // visible list with that tab's sort.
                SearchText = string.Empty;
                RaisePropertyChanged(nameof(IsZENRATECCloudTabSelected));
                RaisePropertyChanged(nameof(IsAnyNASAvailable));
                RaisePropertyChanged(nameof(IsAnySearchResultAvailable));
                RaisePropertyChanged(nameof(FilterPopupButtonText));
            }
        }

        #endregion
        /// <summary>
        /// Sets up commands and empty lists. The cache and manager are stored last, which works
        /// only because none of the setters called earlier use the manager.
        /// </summary>
        public SelectNASViewModel(ICache cache, ISavedNASEntryManager savedNASManager, ILogger logger) : base(logger, null)
        {
            IsPopupNASOperationsOpen = false;

            // This runs SetGroupProperty while ZENRATECCloudIds is still null. That is harmless
            // only because IsGroupEnabled is false here, which short-circuits the Any call.
            NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>();

            DiscoverNASCommand = new DelegateCommand(DiscoverNASCommandExecute);
            RefreshNASListCommand = new DelegateCommand(RefreshNASListCommandExecute);
            ApplyFilterCommand = new DelegateCommand(ApplyFilterCommandExecute);
            CancelFilterCommand = new DelegateCommand(CancelFilterCommandExecute);
            DefaultGatewayChangeCommand = new DelegateCommand<string>(DefaultGatewayChangeCommandExecute);
            RadioButtonSortCheckedCommand = new DelegateCommand<string>(RadioButtonSortCheckedCommandExecute);
            NASDeviceSelectedCommand = new DelegateCommand<NASEntryModel>(NASDeviceSelectedCommandExecute);
            NASQuickConnectCommand = new DelegateCommand<NASEntryModel>(NASQuickConnectCommandExecute);
            ConnectNASCommand = new DelegateCommand<object>(ConnectNASCommandExecute);
            EditNASComamnd = new DelegateCommand(EditNASCommandExecute);
            RemoveNASCommand = new DelegateCommand(RemoveNASCommandExecute);
            AddManuallyCommand = new DelegateCommand(AddManuallyCommandExecute);
            LogoutQIDCommand = new DelegateCommand<QIDModel>(LogoutQIDCommandExecute);
            SignInFromNewAccountCommand = new DelegateCommand(SignInFromNewAccountCommandExecute);
            FilterPopupOpenedCommand = new DelegateCommand(FilterPopupOpenedCommandExecute);
            FilterPopupClosedCommand = new DelegateCommand(FilterPopupClosedCommandExecute);

            cloudNASProfiles = new List<NASEntryModel>();
            allSavedProfiles = new List<NASEntryModel>();
            AllNASEntriesZENRATECCloud = new List<NASEntryModel>();
            IsGatewayRedirect = true;

            // The starting sort comes from the stored user setting. The per-tab sort fields are
            // not set from it here, so the first tab change switches to their current values.
            selectedSortOption = (NASDevicesSortOptions)DRAVANIXUserSettings.Default.MainSortingColumn;
            SetNASDevicesDefaultSortOptions();
            this.cache = cache;
            this.savedNASManager = savedNASManager;
        }

        /// <summary>
        /// Loads accounts before cloud profiles. FetchSavedNASEntries is async void, but it fills
        /// NASEntriesSaved before its first await, so the emptiness check below already sees the
        /// saved profiles.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigationParameters param = navigationContext.Parameters;
            GetAllLoggedInZENRATECIds();
            FetchSavedNASEntries();
            GetAllNASProfilesForQID();
            // An explicit tab request is applied first. The fallback below can still switch to the
            // cloud tab.
            if (param.Any((p) => p.Key == NavigationParamKeys.SelectedTabZENRATECCloud))
            {
                SelectedTabIndex = (int)SelectedTab.MyZenratecCloudTab;
            }
            else if (param.Any((p) => p.Key == NavigationParamKeys.SelectedTabSaved))
            {
                SelectedTabIndex = (int)SelectedTab.SavedProfilesTab;
            }
            bool navigateToDiscover = param.Any((p) => p.Key == NavigationParamKeys.NavigateToDiscoverDevices);

            // With no saved profiles, the user is sent to discovery only if there are also no
            // cloud profiles and the caller asked for it. Otherwise any cloud profiles are shown.
            // Example: no saved and three cloud profiles select the cloud tab even without a tab
            // parameter.
            if (NASEntriesSaved == null || NASEntriesSaved.Any() == false)
            {
                if ((NASEntriesZENRATECCloud == null || !NASEntriesZENRATECCloud.Any()) && navigateToDiscover)
                {
                    DiscoverNASCommandExecute();
                }
                else if (NASEntriesZENRATECCloud != null && NASEntriesZENRATECCloud.Any())
                {
                    SelectedTabIndex = (int)SelectedTab.MyZenratecCloudTab;
                }
            }
            // Re-runs filtering and sorting on whichever tab ended up selected.
            SearchText = string.Empty;
        }

        /// <summary>
        /// Builds a new profile with default ports and flags and opens the setup view in
        /// AddManually mode. Nothing is passed to savedNASManager here.
        /// </summary>
        private void AddManuallyCommandExecute()
        {
            var addedManually = new NASEntryModel();
            addedManually.NASEntryProperties = new NASEntryPropertiesModel();
            addedManually.NASEntryProperties.StaySignedIn = true;
            addedManually.NASEntryProperties.DetectPortAutomatically = true;
            addedManually.NASEntryProperties.LANPort = 8080;
            addedManually.NASEntryProperties.LANSecurePort = 443;
            addedManually.NASEntryProperties.InternetPort = 8080;
            addedManually.NASEntryProperties.InternetSecurePort = 443;
            addedManually.NASEntryProperties.VPNPortUser = 443;

            NavigationParameters param = new NavigationParameters();
            param.Add(NavigationParamKeys.SelectedNASEntry, addedManually);
            param.Add(NavigationParamKeys.NASSetupPageMode, NASSetupPageMode.AddManually);

            // The event carries the target view and this view's name, and it is published before
            // the region navigation starts.
            this.EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.NASSetupView, ViewNames.SelectNASView));
            RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.NASSetupView, UriKind.Relative), NavigationCompleted, param);
        }

        private List<NASEntryModel> allSavedProfiles;
        /// <summary>
        /// Reloads the saved list from the manager and then pings the profiles. On an exception it
        /// only clears IsLoading and leaves the list as it stands.
        /// </summary>
        private async void FetchSavedNASEntries()
        {
            try
            {
                IsLoading = true;
                allSavedProfiles = savedNASManager.FetchSavedNASEntries();
                // The existing collection is cleared and refilled in place, so bindings to it see
                // the change without a property swap.
                NASEntriesSaved.Clear();
                NASEntriesSaved.AddRange(allSavedProfiles);

                await GetLatencyForAllSavedNAS();

                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Pings every saved profile through ForEachAsync, passing twice the processor count as its
        /// first argument, and awaits all of them before returning.
        /// </summary>
        private async Task GetLatencyForAllSavedNAS()
        {
            if (allSavedProfiles != null && allSavedProfiles.Any() && !isLatencySaved)
            {
                isLatencySaved = true;
                await allSavedProfiles.ForEachAsync(Environment.ProcessorCount * 2, async (r) =>
                {
                    await GetLatencyValueForNAS(r.IPAddress, r.ID);
                });
            }
        }

        /// <summary>
        /// Takes the result of GenericHelper.PingTimeAverage and stores PositiveInfinity as a null
        /// latency. The profile is looked up again by ID in allSavedProfiles, so the result is
        /// applied only if that ID is still in the current list. The value is then saved through
        /// the manager.
        /// </summary>
        private async Task GetLatencyValueForNAS(string ipAddress, long id)
        {
            double pingResult = await GenericHelper.PingTimeAverage(ipAddress, 3);
            var profileToupdate = allSavedProfiles.FirstOrDefault((a) => a.ID == id);
            if (profileToupdate != null)
            {
                if (pingResult != double.PositiveInfinity)
                {
                    profileToupdate.Latency = (decimal)pingResult;
                }
                else
                {
                    profileToupdate.Latency = null;
                }
                savedNASManager.UpdateLatencyForNAS(profileToupdate, false);
            }
        }

        /// <summary>
        /// Opens the login dialog only when a network is available. The dialog's callback reloads
        /// the account list so a new account appears, and IsLoading is cleared as soon as the
        /// dialog call returns.
        /// </summary>
        private void SignInFromNewAccountCommandExecute()
        {
            try
            {
                if (GenericHelper.IsConnectedToNetwork())
                {
                    IsLoading = true;
                    IDialogService dialogService = Container.Resolve<IDialogService>();
                    dialogService.ShowLoginViewAsDialog((callBack) =>
                    {
                        GetAllLoggedInZENRATECIds();
                    }, false);
                    IsLoading = false;
                }
                else
                {
                    ShowNetworkConnectMessageBox(false, Strings.SelectNAS_NetworkWarning_SignIn);
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Logs an account out after confirmation. Only the result of RemoveQIDAndAssociatedNAS
        /// decides whether the lists are reloaded and NASConnectedEvent is published.
        /// </summary>
        private async void LogoutQIDCommandExecute(QIDModel profileToLogout)
        {
            IsLoading = true;
            if (GenericHelper.IsConnectedToNetwork() == false)
            {
                await ShowMessageBoxOnUIThread(Strings.NoInternet_ErrorMessage, MessageBoxTypeOptions.GenericMessage);
            }
            else
            {
                bool canLogout = false;
                IDialogService dialogService = Container.Resolve<IDialogService>();
                dialogService.ShowConfirmationBoxAsDialog(Strings.QIDLogoutConfirmationWarning,
                                                           MessageBoxTypeOptions.GenericConfirmation,
                    (callback) =>
                    {
                        if (callback != null)
                        {
                            ConfirmationBoxViewModel res = callback as ConfirmationBoxViewModel;
                            if (res.UserResponse.HasValue && res.UserResponse.Value == true)
                            {
                                canLogout = true;
                            }
                        }
                    });

                // canLogout is read right after ShowConfirmationBoxAsDialog returns, so logout
                // goes ahead only if the callback has already run with a positive response by
                // then.
                if (canLogout)
                {
                    bool logOutAPIResult = await savedNASManager.LogoutQID(profileToLogout.AccessToken);
                    bool result = savedNASManager.RemoveQIDAndAssociatedNAS(profileToLogout.ID);
                    if (result)
                    {
                        Logger.LogInfo("Logout QID: {0}", profileToLogout.ZENRATECCloudID);
                        // Reloading accounts first means the removed account's profiles are no
                        // longer part of the next profile query.
                        GetAllLoggedInZENRATECIds();
                        GetAllNASProfilesForQID();
                        this.EventAggregator.GetEvent<NASConnectedEvent>().Publish(null);
                    }
                }
            }
            IsLoading = false;
        }

        /// <summary>
        /// Only records the selection; a null argument keeps the previous one.
        /// </summary>
        private void NASDeviceSelectedCommandExecute(NASEntryModel selectedDevice)
        {
            if (selectedDevice != null)
            {
                SelectedNASDevice = selectedDevice;
            }
        }

        /// <summary>
        /// Sends SelectedNASDevice and the gateway-redirect choice to the dashboard, plus a
        /// connect-immediately flag for quick connect.
        /// </summary>
        private void GotoNextView(bool quickConnect)
        {
            NavigationParameters param = new NavigationParameters();
            if (quickConnect)
            {
                param.Add(NavigationParamKeys.ConnectImmediatelySelected, true);
            }
            param.Add(NavigationParamKeys.NASEntryToConnect, SelectedNASDevice);
            param.Add(NavigationParamKeys.RedirectGateway, IsGatewayRedirect);
            this.EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.Dashboard, ViewNames.SelectNASView));
            RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.Dashboard, UriKind.Relative), NavigationCompleted, param);
        }

        /// <summary>
        /// A null device still navigates, using whatever device was selected before.
        /// </summary>
        private void NASQuickConnectCommandExecute(NASEntryModel selectedDevice)
        {
            if (selectedDevice != null)
            {
                SelectedNASDevice = selectedDevice;
            }

            GotoNextView(true);
        }

        /// <summary>
        /// A parameter that is not a NASEntryModel is ignored, and the earlier selection is sent
        /// instead.
        /// </summary>
        private void ConnectNASCommandExecute(object parameter)
        {
            if (parameter != null && parameter is NASEntryModel)
            {
                SelectedNASDevice = parameter as NASEntryModel;
            }
            GotoNextView(false);
        }

        /// <summary>
        /// Requires SelectedNASDevice to be set, because it is dereferenced. On the cloud tab, a
        /// profile still typed Default is retyped as ImportedFromQID on the shared object before
        /// the mode is chosen, so it opens in EditImportedFromQID mode.
        /// </summary>
        private void EditNASCommandExecute()
        {
            if (SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab && (int)SelectedNASDevice.NASEntryType == (int)NASEntryTypeEnum.Default)
            {
                SelectedNASDevice.NASEntryType = (long)NASEntryTypeEnum.ImportedFromQID;
            }
            NavigationParameters param = new NavigationParameters();
            param.Add(NavigationParamKeys.SelectedNASEntry, SelectedNASDevice);
            param.Add(NavigationParamKeys.NASSetupPageMode, GetNASSetupPageMode());
            param.Add("IsEditable", false);
            this.EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.NASSetupView, ViewNames.SelectNASView));
            RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.NASSetupView, UriKind.Relative), NavigationCompleted, param);
        }

        /// <summary>
        /// Maps the profile type to an edit mode. Any type other than the three listed, including
        /// Default, gives NASSetupPageMode.Default.
        /// </summary>
        private NASSetupPageMode GetNASSetupPageMode()
        {
            var nasSetupPageMode = NASSetupPageMode.Default;

            switch ((NASEntryTypeEnum)SelectedNASDevice.NASEntryType)
            {
                case NASEntryTypeEnum.AddedManually:
                    nasSetupPageMode = NASSetupPageMode.EditAddedManually;
                    break;
                case NASEntryTypeEnum.Discovered:
                    nasSetupPageMode = NASSetupPageMode.EditDiscovered;
                    break;
                case NASEntryTypeEnum.ImportedFromQID:
                    nasSetupPageMode = NASSetupPageMode.EditImportedFromQID;
                    break;
            }

            return nasSetupPageMode;
        }

        /// <summary>
        /// Asks for confirmation and then deletes the selected profile through the manager. On
        /// success the profile is also removed from both cloud lists and NASConnectedEvent is
        /// published. The saved and cloud lists are reloaded whether or not the delete worked.
        /// </summary>
        private void RemoveNASCommandExecute()
        {
            IsLoading = true;
            IDialogService dialogService = Container.Resolve<IDialogService>();
            dialogService.ShowConfirmationBoxAsDialog(String.Format(Strings.remove_nas_dialog_msg, SelectedNASDevice.Name),
                                                      MessageBoxTypeOptions.GenericConfirmation,
                                                      (callback) =>
                                                      {
                                                          if (callback != null)
                                                          {
                                                              ConfirmationBoxViewModel res = callback as ConfirmationBoxViewModel;
                                                              if (res.UserResponse.HasValue && res.UserResponse.Value == true)
                                                              {
                                                                  IsPopupNASOperationsOpen = false;
                                                                  bool result = savedNASManager.RemoveNASDevice(SelectedNASDevice);
                                                                  if (result)
                                                                  {
                                                                      Logger.LogInfo("Delete NAS profile: {0}", SelectedNASDevice.Name);
                                                                      AllNASEntriesZENRATECCloud.Remove(SelectedNASDevice);
                                                                      NASEntriesZENRATECCloud.Remove(SelectedNASDevice);
                                                                      this.EventAggregator.GetEvent<NASConnectedEvent>().Publish(null);
                                                                  }
                                                                  else
                                                                  {
                                                                      Logger.LogError("Failed to delete NAS profile: {0}", SelectedNASDevice.Name);
                                                                  }
                                                                  FetchSavedNASEntries();
                                                                  GetAllNASProfilesForQID();
                                                              }
                                                          }
                                                      },
                                                      Strings.nas_row_option_remove);
            // Reassigning SearchText re-runs filtering and sorting on the current tab.
            SearchText = SearchText;
            IsLoading = false;
        }

        /// <summary>
        /// Navigates to discovery only when a network is available; otherwise it shows the
        /// discovery-specific no-network message. Exceptions are logged and not rethrown.
        /// </summary>
        private void DiscoverNASCommandExecute()
        {
            try
            {
                if (GenericHelper.IsConnectedToNetwork() == true)
                {
                    this.EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.DiscoveredNASView, ViewNames.SelectNASView));
                    RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.DiscoveredNASView, UriKind.Relative), NavigationCompleted);
                }
                else
                {
                    ShowNetworkConnectMessageBox(true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DiscoverNASCommandExecute Exception: {0}-{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Marshals to the UI thread through the dispatcher, so callers on other threads can use
        /// it. For discovery the fixed discovery message is shown and customMessage is ignored.
        /// </summary>
        private void ShowNetworkConnectMessageBox(bool isDiscover, string customMessage = null)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                IDialogService dialogService = Container.Resolve<IDialogService>();
                dialogService.ShowConfirmationBoxAsDialog((isDiscover ? Strings.NoInternet_DiscoveryErrorMessage : customMessage),
                                                           MessageBoxTypeOptions.GenericMessage);
            }));
        }

        /// <summary>
        /// Reloads the account list but keeps the filter ticks. The IDs ticked in the old
        /// collection are captured first, and each reloaded account is ticked only if its ID was
        /// among them, so new accounts start unticked.
        /// </summary>
        private void GetAllLoggedInZENRATECIds()
        {
            // This query is deferred, but it holds the old collection object. That collection is
            // replaced below rather than cleared, so the query still reads the old ticks when the
            // ForEach evaluates it.
            IEnumerable<long> selectedQIDs = (ZENRATECCloudIds == null || !ZENRATECCloudIds.Any()) ? new List<long>() : ZENRATECCloudIds.Where(q => q.IncludeInFilter == true).Select(u => u.ID);
            ZENRATECCloudIds = new ObservableCollection<QIDModel>();
            var qids = savedNASManager.GetAllLoggedInQIDs();
            if (qids != null && qids.Any())
            {
                qids.ForEach((a) => a.IncludeInFilter = selectedQIDs.Contains(a.ID));
                ZENRATECCloudIds.AddRange(qids);
            }
        }

        /// <summary>
        /// Loads the stored cloud profiles for every logged-in account, labels each with its
        /// account's display ID, orders them by Name and replaces the visible list, which also
        /// resets View and the grouping.
        /// </summary>
        private void GetAllNASProfilesForQID()
        {
            try
            {
                IsLoading = true;
                // The account list must already be loaded, which is why OnNavigatedTo calls
                // GetAllLoggedInZENRATECIds first.
                AllNASEntriesZENRATECCloud = savedNASManager.GetAllNASProfilesForQID(ZENRATECCloudIds.Select(q => q.ID).ToList());
                if (AllNASEntriesZENRATECCloud != null && AllNASEntriesZENRATECCloud.Any())
                {
                    AllNASEntriesZENRATECCloud.ForEach((nas) =>
                    {
                        // First throws when a profile's AssociatedQID is not among the logged-in
                        // accounts. The catch below then swallows it, and NASEntriesZENRATECCloud
                        // is not rebuilt from this fetch.
                        nas.ZENRATECCloudID = ZENRATECCloudIds.First((q) => q.ID == nas.AssociatedQID).ZENRATECCloudID;
                    });
                    AllNASEntriesZENRATECCloud = AllNASEntriesZENRATECCloud.OrderBy((a) => a.Name).ToList();
                }
                NASEntriesZENRATECCloud = AllNASEntriesZENRATECCloud == null ? new List<NASEntryModel>().ToObservableCollection() : AllNASEntriesZENRATECCloud.ToObservableCollection();
                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Fetches one account's devices from the manager, passing 0 and 100. A result of exactly
        /// one entry flagged IsAccessTokenInvalid is taken as an expired token. If a refresh token
        /// exists, both tokens are renewed and saved, and the fetch is repeated once.
        /// </summary>
        private async Task<List<NASEntryModel>> GetMyZENRATECCloudNASEntries(QIDModel qid)
        {
            List<NASEntryModel> nasEntriesForQID = await savedNASManager.GetMyZENRATECCloudNASEntries(qid.AccessToken, 0, 100);
            if (nasEntriesForQID != null && nasEntriesForQID.Any())
            {
                if (nasEntriesForQID.Count == 1 && nasEntriesForQID[0].IsAccessTokenInvalid && !string.IsNullOrEmpty(qid.RefreshToken))
                {
                    var newTokens = await savedNASManager.RefreshZENRATECCloudAccountToken(qid.RefreshToken);
                    // In the refresh result, the second item is the new refresh token and the
                    // first is the access token.
                    qid.RefreshToken = newTokens.Item2;
                    qid.AccessToken = newTokens.Item1;
                    savedNASManager.SaveZENRATECCloudProfileToDB(qid);
                    nasEntriesForQID = await savedNASManager.GetMyZENRATECCloudNASEntries(qid.AccessToken, 0, 100);

                }

                // VPN status is requested one device at a time, only for devices with a
                // CloudDeviceId, using the access token as it stands after any refresh.
                for (int i = 0; i < nasEntriesForQID.Count; i++)
                {
                    var nas = nasEntriesForQID[i];
                    if (!string.IsNullOrEmpty(nas.CloudDeviceId))
                    {
                        var vpnStatus = await savedNASManager.GetDeviceVPNStatus(qid.AccessToken, nas.CloudDeviceId);
                        nas.IsVPNEnabled = vpnStatus.Item1;
                        nas.IsQBeltEnabled = vpnStatus.Item2;
                    }
                }

                // Every entry is tagged with this account and typed ImportedFromQID before it is
                // appended to the shared cloudNASProfiles.
                nasEntriesForQID.ForEach((r) =>
                {
                    r.AssociatedQID = qid.ID;
                    r.ZENRATECCloudID = qid.ZENRATECCloudID;
                    r.NASEntryType = (long)NASEntryTypeEnum.ImportedFromQID;
                });

                cloudNASProfiles.AddRange(nasEntriesForQID);
            }
            else
            { //Added to handle invalid access token
                // The placeholder has no properties and is still appended, so the import view
                // receives one entry for an account that returned nothing.
                cloudNASProfiles.Add(new NASEntryModel { AssociatedQID = qid.ID, IsAccessTokenInvalid = true, ZENRATECCloudID = qid.ZENRATECCloudID, NASEntryType = (long)NASEntryTypeEnum.ImportedFromQID, NASEntryProperties = null });
            }


            // Callers in this class ignore the returned list and read cloudNASProfiles instead.
            return nasEntriesForQID;
        }

        /// <summary>
        /// Refreshes from every logged-in account when a network is available. The account
        /// collection is copied first, so the loop works on a fixed list.
        /// </summary>
        private async void RefreshNASListCommandExecute()
        {
            if (GenericHelper.IsConnectedToNetwork())
            {
                await RefreshNASListFromQIDs(ZENRATECCloudIds.ToList());
            }
            else
            {
                ShowNetworkConnectMessageBox(false, Strings.NoInternet_ErrorMessage);
            }
        }

        /// <summary>
        /// Fetches devices for all accounts, then looks up country and coordinates for each
        /// collected entry. If anything was collected, it opens the import view with that list.
        /// With no accounts it starts the sign-in flow instead and leaves the tab unchanged.
        /// </summary>
        private async Task RefreshNASListFromQIDs(List<QIDModel> zenratecCloudIds)
        {
            IsLoading = true;
            // The list is cleared before each refresh, because GetMyZENRATECCloudNASEntries only
            // appends to it.
            cloudNASProfiles.Clear();

            if (zenratecCloudIds != null && zenratecCloudIds.Any())
            {
                await zenratecCloudIds.ToList().ForEachAsync(Environment.ProcessorCount * 2, (r) => GetMyZENRATECCloudNASEntries(r));
                if (cloudNASProfiles != null && cloudNASProfiles.Any())
                {
                    // Geolocation starts only after every account fetch has finished, because it
                    // walks cloudNASProfiles as a whole.
                    await cloudNASProfiles.ForEachAsync(Environment.ProcessorCount * 2, async (r) => await GetCountryForNASIPAddress(r));
                }
                if (cloudNASProfiles.Any())
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add(NavigationParamKeys.NASDeviceList, cloudNASProfiles);
                    this.EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.ImportNASView, ViewNames.SelectNASView));
                    RegionManager.RequestNavigate(RegionNames.MainRegion,
                                                  new Uri(ViewNames.ImportNASView, UriKind.Relative),
                                                  NavigationCompleted,
                                                  param);
                }

                // Switches to the cloud tab even when navigation to the import view was requested
                // above.
                SelectedTabIndex = (int)SelectedTab.MyZenratecCloudTab;
                IsLoading = false;
            }
            else
            {
                SignInFromNewAccountCommandExecute();
            }
        }

        /// <summary>
        /// Copies the manager's lookup tuple in order: country, country code, then latitude and
        /// longitude converted to decimal.
        /// </summary>
        private async Task GetCountryForNASIPAddress(NASEntryModel nas)
        {
            var countryInfo = await savedNASManager.GetCountryForNASIPAddress(nas.IPAddress);
            nas.Country = countryInfo.Item1;
            nas.CountryCode = countryInfo.Item2;
            nas.Latitude = (decimal)countryInfo.Item3;
            nas.Longitude = (decimal)countryInfo.Item4;
        }

        /// <summary>
        /// Only the exact string NAS turns redirect on. Any other value, including null, turns it
        /// off.
        /// </summary>
        private void DefaultGatewayChangeCommandExecute(string gateway)
        {
            if (gateway == "NAS")
                IsGatewayRedirect = true;
            else
                IsGatewayRedirect = false;

        }

        /// <summary>
        /// Records the sort for the active tab without re-sorting; the new order appears only when
        /// ApplyFilterCommandExecute runs. If parsing fails, TryParse leaves the enum's zero value,
        /// which is still stored.
        /// </summary>
        private void RadioButtonSortCheckedCommandExecute(string enumValue)
        {
            NASDevicesSortOptions parsedEnumValue;
            bool result = Enum.TryParse(enumValue, out parsedEnumValue);
            selectedSortOption = parsedEnumValue;
            if (SelectedTabIndex == (int)SelectedTab.SavedProfilesTab)
            {
                selectedSortOptionTabSaved = parsedEnumValue;
            }
            else
            {
                selectedSortOptionTabZENRATECCloud = parsedEnumValue;
            }
        }
        /// <summary>
        /// Filter popup state, taken when the popup opens or a filter is applied: the ticked
        /// account IDs, grouping, whether the VPN filter is on, and the sort option.
        /// </summary>
        private Tuple<List<long>, bool, bool, NASDevicesSortOptions> filterPopupSnapshot;
        /// <summary>
        /// Masks each address byte with the matching mask byte. Example: bytes 192,168,1,20 with
        /// mask 255,255,255,0 give 192,168,1,0. Byte arrays of different lengths, such as IPv4
        /// against IPv6, throw.
        /// </summary>
        private IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] networkAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(networkAddress);
        }

        /// <summary>
        /// Two addresses count as one subnet when both give the same network address under the same
        /// mask, here the local interface's mask.
        /// </summary>
        private bool IsInSameSubnet(IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            IPAddress network1 = GetNetworkAddress(address, subnetMask);
            IPAddress network2 = GetNetworkAddress(address2, subnetMask);

            return network1.Equals(network2);
        }

        /// <summary>
        /// Returns a lazily ordered sequence for the name and recent-connection sorts, and a built
        /// list for the latency and LAN sorts. Options not listed return the input unchanged.
        /// </summary>
        private IEnumerable<NASEntryModel> GetSortedCollection(NASDevicesSortOptions sortBy, IEnumerable<NASEntryModel> collection)
        {
            List<NASEntryModel> sortedCollection = new List<NASEntryModel>();

            switch (sortBy)
            {
                case NASDevicesSortOptions.NameAscending:
                    return collection.OrderBy(c => c.Name);

                case NASDevicesSortOptions.NameDescending:
                    return collection.OrderByDescending(c => c.Name);

                case NASDevicesSortOptions.LatencyAscending:
                    {
                        // A missing latency is written back onto the entry as decimal.MaxValue so
                        // it sorts last, and the entry keeps that value afterwards. Example: 12,
                        // null and 5 sort to 5, 12, MaxValue.
                        collection.ToList().ForEach((entry) =>
                        {
                            if (entry.Latency == null || (entry.Latency != null && entry.Latency.Value == decimal.MinValue))
                                entry.Latency = decimal.MaxValue;
                            sortedCollection.Add(entry);
                        });
                        sortedCollection = sortedCollection.OrderBy(c => c.Latency).ToList();
                        break;
                    }
                case NASDevicesSortOptions.LatecyDescending:
                    {
                        // The mirror case: null and MaxValue become MinValue, so unmeasured
                        // entries sort last in descending order. This also turns a marker left by
                        // the ascending sort back into a last-place value.
                        collection.ToList().ForEach((entry) =>
                        {
                            if (entry.Latency == null || (entry.Latency != null && entry.Latency.Value == decimal.MaxValue))
                                entry.Latency = decimal.MinValue;
                            sortedCollection.Add(entry);
                        });
                        sortedCollection = sortedCollection.OrderByDescending(c => c.Latency).ToList();
                    }
                    break;

                case NASDevicesSortOptions.RecentlyConnected:
                    {
                        return collection.OrderByDescending(c => c.LastConnected);
                    }
                // Marks each entry IsLAN when its parsed address shares a subnet with a local IPv4
                // address, then puts LAN entries first.
                case NASDevicesSortOptions.LANorWAN:
                    {
                        try
                        {
                            collection.ToList().ForEach((entry) =>
                            {
                                entry.IsLAN = false;
                                IPAddress parsedAddress;

                                if (IPAddress.TryParse(entry.IPAddress, out parsedAddress))
                                {
                                    foreach (NetworkInterface nc in NetworkInterface.GetAllNetworkInterfaces())
                                    {
                                        IPInterfaceProperties ipProp = nc.GetIPProperties();
                                        // Only the first IPv4 address of each interface is
                                        // compared, because the inner loop breaks after it. The
                                        // outer loop stops at the first interface that matches.
                                        foreach (UnicastIPAddressInformation unicastAddr in ipProp.UnicastAddresses)
                                        {
                                            if (unicastAddr.Address.AddressFamily == AddressFamily.InterNetwork)
                                            {
                                                IPAddress localIpAddress = unicastAddr.Address;
                                                IPAddress localSubnetMask = unicastAddr.IPv4Mask;
                                                entry.IsLAN = IsInSameSubnet(localIpAddress, parsedAddress, localSubnetMask);
                                                break;
                                            }
                                        }
                                        if (entry.IsLAN == true)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                    entry.IsLAN = false;
                                sortedCollection.Add(entry);
                            });
                        }
                        catch (Exception ex)
                        {
                            var log = String.Format("error in sorting: {0} - {1}\n\r {2}", ex.GetType().ToString(), ex.Message, ex.StackTrace);
                            Logger.LogError(log);
                        }
                        finally
                        {
                            // This runs in finally, so after an exception the entries processed so
                            // far are still returned, with LAN entries first, since true sorts
                            // above false in descending order.
                            sortedCollection = sortedCollection.OrderByDescending(c => c.IsLAN).ToList();
                        }
                        break;
                    }
                default:
                    return collection;
            }
            return sortedCollection;
        }

        /// <summary>
        /// Rebuilds the sort choices from the enum descriptions. The cloud tab leaves out both
        /// latency sorts, and a tab index other than the two known tabs gets no options. The entry
        /// matching selectedSortOption starts checked.
        /// </summary>
        private void SetNASDevicesDefaultSortOptions()
        {
            SortNASDevicesOptions = new ObservableCollection<NASEnumDisplayEntity>();
            var attributes = EnumsHelper.GetEnumAndDescriptionValues(typeof(NASDevicesSortOptions));
            foreach (var kvp in attributes)
            {
                if (SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab && (kvp.Key == NASDevicesSortOptions.LatecyDescending.ToString() || kvp.Key == NASDevicesSortOptions.LatencyAscending.ToString()))
                    continue;
                else if (SelectedTabIndex == (int)SelectedTab.SavedProfilesTab || SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab)
                {
                    SortNASDevicesOptions.Add(new NASEnumDisplayEntity
                    {
                        EnumDescription = kvp.Value,
                        EnumValue = kvp.Key,
                        IsChecked = kvp.Key == selectedSortOption.ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Groups by ZENRATECCloudID only when grouping is on and at least one account is ticked;
        /// otherwise the view stays ungrouped.
        /// </summary>
        private void SetGroupProperty()
        {
            View.GroupDescriptions.Clear();
            if (IsGroupEnabled && ZENRATECCloudIds.Any(q => q.IncludeInFilter == true))
            {
                View.GroupDescriptions.Add(new PropertyGroupDescription("ZENRATECCloudID"));
            }
        }

        /// <summary>
        /// Only closes the popup. The closed handler then restores the snapshot taken when the
        /// popup opened, which drops changes that were not applied.
        /// </summary>
        private void CancelFilterCommandExecute()
        {
            IsPopupFilterAndSortOpen = false;
        }

        private void FilterPopupOpenedCommandExecute()
        {
            UpdateFilterSnapshot();
        }

        /// <summary>
        /// Restores the popup's state from filterPopupSnapshot. After Apply the snapshot already
        /// holds the applied values, so the same values are written back; after a cancel or
        /// dismissal the ticks, grouping, VPN filter and sort revert. Restoring IsGroupEnabled to
        /// false unticks every account again through its setter.
        /// </summary>
        private void FilterPopupClosedCommandExecute()
        {
            if (filterPopupSnapshot != null)
            {
                var qids = ZENRATECCloudIds.ToList();
                qids.ForEach((c) =>
                {
                    if (filterPopupSnapshot.Item1.Contains(c.ID))
                    {
                        c.IncludeInFilter = true;
                    }
                    else
                    {
                        c.IncludeInFilter = false;
                    }
                });
                ZENRATECCloudIds.Clear();
                ZENRATECCloudIds = new ObservableCollection<QIDModel>(qids);
                IsGroupEnabled = filterPopupSnapshot.Item2;
                IsVPNEnabled = filterPopupSnapshot.Item3 ? 1 : 0;

                var list = SortNASDevicesOptions.ToList();
                list.ForEach((s) => s.IsChecked = false);
                selectedSortOption = filterPopupSnapshot.Item4;
                // The radio list is replaced only when the restored option is among the current
                // tab's choices. A latency sort restored on the cloud tab leaves every option
                // unchecked, because the flags were already cleared on the shared objects.
                if (list.Any((s) => s.EnumValue == selectedSortOption.ToString()))
                {
                    list.First(s => s.EnumValue == selectedSortOption.ToString()).IsChecked = true;
                    SortNASDevicesOptions = new ObservableCollection<NASEnumDisplayEntity>(list);
                }
            }
        }

        /// <summary>
        /// Saves the sort to user settings and takes a new snapshot, so closing the popup keeps
        /// these choices. It then sets grouping and re-runs the search, which filters, sorts and
        /// closes the popup.
        /// </summary>
        private void ApplyFilterCommandExecute()
        {
            DRAVANIXUserSettings.Default.MainSortingColumn = (int)selectedSortOption;
            DRAVANIXUserSettings.Default.Save();
            UpdateFilterSnapshot();
            // Grouping here depends on IsGroupEnabled alone. On the cloud tab, the search below
            // replaces NASEntriesZENRATECCloud, whose setter applies the stricter rule in
            // SetGroupProperty to the new view.
            View.GroupDescriptions.Clear();
            if (IsGroupEnabled)
            {
                View.GroupDescriptions.Add(new PropertyGroupDescription("ZENRATECCloudID"));
            }
            UpdateSearchResults(SearchText);
        }

        private void UpdateFilterSnapshot()
        {
            filterPopupSnapshot = new Tuple<List<long>, bool, bool, NASDevicesSortOptions>(
                    (ZENRATECCloudIds != null && ZENRATECCloudIds.Any(q => q.IncludeInFilter == true)) ? ZENRATECCloudIds.Where(q => q.IncludeInFilter == true).Select(u => u.ID).ToList() : new List<long>(),
                    IsGroupEnabled,
                    IsVPNEnabled > 0,
                    this.selectedSortOption);
        }


        /// <summary>
        /// Matches a substring of Name without regard to case, by upper-casing both sides, so an
        /// empty or null filter matches every profile. The active tab decides which full list is
        /// searched.
        /// </summary>
        private void UpdateSearchResults(string filter)
        {
            List<NASEntryModel> collectionToFilter = new List<NASEntryModel>();
            filter = filter ?? string.Empty;
            IsLoading = true;
            if (SelectedTabIndex == (int)SelectedTab.SavedProfilesTab)
            {
                NASEntriesSaved.Clear();
                collectionToFilter = allSavedProfiles.Where(profile => profile.Name.ToUpper().Contains(filter.ToUpper())).ToList();
            }
            else
            {
                collectionToFilter = AllNASEntriesZENRATECCloud.Where(n => n.Name.ToUpper().Contains(filter.ToUpper())).ToList();
            }
            ApplyFilterOnCollection(collectionToFilter);
            RaisePropertyChanged(nameof(IsAnyNASAvailable));
            RaisePropertyChanged(nameof(IsAnySearchResultAvailable));
            IsLoading = false;
        }

        /// <summary>
        /// The saved tab is only sorted. The cloud tab is first filtered by the VPN flag and by
        /// account, then sorted.
        /// </summary>
        private void ApplyFilterOnCollection(List<NASEntryModel> collectionToFilter)
        {
            IsLoading = true;
            if (SelectedTabIndex == (int)SelectedTab.MyZenratecCloudTab)
            {
                // With IsVPNEnabled at 0, every entry passes the VPN part; at 1, only entries with
                // IsVPNEnabled above zero or with IsQBeltEnabled pass. The account part applies
                // only when grouping is on and some account is ticked, and then keeps entries
                // whose AssociatedQID is ticked; otherwise every entry passes.
                NASEntriesZENRATECCloud = GetSortedCollection(selectedSortOption, collectionToFilter.Where(n => ((n.IsVPNEnabled == this.IsVPNEnabled || n.IsQBeltEnabled == (IsVPNEnabled > 0)) || (n.IsVPNEnabled > 0 || n.IsQBeltEnabled)) && (IsGroupEnabled ? (!IsGroupEnabled || ZENRATECCloudIds.Any(q => q.IncludeInFilter == true)) ? IsGroupEnabled ? ZENRATECCloudIds.Where(q => q.IncludeInFilter == true).Select(q => q.ID).Contains(n.AssociatedQID.Value) : false : true : true))).ToObservableCollection();
            }
            else
            {
                NASEntriesSaved = GetSortedCollection(selectedSortOption, collectionToFilter).ToObservableCollection();
            }
            // Every search or filter pass closes the filter popup, whichever tab is active.
            IsPopupFilterAndSortOpen = false;
            IsLoading = false;
        }
    }
}
