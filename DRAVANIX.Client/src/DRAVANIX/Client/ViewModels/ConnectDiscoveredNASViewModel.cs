/*
 * Drives a popup that lists NAS devices discovered around a NAS already chosen on the dashboard,
 * and lets the user connect to one, disconnect it or drop it from the list. OnNavigatedTo reads
 * the navigation parameters to decide whether this is a tier 1 or tier 2 connection, fills the two
 * header names and icons, and records any surrounding NAS that is already connected;
 * DiscoverSurroundingNAS then fills the list from the cache or from the service. Connecting runs
 * from the credentials popup through AuthenticateNASUser to ProcessAuthenticateResult.
 * ProcessAuthenticateResult may loop through two-step verification or reopen the popup, and on
 * success stores the session ID, navigates to the dashboard and closes the region. The
 * isTier1NASConnection flag is shared by these steps and picks the cache keys, navigation flag
 * names and helper properties, while closing the view saves the list to the cache for the next
 * opening.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Unity;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.ResponseModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DRAVANIX.Client.APIHelper;
using DRAVANIX.Client.Manager.Contracts;

namespace DRAVANIX.Client.ViewModels
{
    public class ConnectDiscoveredNASViewModel : ViewModelBase
    {
        /// <summary>
        /// Performs sign-in, two-step verification and logout against the surrounding NAS.
        /// </summary>
        private IDashboardManager dashboardManager;
        private ObservableCollection<NASEntryModel> discoveredNAS;
        private string progressText;
        private NASEntryModel selectedNASToConnect;
        private NASEntryModel selectedNASEntry;
        private bool isNASAlreadyConnected;
        private string tier1NASName;
        private string tier2NASName;
        private string tier1NASIconPath;
        private string tier2NASIconPath;
        /// <summary>
        /// Name and IP address of the surrounding NAS already connected, copied in OnNavigatedTo
        /// from whichever connected-NAS parameter is passed. An empty name means none. They drive
        /// the already-connected check in the selection setter, the warning before connecting
        /// another NAS, and the preselection in DiscoverSurroundingNAS.
        /// </summary>
        private string connectedTier1NASName = string.Empty;
        private string connectedTier1NASIPAddress = string.Empty;
        /// <summary>
        /// Chooses between the tier 1 and tier 2 cache keys, navigation flag names and helper
        /// properties. OnNavigatedTo sets it. When both tier keys are passed, tier 2 wins because
        /// it is checked second.
        /// </summary>
        private bool isTier1NASConnection = false;
        private bool isConnectEnabled;
        private bool isRefreshEnabled;
        private bool isTier2NASConnected = false;
        /// <summary>
        /// Fetches the surrounding NAS list, and receives the connected entry for the tier after a
        /// successful sign-in.
        /// </summary>
        private IApiWithSessionHandlingHelper iApiWithSessionHandlingHelper;

        public ObservableCollection<NASEntryModel> DiscoveredNAS
        {
            get { return discoveredNAS; }
            set { SetProperty(ref discoveredNAS, value); }
        }

        public string Tier1NASName
        {
            get { return tier1NASName; }
            set { SetProperty(ref tier1NASName, value); }
        }

        public string Tier2NASName
        {
            get { return tier2NASName; }
            set { SetProperty(ref tier2NASName, value); }
        }

        public string Tier1NASIconPath
        {
            get { return tier1NASIconPath; }
            set { SetProperty(ref tier1NASIconPath, value); }
        }

        public string Tier2NASIconPath
        {
            get { return tier2NASIconPath; }
            set { SetProperty(ref tier2NASIconPath, value); }
        }

        public string ProgressText
        {
            get { return progressText; }
            // IsNoNASFound is computed from DiscoveredNAS and has no setter of its own, so it is
            // raised here. DiscoverSurroundingNAS sets ProgressText after each time it replaces
            // the list, which refreshes the empty-list state in the view.
            set { SetProperty(ref progressText, value); RaisePropertyChanged("IsNoNASFound"); }
        }

        public bool IsRefreshEnabled
        {
            get { return isRefreshEnabled; }
            set { SetProperty(ref isRefreshEnabled, value); }
        }

        public bool IsConnectEnabled
        {
            get { return isConnectEnabled; }
            set { SetProperty(ref isConnectEnabled, value); }
        }

        public NASEntryModel SelectedNASToConnect
        {
            get { return selectedNASToConnect; }
            set
            {
                SetProperty(ref selectedNASToConnect, value);
                // Selecting an entry disables Refresh and enables Connect only when the entry is
                // not the connected one. Clearing the selection re-enables Refresh and disables
                // Connect.
                if (SelectedNASToConnect != null)
                {
                    // A match on either the IP or the name is enough. For example, an entry with
                    // the connected NAS's IP but a different name still counts as already
                    // connected.
                    IsNASAlreadyConnected = (SelectedNASToConnect.IPAddress == connectedTier1NASIPAddress) || (SelectedNASToConnect.Name == connectedTier1NASName);
                    IsConnectEnabled = !IsNASAlreadyConnected;
                    IsRefreshEnabled = false;
                }
                else
                {
                    IsRefreshEnabled = true;
                    IsConnectEnabled = false;
                }
            }
        }

        public NASEntryModel SelectedNASEntry
        {
            get { return selectedNASEntry; }
            set { SetProperty(ref selectedNASEntry, value); }
        }

        public bool IsNASAlreadyConnected
        {
            get { return isNASAlreadyConnected; }
            set
            {
                SetProperty(ref isNASAlreadyConnected, value);
            }
        }

        public bool IsTier2NASConnected
        {
            get { return isTier2NASConnected; }
            set { SetProperty(ref isTier2NASConnected, value); }
        }

        public bool IsNoNASFound
        {
            get
            {
                // Treats a null list the same as an empty one.
                return DiscoveredNAS == null || !DiscoveredNAS.Any();
            }
        }

        public DelegateCommand RefreshDiscoveredNASCommand { get; set; }

        public DelegateCommand ConnectToDiscoveredNASCommand { get; set; }

        public DelegateCommand DisconnectDiscoveredNASCommand { get; set; }

        public DelegateCommand CloseDiscoveredNASViewCommand { get; set; }

        public DelegateCommand RemoveDiscoveredNASCommand { get; set; }

        /// <summary>
        /// The commands are bound once here. The list starts empty so IsNoNASFound and the bindings
        /// have an instance before discovery runs.
        /// </summary>
        public ConnectDiscoveredNASViewModel(ICache cache, IDashboardManager dashboardManager, IApiWithSessionHandlingHelper iApiWithSessionHandlingHelper)
            : base(null, cache)
        {
            this.dashboardManager = dashboardManager;
            this.iApiWithSessionHandlingHelper = iApiWithSessionHandlingHelper;
            RefreshDiscoveredNASCommand = new DelegateCommand(RefreshDiscoveredNASCommandExecute);
            ConnectToDiscoveredNASCommand = new DelegateCommand(ConnectToDiscoveredNASCommandExecute);
            DisconnectDiscoveredNASCommand = new DelegateCommand(DisconnectDiscoveredNASCommandExecute);
            CloseDiscoveredNASViewCommand = new DelegateCommand(CloseDiscoveredNASViewCommandExecute);
            RemoveDiscoveredNASCommand = new DelegateCommand(RemoveDiscoveredNASCommandExecute);

            DiscoveredNAS = new ObservableCollection<NASEntryModel>();

            // When the error event is raised, the popup region is closed on the UI thread without
            // saving the list to the cache.
            EventAggregator.GetEvent<NavigateToDashboardOnErrorEvent>().Subscribe(CloseDiscoveredNASView, ThreadOption.UIThread);
        }

        /// <summary>
        /// Asks for confirmation, then logs out of the selected surrounding NAS using the
        /// tier-specific surrounding session ID and removes that ID from the cache. It then
        /// publishes SurroundingNASDisconnectedEvent with the tier flag set to false and resets the
        /// connected-NAS state, so no list entry counts as connected anymore.
        /// </summary>
        private async void DisconnectDiscoveredNASCommandExecute()
        {
            if (SelectedNASToConnect == null)
            {
                await ShowMessageBoxOnUIThread("Please select a NAS to remove.", Constants.MessageBoxTypeOptions.GenericMessage);
            }
            else
            {
                var canRemove = await ShowMessageBoxOnUIThread(string.Format(Shared.Resources.Strings.SurroundingNAS_DisconnectWarning, SelectedNASToConnect.Name), Constants.MessageBoxTypeOptions.GenericConfirmation);
                if (canRemove)
                {
                    await dashboardManager.LogoutWithSID(isTier1NASConnection ? (string)Cache.Get(Constants.CacheEntryKeys.SessionIDTier1Surrounding) : (string)Cache.Get(Constants.CacheEntryKeys.SessionIDTier2Surrounding), GenericHelper.GetNASUriWithPortNumber(SelectedNASToConnect));
                    Cache.Remove(isTier1NASConnection ? CacheEntryKeys.SessionIDTier1Surrounding : CacheEntryKeys.SessionIDTier2Surrounding);
                    NavigationParameters dashBoardParams = new NavigationParameters();
                    if (isTier1NASConnection)
                    {
                        dashBoardParams.Add("IsConnectToNASInTier1Network", false);
                    }
                    else
                    {
                        dashBoardParams.Add("IsConnectToNASInTier2Network", false);
                    }
                    // Passes the NAS the list was discovered from, not the surrounding NAS that
                    // was just disconnected.
                    dashBoardParams.Add(Constants.NavigationParamKeys.SelectedNASEntry, SelectedNASEntry);
                    EventAggregator.GetEvent<SurroundingNASDisconnectedEvent>().Publish(dashBoardParams);
                    // Going through the setter disables Connect and re-enables Refresh.
                    SelectedNASToConnect = null;
                    IsNASAlreadyConnected = false;
                    connectedTier1NASName = string.Empty;
                    connectedTier1NASIPAddress = string.Empty;
                }
            }
        }

        private async void ConnectToDiscoveredNASCommandExecute()
        {
            if (SelectedNASToConnect == null)
            {
                await ShowMessageBoxOnUIThread(Strings.SurroundingNAS_SelectNAS_ToConnect, Constants.MessageBoxTypeOptions.GenericMessage);
            }
            else
            {
                bool canConnect = true;
                //Check if the Tier 1 NAS is already connected
                if (!string.IsNullOrWhiteSpace(connectedTier1NASName))
                {
                    canConnect = await ShowMessageBoxOnUIThread(string.Format(Strings.Connect_SurroundingNAS_Warning, connectedTier1NASName, SelectedNASToConnect.Name), Constants.MessageBoxTypeOptions.GenericConfirmation);
                }
                if (canConnect)
                {
                    try
                    {
                        // Any exception from the credentials, sign-in or two-step flow lands here
                        // and only clears the busy state. This includes the TaskCanceledException
                        // that Do2StepVerification throws when the user leaves its dialog without
                        // a session.
                        await ShowUserCredentialsPopupForAuthentication();
                    }
                    catch (System.Exception)
                    {
                        IsLoading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry only from the displayed list. The cache picks up the change when the
        /// view is closed through the close command.
        /// </summary>
        private void RemoveDiscoveredNASCommandExecute()
        {
            DiscoveredNAS.Remove(SelectedNASToConnect);
            SelectedNASToConnect = null;
            if(IsNASAlreadyConnected)
                IsNASAlreadyConnected = false;
        }

        private async void RefreshDiscoveredNASCommandExecute()
        {
            // The cached list is dropped first so that DiscoverSurroundingNAS skips its cache
            // branch and queries the service again.
            RemoveSurroundingNASListFromCache();
            DiscoveredNAS = new ObservableCollection<NASEntryModel>();
            await DiscoverSurroundingNAS();
        }

        private void CloseDiscoveredNASViewCommandExecute()
        {
            // Saving the list lets the next opening reuse it without a new discovery call.
            AddSurroundingNASListToCache();
            CloseDiscoveredNASView();
        }

        /// <summary>
        /// Deactivates the first view in the popup region, if there is one. An empty region is left
        /// as it is.
        /// </summary>
        private void CloseDiscoveredNASView()
        {
            var surroundingNASRegion = RegionManager.Regions["SurroundingNASRegion"];
            var selectNasView = surroundingNASRegion.Views.FirstOrDefault();
            if (selectNasView != null)
            {
                surroundingNASRegion.Deactivate(selectNasView);
            }
        }

        private void AddSurroundingNASListToCache()
        {
            // The collection instance itself goes into the cache. DiscoverSurroundingNAS later
            // copies it into a new collection, so later edits to the displayed list do not change
            // the cached one.
            Cache.Add(CacheEntryKeys.SurroundingNASList, DiscoveredNAS);
        }

        private void RemoveSurroundingNASListFromCache()
        {
            Cache.Remove(CacheEntryKeys.SurroundingNASList);
        }

        /// <summary>
        /// Does nothing further if the user dismisses the popup. When isAuthenticationFailure is
        /// true, the popup opens in its failed-sign-in state. The busy indicator is turned on
        /// before the sign-in call, and ProcessAuthenticateResult turns it off.
        /// </summary>
        private async Task ShowUserCredentialsPopupForAuthentication(bool isAuthenticationFailure = false)
        {
            var canConnect = ShowUserCredentialsPopup(isAuthenticationFailure);

            if (canConnect)
            {
                IsLoading = true;
                //authenticateResult is the first response of authentication task
                var authenticateResult = await AuthenticateNASUser();
                await ProcessAuthenticateResult(authenticateResult);
            }
        }

        /// <summary>
        /// Repeats the two-step dialog until a session ID is obtained or the user closes it without
        /// clicking connect. Each pass shows the last error message and the current no-more-retry
        /// flag. It returns only a response whose AuthenticationPassed is "1"; otherwise it throws
        /// TaskCanceledException.
        /// </summary>
        async Task<ResponseModel<Model.NASAuthenticationModel>> Do2StepVerification(int lostphone, string securityQuestion, bool noMoreRetry)
        {
            bool isConnect = false;
            string sessionID = "";
            bool isAdmin = false;
            ResponseModel<Model.NASAuthenticationModel> ret = null;
            string errorMessage = string.Empty;
            var dialogService = Container.Resolve<IDialogService>();
            do
            {
                ret = null;
                TwoStepVerificationViewModel Login2SVM = null;
                // isConnect is read right after this call, so the code relies on the callback
                // having run by the time Show2StepView returns.
                dialogService.Show2StepView((callback) =>
                {
                    Login2SVM = (TwoStepVerificationViewModel)callback;
                    isConnect = Login2SVM.IsConnectClicked;
                }, GenericHelper.GetNASUriWithPortNumber(SelectedNASToConnect), this.SelectedNASToConnect.NASEntryProperties.UserName, this.SelectedNASToConnect.NASEntryProperties.Password, lostphone, securityQuestion, noMoreRetry, false, errorMessage);
                if (isConnect)
                {
                    // Uses the user name and Base64-encoded password that ShowUserCredentialsPopup
                    // stored on the entry. Login2SVM supplies the code or security answer.
                    await dashboardManager.Auth2StepVerify(new AuthenticationRequestEntity() { EnryptedPassword = SelectedNASToConnect.NASEntryProperties.Password, RemoteIP = GenericHelper.GetNASUriWithPortNumber(SelectedNASToConnect), UserName = this.SelectedNASToConnect.NASEntryProperties.UserName, Verify2StepString = Login2SVM.VerificationString, IsSecurityAnswer = Login2SVM.UseSecurityAnswer }).ContinueWith(taskCompletion =>
                    {
                        if (taskCompletion.IsCompleted && (taskCompletion.Result.ServiceOperationResult == ServiceOperationResult.Success))
                        {
                            ResponseModel<Model.NASAuthenticationModel> result = taskCompletion.Result;
                            if (result.Data.AuthenticationPassed == "1")
                            {
                                sessionID = result.Data.SessionId;
                                isAdmin = result.Data.IsAdmin == "1" ? true : false;
                                ret = result;
                            }
                            else
                            {
                                // Updates the retry flag for the next dialog. For example,
                                // RetryCount "3" and RetryLimit "3" set noMoreRetry to true. If
                                // either value fails to parse, the previous flag is kept.
                                int retryCount = 0; int retryLimit = 0;
                                if (int.TryParse(result.Data.RetryCount, out retryCount) && int.TryParse(result.Data.RetryLimit, out retryLimit))
                                {
                                    noMoreRetry = retryCount >= retryLimit ? true : false;
                                }
                            }
                            // This is set for every successful service reply, but it only reaches
                            // the dialog when the loop runs again, which is when verification did
                            // not pass.
                            if (Login2SVM.UseSecurityAnswer)
                                errorMessage = Strings.TwoStep_Answer_Fail;
                            else
                                errorMessage = Strings.TwoStep_Code_Fail;
                        }
                    });
                }
            } while (string.IsNullOrEmpty(sessionID) & isConnect);
            // A null result here means the user left the dialog before verification passed.
            if (ret == null)
            {
                throw new TaskCanceledException();
            }
            return ret;
        }

        /// <summary>
        /// Handles a sign-in reply in one of four ways: it connects, starts two-step verification,
        /// reopens the credentials popup after a rejection, or shows an error for a failed call.
        /// The two-step and rejection branches call back into this method or the popup flow, so
        /// IsLoading is cleared at the end of each nested call too.
        /// </summary>
        private async Task ProcessAuthenticateResult(ResponseModel<Model.NASAuthenticationModel> authenticateResult)
        {
            if (authenticateResult.ServiceOperationResult == ServiceOperationResult.Success)
            {
                if (authenticateResult.Data.AuthenticationPassed == "1")
                {
                    // The NAS entry and the session ID are stored under the tier chosen in
                    // OnNavigatedTo. The dashboard is told through the tier flag and the selected
                    // entry which connection is now active.
                    EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new System.Tuple<string, string>(ViewNames.Dashboard, ViewNames.SelectNASView));
                    NavigationParameters dashBoardParams = new NavigationParameters();
                    string sessionID;
                    sessionID = authenticateResult.Data.SessionId;
                    if (isTier1NASConnection)
                    {
                        dashBoardParams.Add("IsConnectToNASInTier1Network", true);
                        iApiWithSessionHandlingHelper.tier1SurroundingNASEntry = this.SelectedNASToConnect;
                        Cache.Add(CacheEntryKeys.SessionIDTier1Surrounding, sessionID);
                    }
                    else
                    {
                        dashBoardParams.Add("IsConnectToNASInTier2Network", true);
                        iApiWithSessionHandlingHelper.tier2SurroundingNASEntry = this.SelectedNASToConnect;
                        Cache.Add(CacheEntryKeys.SessionIDTier2Surrounding, sessionID);
                    }
                    dashBoardParams.Add(Constants.NavigationParamKeys.SelectedNASEntry, SelectedNASToConnect);
                    RegionManager.RequestNavigate(RegionNames.MainRegion, new System.Uri(ViewNames.Dashboard, System.UriKind.Relative), NavigationCompleted, dashBoardParams);
                    // Uses the close command rather than CloseDiscoveredNASView so that the list
                    // is also saved to the cache.
                    CloseDiscoveredNASViewCommandExecute();
                }
                else if(authenticateResult.Data.Need2StepVerification == "1")
                {
                    // 2-Step verification
                    bool noMoreRetry = false; int lostphone = 0; string securityQuestion = "";
                    // Values that fail to parse stay 0. If both retry fields are missing, 0 >= 0
                    // makes noMoreRetry true.
                    int.TryParse(authenticateResult.Data.LostPhone, out lostphone);
                    securityQuestion = authenticateResult.Data.SecurityQuestion;
                    int retryCount = 0; int retryLimit = 0;
                    int.TryParse(authenticateResult.Data.RetryCount, out retryCount);
                    int.TryParse(authenticateResult.Data.RetryLimit, out retryLimit);
                    noMoreRetry = retryCount >= retryLimit ? true : false;
                    // Do2StepVerification only returns a passed result, so this recursive call
                    // takes the success branch above.
                    var newResult = await Do2StepVerification(lostphone, securityQuestion, noMoreRetry);
                    await ProcessAuthenticateResult(newResult);
                }
                else
                {
                    // A rejected sign-in reopens the credential popup flagged as a failure; if the
                    // user continues, sign-in is retried with the credentials entered there.
                    await ShowUserCredentialsPopupForAuthentication(true);
                }
            }
            else
            {
                // Shown when the sign-in call itself did not succeed, as opposed to the NAS
                // rejecting the credentials.
                await ShowMessageBoxOnUIThread(Strings.Dashboard_AuthenticateFailed, Constants.MessageBoxTypeOptions.GenericMessage);
            }
            IsLoading = false;
        }

        /// <summary>
        /// Opens the login dialog and reads its view model from the callback right after the call
        /// returns. It writes the entered user name and the Base64-encoded password onto the
        /// selected entry whatever button was chosen, and the sign-in and two-step calls read them
        /// from there.
        /// </summary>
        private bool ShowUserCredentialsPopup(bool isAuthenticationFailure = false)
        {
            bool isConnect = false;
            var dialogService = Container.Resolve<IDialogService>();
            UserLoginViewModel userLoginVM = null;
            dialogService.ShowUserLoginView((callback) =>
            {
                userLoginVM = (UserLoginViewModel)callback;
                isConnect = userLoginVM.ShouldContinue;
            }, isAuthenticationFailure);
            this.SelectedNASToConnect.NASEntryProperties.Password = userLoginVM.Password.Base64Encode();
            this.SelectedNASToConnect.NASEntryProperties.UserName = userLoginVM.Username;
            return isConnect;
        }

        /// <summary>
        /// Signs in to the selected NAS. When the NAS answers with a redirect to https and secure
        /// sign-in is off, the entry is switched to secure sign-in with the redirect's port and the
        /// call is retried once. The user port is also updated when automatic port detection is
        /// off. For example, a redirect to https on port 8443 sets LANSecurePort to 8443. These
        /// changes stay on the entry, and any other redirect is rethrown.
        /// </summary>
        private async Task<ResponseModel<NASAuthenticationModel>> AuthenticateNASUser()
        {
            try
            {
                return await dashboardManager.AuthenticateUser(new AuthenticationRequestEntity { UserName = SelectedNASToConnect.NASEntryProperties.UserName, EnryptedPassword = SelectedNASToConnect.NASEntryProperties.Password, RemoteIP = GenericHelper.GetNASUriWithPortNumber(SelectedNASToConnect) });
            }
            catch (HttpRequireRedirectExpcetion redirect_ex)
            {
                if (!SelectedNASToConnect.NASEntryProperties.SecureSignIn && redirect_ex.redirectLocation.Scheme == "https")
                {
                    SelectedNASToConnect.NASEntryProperties.SecureSignIn = true;
                    SelectedNASToConnect.NASEntryProperties.LANSecurePort = redirect_ex.redirectLocation.Port;
                    if (!SelectedNASToConnect.NASEntryProperties.DetectPortAutomatically)
                    {
                        SelectedNASToConnect.NASEntryProperties.LANPortUser = redirect_ex.redirectLocation.Port;
                    }
                    return await dashboardManager.AuthenticateUser(new AuthenticationRequestEntity { UserName = SelectedNASToConnect.NASEntryProperties.UserName, EnryptedPassword = SelectedNASToConnect.NASEntryProperties.Password, RemoteIP = GenericHelper.GetNASUriWithPortNumber(SelectedNASToConnect) });
                }
                else
                    throw redirect_ex;
            }
            catch(System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs each time the popup is shown. If the parameters carry no SelectedNASEntry, only the
        /// tier flag and the already-connected flag change, and the existing list is kept.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsNASAlreadyConnected = false;
            NavigationParameters parameters = navigationContext.Parameters;

            //Check if the surrounding nas is connected in Tier 1 or Tier 2 connection
            if (parameters.Any(p => p.Key == "IsConnectToNASInTier1Network"))
            {
                isTier1NASConnection = true;
            }

            if (parameters.Any(p => p.Key == "IsConnectToNASInTier2Network"))
            {
                isTier1NASConnection = false;
            }

            if (parameters.Any(p => p.Key == NavigationParamKeys.SelectedNASEntry))
            {
                DiscoveredNAS = new ObservableCollection<NASEntryModel>();
                SelectedNASEntry = (NASEntryModel)parameters[NavigationParamKeys.SelectedNASEntry];

                //Setting Tier1 and Tier2 NAS details
                if (isTier1NASConnection)
                {
                    Tier1NASIconPath = SelectedNASEntry.IconPath;
                    Tier1NASName = SelectedNASEntry.Name;

                    // On tier 1, the tier 2 header is filled only when NASIconParam is passed, and
                    // NASNameParam is then read as well. IsTier2NASConnected follows whether that
                    // icon is null.
                    if (parameters.Any(p => p.Key == "NASIconParam"))
                    {
                        Tier2NASIconPath = (string)parameters["NASIconParam"];
                        if(Tier2NASIconPath == null)
                        {
                            IsTier2NASConnected = false;
                        }
                        else
                        { 
                            IsTier2NASConnected = true;
                        }
                        Tier2NASName = (string)parameters["NASNameParam"];
                    }
                }
                else
                {
                    // On tier 2, the selected entry is the tier 2 NAS and the parameters supply
                    // the tier 1 header. Both NASIconParam and NASNameParam are read without a
                    // presence check.
                    Tier2NASIconPath = SelectedNASEntry.IconPath;
                    Tier2NASName = SelectedNASEntry.Name;

                    Tier1NASIconPath = (string)parameters["NASIconParam"];
                    Tier1NASName = (string)parameters["NASNameParam"];
                    IsTier2NASConnected = true;
                }

                //Check if surrounding NAS is already connected
                if (parameters.Any(p => p.Key == Constants.NavigationParamKeys.ConnectedTier1SurroundingNAS))
                {
                    var connectedTier1NAS = (NASEntryModel)parameters[Constants.NavigationParamKeys.ConnectedTier1SurroundingNAS];
                    connectedTier1NASIPAddress = connectedTier1NAS.IPAddress;
                    connectedTier1NASName = connectedTier1NAS.Name;
                }
                else if (parameters.Any(p => p.Key == Constants.NavigationParamKeys.ConnectedTier2SurroundingNAS))
                {
                    var connectedTier2NAS = (NASEntryModel)parameters[Constants.NavigationParamKeys.ConnectedTier2SurroundingNAS];
                    connectedTier1NASIPAddress = connectedTier2NAS.IPAddress;
                    connectedTier1NASName = connectedTier2NAS.Name;
                }
                else
                {
                    connectedTier1NASIPAddress = string.Empty;
                    connectedTier1NASName = string.Empty;
                }

                // An empty result from the service branch does not touch the selection, so Refresh
                // could still be disabled from an earlier selection. It is re-enabled here so the
                // user can try again.
                await DiscoverSurroundingNAS();
                if (DiscoveredNAS.Count == 0 && !IsRefreshEnabled)
                    IsRefreshEnabled = true;
            }
        }

        /// <summary>
        /// Prefers the cached list, which was saved on close and dropped on refresh, over a service
        /// call. The cached list is copied, and the connected NAS is preselected only when its name
        /// is known; that preselection requires both the name and the IP to match, which is
        /// stricter than the selection setter. Otherwise the service is queried, and a failed or
        /// empty reply shows the no-NAS text over an empty list.
        /// </summary>
        private async Task DiscoverSurroundingNAS()
        {
            IsLoading = true;
            ProgressText = Strings.SurroundingNAS_Fetching;
            var cacheSurroundingNASList = Cache.Get(Constants.CacheEntryKeys.SurroundingNASList) as ObservableCollection<NASEntryModel>;
            if (cacheSurroundingNASList != null)
            {
                DiscoveredNAS = new ObservableCollection<NASEntryModel>(cacheSurroundingNASList);
                if (!string.IsNullOrWhiteSpace(connectedTier1NASName))
                {
                    SelectedNASToConnect = DiscoveredNAS
                        .FirstOrDefault(nas => nas.Name == connectedTier1NASName && nas.IPAddress == connectedTier1NASIPAddress);
                }
                else
                {
                    SelectedNASToConnect = null;
                }
                ProgressText = string.Empty;
            }
            else
            {
                DiscoveredNAS = new ObservableCollection<NASEntryModel>();
                // Uses the tier's main session ID, not the surrounding-NAS session keys. The URI
                // is built from the dashboard NAS, with the flag asking for the tier 2 form when
                // this is not a tier 1 connection.
                var sid = isTier1NASConnection ? (string)Cache.Get(Constants.CacheEntryKeys.SessionIDTier1) : (string)Cache.Get(Constants.CacheEntryKeys.SessionIDTier2);
                var discoverResult = await iApiWithSessionHandlingHelper.GetSurroundingNASList(sid,GenericHelper.GetNASUriWithPortNumber(selectedNASEntry, !isTier1NASConnection),isTier1NASConnection);

                if (discoverResult.ServiceOperationResult == ServiceOperationResult.Success && (discoverResult.Data != null) && discoverResult.Data.Any())
                {
                    // Keeps the first entry for each IP address. For example, entries with IPs A,
                    // B and A become two entries, A and B, in that order.
                    IEnumerable<NASEntryModel> result = discoverResult.Data.GroupBy(device => device.IPAddress).Select(device => device.First());
                    DiscoveredNAS = new ObservableCollection<NASEntryModel>(result);
                    ProgressText = string.Empty;
                    // Setting the selection through the property also computes
                    // IsNASAlreadyConnected and the button states for the preselected entry.
                    SelectedNASToConnect = DiscoveredNAS
                        .FirstOrDefault(nas => nas.Name == connectedTier1NASName && nas.IPAddress == connectedTier1NASIPAddress);
                }
                else
                {
                    ProgressText = Strings.NoNASFound;
                }
            }
            IsLoading = false;
        }
    }
}
