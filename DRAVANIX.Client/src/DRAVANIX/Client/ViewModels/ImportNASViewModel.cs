/*
 * Loads the NAS entries tied to one or more signed-in cloud accounts, lets the user filter and
 * tick them, and saves the ticked ones as imported entries. Data arrives through navigation,
 * either as a ready list or as a logged-in account model whose devices are then fetched.
 * AllNASEntries is the master list and NASEntriesZENRATECCloud is what the view shows. Search and
 * select/deselect rebuild the shown list from the master list, while fetching edits both lists in
 * step. Import reads only the shown list, then pops the view stack and navigates to the select
 * view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Unity;
using Prism.Commands;
using Prism.Regions;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.Logger;

namespace DRAVANIX.Client.ViewModels
{
    public class ImportNASViewModel : ViewModelBase
    {
        #region Private Properties


        /// <summary>
        /// Does all fetching, VPN status lookup, country lookup and saving for this view model.
        /// </summary>
        private readonly ISavedNASEntryManager savedNASManager;

        /// <summary>
        /// The collection bound to the view, holding a filtered subset of AllNASEntries. Most paths
        /// replace the instance instead of editing it, so the view is told through SetProperty.
        /// </summary>
        private ObservableCollection<NASEntryModel> nasEntriesZENRATECCloud;

        private bool isPopupSelectDeselectOpen;

        private string searchText;

        /// <summary>
        /// Recomputed after navigation and after each fetch as "at least one entry has a valid
        /// access token".
        /// </summary>
        private bool isNASAvailableToImport;

        #endregion

        #region Properties
        public bool IsPopupSelectDeselectOpen
        {
            get { return isPopupSelectDeselectOpen; }
            set
            {
                SetProperty(ref isPopupSelectDeselectOpen, value);
            }
        }

        public bool IsNASAvailableToImport
        {
            get { return isNASAvailableToImport; }
            set
            {
                // ShowNoNASFoundMessage has no backing field, so the view only re-reads it when it
                // is raised by name, as here.
                SetProperty(ref isNASAvailableToImport, value);
                RaisePropertyChanged("ShowNoNASFoundMessage");
            }
        }

        public bool ShowNoNASFoundMessage
        {
            // True when the master list is null or empty. A list holding only the placeholder
            // entry for an account with no devices still counts as non-empty.
            get { return !(AllNASEntries != null && AllNASEntries.Any()); }
        }

        /// <summary>
        /// Master list that filtering and select/deselect draw from; navigation replaces the
        /// instance.
        /// </summary>
        public List<NASEntryModel> AllNASEntries { get; set; }

        public ObservableCollection<NASEntryModel> NASEntriesZENRATECCloud
        {
            get { return nasEntriesZENRATECCloud; }
            set
            {
                SetProperty(ref nasEntriesZENRATECCloud, value);
            }
        }
        public DelegateCommand SignInFromNewAccountCommand { get; private set; }
        public DelegateCommand ImportNASListCommand { get; private set; }
        public DelegateCommand BackCommand { get; private set; }
        public DelegateCommand SelectAllCommand { get; private set; }
        public DelegateCommand DeSelectAllCommand { get; private set; }

        public ICommand SelectDeselectAllCommand { get; set; }
        public ICommand RefreshQIDAccessTokenCommand { get; set; }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                SetProperty(ref searchText, value);
                // Runs even when SetProperty finds the value unchanged, so the shown list is
                // rebuilt on every assignment.
                UpdateSearchResults(value);
            }
        }
        #endregion

        #region Constructor
        public ImportNASViewModel(ISavedNASEntryManager savedNASManager,
            ILogger logger) : base(logger)
        {
            ImportNASListCommand = new DelegateCommand(ImportNASListCommandExecute);
            BackCommand = new DelegateCommand(BackViewCommandExecute);
            SelectAllCommand = new DelegateCommand(SelectAllCommandExecute);
            DeSelectAllCommand = new DelegateCommand(DeSelectAllCommandExecute);
            SelectDeselectAllCommand = new DelegateCommand<object>(SelectDeselectAllCommandExecute);
            SignInFromNewAccountCommand = new DelegateCommand(SignInFromNewAccountCommandExecute);
            RefreshQIDAccessTokenCommand = new DelegateCommand<object>(RefreshQIDAccessTokenExecute);
            this.savedNASManager = savedNASManager;
            NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>();
            // Both lists start empty so that search and select work before any navigation fills
            // them.
            AllNASEntries = new List<NASEntryModel>();
        }

        #endregion

        #region Public Methods
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            UpdateViewStack(string.Empty);
            var parameters = navigationContext.Parameters;
            // A supplied device list takes priority; the logged-in account model is only looked at
            // when no list key is present.
            if (parameters.Any(p => p.Key == NavigationParamKeys.NASDeviceList))
            {
                if ((parameters[NavigationParamKeys.NASDeviceList] as List<NASEntryModel>) != null)
                {
                    // The caller's list instance becomes the master list as is, so later edits
                    // here change the caller's list too.
                    AllNASEntries = (List<NASEntryModel>)parameters[NavigationParamKeys.NASDeviceList];

                    //enable No MyNAS message if there is atleast one NAS which is available to import
                    IsNASAvailableToImport = AllNASEntries.Any(a => a.IsAccessTokenInvalid == false);

                    // An entry is importable by default only if IsVPNEnabled is above zero or
                    // IsQBeltEnabled is set, for example 0 and false gives CanImport false.
                    AllNASEntries.ForEach(a => a.CanImport = a.IsVPNEnabled > 0 || a.IsQBeltEnabled);
                    // Only entries with an AssociatedQID are shown, but select/deselect and search
                    // rebuild from the whole master list and can show the rest.
                    NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>(AllNASEntries.Where(nas => nas.AssociatedQID != null));
                }
            }
            else if (parameters.Any(p => p.Key == NavigationParamKeys.LoggedInQIDModel) && parameters[NavigationParamKeys.LoggedInQIDModel] is QIDModel)
            {
                // Both lists are reset before fetching, so entries from an earlier navigation do
                // not remain.
                IsLoading = true;
                NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>();
                AllNASEntries = new List<NASEntryModel>();
                var qidModel = (QIDModel)parameters[NavigationParamKeys.LoggedInQIDModel];
                await GetNASDevicesForQID(qidModel);
                IsLoading = false;
            }
            return;
        }
        #endregion

        #region Private methods
        private void SelectDeselectAllCommandExecute(object isChecked)
        {
            // The command parameter must be a boxed bool; any other value makes the cast throw.
            if ((bool)isChecked) SelectAllCommandExecute();
            else DeSelectAllCommandExecute();
        }

        private void DeSelectAllCommandExecute()
        {
            // The rebuild below lists every master entry, so any active search filter is dropped.
            NASEntriesZENRATECCloud.Clear();
            IsPopupSelectDeselectOpen = false;
            if (AllNASEntries != null)
            {
                AllNASEntries.ForEach(n => n.CanImport = false);
                NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>(AllNASEntries);
            }
        }

        private void SelectAllCommandExecute()
        {
            NASEntriesZENRATECCloud.Clear();
            IsPopupSelectDeselectOpen = false;
            if (AllNASEntries != null)
            {
                AllNASEntries.ForEach(n => n.CanImport = true);
                NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>(AllNASEntries);
            }
        }

        private void UpdateSearchResults(string searchText)
        {
            NASEntriesZENRATECCloud.Clear();
            searchText = searchText ?? string.Empty;
            IsLoading = true;
            RaisePropertyChanged("ShowNoNASFoundMessage");
            // Matching is case-insensitive through ToUpper on both sides, and a null Name is
            // treated as empty. An empty search matches every entry, and "ab" matches "LabNAS".
            var result = AllNASEntries.Where(n => (n.Name ?? string.Empty).ToUpper().Contains(searchText.ToUpper())).ToList();
            NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>(result);
            IsLoading = false;
        }

        private void ImportNASListCommandExecute()
        {
            // Only visible, ticked entries with a valid token, an IP address and a name are
            // imported. Entries hidden by a search and the placeholder entry are always left out.
            var selectedList = NASEntriesZENRATECCloud.Where(q => q.CanImport && !q.IsAccessTokenInvalid && q.IPAddress != null && q.Name != null).ToList();

            if (selectedList.Any() == false)
            {
                var dialogService = Container.Resolve<IDialogService>();
                dialogService.ShowConfirmationBoxAsDialog(Strings.Import_NoNASSelected,
                    MessageBoxTypeOptions.GenericMessage, null);
                return;
            }

            // A null result from the save is treated as failure; an empty list still counts as
            // success.
            var importList = savedNASManager.SaveAllImportedNAS(selectedList);
            if (importList != null)
            {
                // Only the first selected entry's cloud ID is logged, even when several accounts
                // are involved.
                Logger.LogInfo("Import Nas Profile {0}", selectedList.First().ZENRATECCloudID);
                // The current view is popped from the stack before navigating, and the flag tells
                // the select view which tab to open.
                EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);
                var navParams = new NavigationParameters();
                navParams.Add(NavigationParamKeys.SelectedTabZENRATECCloud, true);
                EventAggregator.GetEvent<ViewNavigatedEvent>()
                    .Publish(new Tuple<string, string>(ViewNames.SelectNASView, ViewNames.ImportNASView));
                RegionManager.RequestNavigate(RegionNames.MainRegion,
                    new Uri(ViewNames.SelectNASView, UriKind.Relative), navParams);
            }
            else
            {
                Logger.LogError("Failed to import the NAS profile from QID {0}", selectedList.First().ZENRATECCloudID);
            }
        }

        private void RefreshQIDAccessTokenExecute(object obj)
        {
            if (GenericHelper.IsConnectedToNetwork())
            {
                // The parameter is expected to be a grouping from the view's collection view, so
                // only a group with at least one item opens the login dialog.
                var qidToUpdate = (CollectionViewGroup)obj;
                if (qidToUpdate.Items != null && qidToUpdate.Items.Any())
                {
                    var nasToUpdate = (NASEntryModel)qidToUpdate.Items.First();
                    //redirect to Updatevsignin to get the new qid credendials
                    var dialogService = Container.Resolve<IDialogService>();
                    // When the dialog returns a saved account, that account's devices are fetched
                    // again, which replaces its old entries in both lists.
                    dialogService.ShowLoginViewAsDialog(async callBack =>
                    {
                        var login = (LoginViewModel)callBack;
                        if (login.SaveResult != null)
                        {
                            await GetNASDevicesForQID(login.SaveResult);
                        }
                    }, true, true);
                }
            }
            else
            {
                ShowNetworkConnectMessageBox();
            }
        }

        private void SignInFromNewAccountCommandExecute()
        {
            if (GenericHelper.IsConnectedToNetwork())
            {
                var dialogService = Container.Resolve<IDialogService>();
                IsLoading = true;
                // The callback re-fetches devices for the newly signed-in account; nothing happens
                // if the dialog returns no saved result.
                dialogService.ShowLoginViewAsDialog(async callBack =>
                {
                    var login = (LoginViewModel)callBack;
                    if (login.SaveResult != null)
                    {
                        await GetNASDevicesForQID(login.SaveResult);
                    }
                },
                true, false);
                IsLoading = false;
            }
            else
            {
                ShowNetworkConnectMessageBox();
            }
        }

        private void ShowNetworkConnectMessageBox()
        {
            // Invoke runs the dialog on the UI thread and waits for it, so this can be called from
            // a background continuation.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    var dialogService = Container.Resolve<IDialogService>();
                    dialogService.ShowConfirmationBoxAsDialog(Strings.SelectNAS_NetworkWarning_SignIn,
                        MessageBoxTypeOptions.GenericMessage, null);
                }));
        }

        /// <summary>
        /// Refreshes one account's entries: fetch, remove that account's old entries, enrich the
        /// new ones, then append them to both lists.
        /// </summary>
        private async Task GetNASDevicesForQID(QIDModel savedQID)
        {
            //To update the list each time new device is added
            var listToAppend = await savedNASManager.GetMyZENRATECCloudNASEntries(savedQID.AccessToken, 0, 100);
            //Delete previous entries and re-add them
            if (AllNASEntries.Any(a => a.AssociatedQID == savedQID.ID))
            {
                // Walks backwards so that RemoveAt does not shift entries not yet visited.
                for (var i = AllNASEntries.Count - 1; i > -1; i--)
                {
                    if (AllNASEntries[i].AssociatedQID == savedQID.ID)
                    {
                        AllNASEntries.RemoveAt(i);
                    }
                }
            }
            if (NASEntriesZENRATECCloud.Any(a => a.AssociatedQID == savedQID.ID))
            {
                for (var i = NASEntriesZENRATECCloud.Count - 1; i > -1; i--)
                {
                    if (NASEntriesZENRATECCloud[i].AssociatedQID == savedQID.ID)
                    {
                        NASEntriesZENRATECCloud.RemoveAt(i);
                    }
                }
            }

            if (listToAppend != null && listToAppend.Any())
            {
                for (var i = 0; i < listToAppend.Count; i++)
                {
                    var r = listToAppend[i];
                    // VPN status is fetched one device at a time and only for entries with a cloud
                    // device ID; the others keep their default status.
                    if (!string.IsNullOrEmpty(r.CloudDeviceId))
                    {
                        var ret = await savedNASManager.GetDeviceVPNStatus(savedQID.AccessToken, r.CloudDeviceId);
                        r.IsVPNEnabled = ret.Item1;
                        r.IsQBeltEnabled = ret.Item2;
                    }
                }

                // Stamps each fetched entry with the owning account and applies the same
                // importable rule used after navigation.
                listToAppend.ForEach(r =>
                {
                    r.AssociatedQID = savedQID.ID;
                    r.ZENRATECCloudID = savedQID.ZENRATECCloudID;
                    r.NASEntryType = (long)NASEntryTypeEnum.ImportedFromQID;
                    r.CanImport = r.IsVPNEnabled > 0 || r.IsQBeltEnabled;
                });
                AllNASEntries.AddRange(listToAppend);
                NASEntriesZENRATECCloud.AddRange(listToAppend);
                if (NASEntriesZENRATECCloud.Any())
                {
                    // Country lookups run for every shown entry, not only the new ones, with the
                    // concurrency argument set to twice the processor count (16 on an 8-core
                    // machine).
                    await NASEntriesZENRATECCloud.ForEachAsync(Environment.ProcessorCount * 2,
                   r => GetCountryForNASIPAddress(r));
                }
            }
            else
            {
                // With no devices, or a null result, a placeholder marked as having an invalid
                // token keeps the account visible. It is left out of import and of
                // IsNASAvailableToImport.
                var emptyNasEntryModel = new NASEntryModel()
                {
                    AssociatedQID = savedQID.ID,
                    IsAccessTokenInvalid = true,
                    ZENRATECCloudID = savedQID.ZENRATECCloudID,
                    NASEntryType = (long)NASEntryTypeEnum.ImportedFromQID,
                    NASEntryProperties = null
                };
                AllNASEntries.Add(emptyNasEntryModel);
                NASEntriesZENRATECCloud.Add(emptyNasEntryModel);
            }
            // Recomputed from the master list after both additions, so entries of earlier accounts
            // count too.
            IsNASAvailableToImport = AllNASEntries != null && AllNASEntries.Any(a => a.IsAccessTokenInvalid == false);
        }

        private async Task GetCountryForNASIPAddress(NASEntryModel nas)
        {
            // The returned tuple holds country name, country code, latitude and longitude in that
            // order; the last two are cast to decimal.
            var countryInfo = await savedNASManager.GetCountryForNASIPAddress(nas.IPAddress, false);
            nas.Country = countryInfo.Item1;
            nas.CountryCode = countryInfo.Item2;
            nas.Latitude = (decimal)countryInfo.Item3;
            nas.Longitude = (decimal)countryInfo.Item4;
        }
        #endregion
    }
}
