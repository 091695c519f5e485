/*
 * Menu commands and published events both turn into RegionManager navigations of the main region,
 * and every navigation that succeeds pushes its view name onto viewStack so PopViewStackEvent can
 * walk back through it. IsNASConnected follows the connected, disconnected and interruption
 * events, and ConnectionStatusText carries their status codes as text. A confirmed quit sets
 * closeAfterDisconnect before asking the dashboard to disconnect, and the close event is published
 * only when the disconnection is reported back. Automatic connection at start or when the network
 * returns publishes the recent NAS id through NavigateToDashboardEvent, so it takes the same path
 * as a user's choice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Unity;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Logger;

namespace DRAVANIX.Client.ViewModels
{
    /// <summary>
    /// The Shell's view model: the menu commands, the stack of views shown in the main region, and
    /// the subscribers of the navigation, menu-state and connection events the view models publish.
    /// </summary>
    public class ShellViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of saved NAS entries, the recently connected list, the NAS names in the
        /// connection log and the country lookup.
        /// </summary>
        private readonly ISavedNASEntryManager savedNASEntryManager;
        /// <summary>
        /// Names of shown views with the current one on top; Push keeps a name from being stacked
        /// twice in a row.
        /// </summary>
        private readonly Stack<string> viewStack = new Stack<string>();
        private string currentView;
        private bool isBackButtonEnabled = true;
        private bool isSideMenuEnabled = true;
        private bool isDRAVANIXMenuEnabled = true;
        private bool isTutorialVisible;
        private bool isNASConnected;
        /// <summary>
        /// Set by a confirmed quit and consumed by the next disconnection report in OnNASConnected.
        /// </summary>
        private bool closeAfterDisconnect;
        private string connectionStatusText = string.Empty;

        public ShellViewModel(ISavedNASEntryManager savedNASEntryManager, ILogger logger, ICache cache)
            : base(logger, cache)
        {
            this.savedNASEntryManager = savedNASEntryManager;

            // Connected: opens the dashboard with no parameters. Not connected: publishes 0, which
            // OnNavigateToDashboard turns into the NAS list.
            CurrentConnectionCommand = new DelegateCommand(() => { if (IsNASConnected) NavigateTo(ViewNames.Dashboard, null); else EventAggregator.GetEvent<NavigateToDashboardEvent>().Publish(0L); });
            NASListCommand = new DelegateCommand(() => NavigateTo(ViewNames.SelectNASView, null));
            // The NAS list for the log screens is read again on every execution, so new log
            // entries show up.
            ConnectionLogCommand = new DelegateCommand(() => NavigateTo(ViewNames.ConnectionLogView, NASListForLogsParameters()));
            SpeedGraphCommand = new DelegateCommand(() => NavigateTo(ViewNames.StaticSpeedGraphView, NASListForLogsParameters()));
            SettingsMenuCommand = new DelegateCommand<SettingsMenuItemType?>(SettingsMenuCommandExecute);
            AboutMenuCommand = new DelegateCommand<AboutMenuItemType?>(AboutMenuCommandExecute);

            // UIThread delivery lets these handlers set bound properties and drive the region from
            // the dispatcher thread.
            EventAggregator.GetEvent<NavigateToViewEvent>().Subscribe(OnNavigateToView, ThreadOption.UIThread);
            EventAggregator.GetEvent<PopViewStackEvent>().Subscribe(OnPopViewStack, ThreadOption.UIThread);
            EventAggregator.GetEvent<ViewNavigatedEvent>().Subscribe(OnViewNavigated, ThreadOption.UIThread);
            EventAggregator.GetEvent<NavigateToDashboardEvent>().Subscribe(OnNavigateToDashboard, ThreadOption.UIThread);
            // No thread option, so under Prism's default this runs on the publisher's thread and
            // OperationResult is already set when Publish returns.
            EventAggregator.GetEvent<ConfirmVPNDisconnectEvent>().Subscribe(OnConfirmVPNDisconnect);
            EventAggregator.GetEvent<EnableDisableBackButtonEvent>().Subscribe(value => IsBackButtonEnabled = value, ThreadOption.UIThread);
            // The event's value means loading, so the side menu is disabled while something loads.
            EventAggregator.GetEvent<EnableDisableSideMenuEvent>().Subscribe(isLoading => IsSideMenuEnabled = !isLoading, ThreadOption.UIThread);
            EventAggregator.GetEvent<EnableDisableDRAVANIXMenuEvent>().Subscribe(value => IsDRAVANIXMenuEnabled = value, ThreadOption.UIThread);
            EventAggregator.GetEvent<ShowHideTutorialEvent>().Subscribe(value => IsTutorialVisible = value, ThreadOption.UIThread);
            EventAggregator.GetEvent<NASConnectedEvent>().Subscribe(OnNASConnected, ThreadOption.UIThread);
            EventAggregator.GetEvent<QTHConnectionStatusEvent>().Subscribe(OnConnectionStatus, ThreadOption.UIThread);
            // All three interruption events share one handler: each marks the NAS disconnected and
            // shows its error code.
            EventAggregator.GetEvent<QTHConnectionInterruptedEvent>().Subscribe(OnConnectionInterrupted, ThreadOption.UIThread);
            EventAggregator.GetEvent<SystemConnectionInterruptedEvent>().Subscribe(OnConnectionInterrupted, ThreadOption.UIThread);
            EventAggregator.GetEvent<OpenVPNConnectionInterruptedEvent>().Subscribe(OnConnectionInterrupted, ThreadOption.UIThread);
            // Only a gain of availability acts. The request goes out as NavigateToDashboardEvent,
            // whose UIThread subscriber does the navigation.
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => { if (e.IsAvailable) ConnectRecentNASIfSettingsSay(false); };
        }

        #region Commands

        public DelegateCommand CurrentConnectionCommand { get; private set; }

        public DelegateCommand NASListCommand { get; private set; }

        public DelegateCommand ConnectionLogCommand { get; private set; }

        public DelegateCommand SpeedGraphCommand { get; private set; }

        public DelegateCommand<SettingsMenuItemType?> SettingsMenuCommand { get; private set; }

        public DelegateCommand<AboutMenuItemType?> AboutMenuCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// The name of the view the main region shows.
        /// </summary>
        public string CurrentView
        {
            get { return currentView; }
            set { SetProperty(ref currentView, value); }
        }

        public bool IsBackButtonEnabled
        {
            get { return isBackButtonEnabled; }
            set { SetProperty(ref isBackButtonEnabled, value); }
        }

        public bool IsSideMenuEnabled
        {
            get { return isSideMenuEnabled; }
            set { SetProperty(ref isSideMenuEnabled, value); }
        }

        public bool IsDRAVANIXMenuEnabled
        {
            get { return isDRAVANIXMenuEnabled; }
            set { SetProperty(ref isDRAVANIXMenuEnabled, value); }
        }

        public bool IsTutorialVisible
        {
            get { return isTutorialVisible; }
            set { SetProperty(ref isTutorialVisible, value); }
        }

        public bool IsNASConnected
        {
            get { return isNASConnected; }
            set { SetProperty(ref isNASConnected, value); }
        }

        /// <summary>
        /// The last step or interruption the tunnel reported.
        /// </summary>
        public string ConnectionStatusText
        {
            get { return connectionStatusText; }
            set { SetProperty(ref connectionStatusText, value); }
        }

        #endregion

        /// <summary>
        /// Finds the installed OpenVPN through its registry entry and stores its config folder in
        /// OpenVPNConfigPath (with a trailing backslash); false when none is installed.
        /// </summary>
        public static bool CheckOpenVPNPath()
        {
            try
            {
                // The 64-bit registry view is opened explicitly, so a 64-bit OpenVPN key is found
                // even from a 32-bit process.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\OpenVPN"))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    // config_dir is preferred. Without it, the key's default value (the install
                    // folder) plus "config" is used, e.g. "X" becomes "X\config".
                    string configDir = key.GetValue("config_dir") as string;
                    if (string.IsNullOrEmpty(configDir))
                    {
                        string installDir = key.GetValue(string.Empty) as string;
                        configDir = string.IsNullOrEmpty(installDir) ? null : Path.Combine(installDir, "config");
                    }

                    // A folder named in the registry but missing on disk also counts as not
                    // installed.
                    if (string.IsNullOrEmpty(configDir) || !Directory.Exists(configDir))
                    {
                        return false;
                    }

                    // A trailing backslash is added only when absent, e.g. "X\config" becomes
                    // "X\config\", so file names can be appended directly.
                    DRAVANIXUserSettings.Default.OpenVPNConfigPath = configDir.EndsWith(@"\") ? configDir : configDir + @"\";
                    DRAVANIXUserSettings.Default.Save();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any registry or file-system exception gives false; the setting is saved only on
                // the success path.
                return false;
            }
        }

        /// <summary>
        /// Item1 names the view; Item2 true only records that the view is now shown (the view
        /// model navigated itself), false navigates the main region to it (Settings, as from its
        /// menu, with the connection state it reads).
        /// </summary>
        private void OnNavigateToView(Tuple<string, bool> view)
        {
            if (!view.Item2)
            {
                // Settings goes through SettingsMenuCommandExecute with no menu type, so it still
                // receives the connection-state parameter.
                if (view.Item1 == ViewNames.SettingsView) SettingsMenuCommandExecute(null); else NavigateTo(view.Item1, null);
            }
            else
            {
                // The view is already on screen, so only the stack and CurrentView change.
                Push(view.Item1);
            }
        }

        /// <summary>
        /// Drops the top view; with true, the main region goes back to the view now on top.
        /// </summary>
        private void OnPopViewStack(bool navigateBack)
        {
            if (viewStack.Count > 0)
            {
                viewStack.Pop();
            }

            // The second Pop is needed because NavigateTo pushes the target again on success.
            // Stack A,B,C pops C, pops B, navigates to B and ends as A,B. If that navigation
            // fails, B is not pushed back.
            if (navigateBack && viewStack.Count > 0)
            {
                string previous = viewStack.Pop();
                NavigateTo(previous, null);
            }
        }

        private void OnViewNavigated(Tuple<string, string> views)
        {
            // Only Item1 is used; the stack is left as it is.
            CurrentView = views.Item1;
        }

        /// <summary>
        /// A NAS id connects that saved NAS on the dashboard, 0 opens the list to choose one, -1
        /// disconnects the current connection.
        /// </summary>
        private void OnNavigateToDashboard(long nasId)
        {
            if (nasId == 0)
            {
                NavigateTo(ViewNames.SelectNASView, null);
                return;
            }

            var parameters = new NavigationParameters();
            // Any negative id, not only -1, asks the dashboard to disconnect.
            if (nasId < 0)
            {
                parameters.Add(NavigationParamKeys.DisconnectNASDashboard, true);
            }
            else
            {
                NASEntryModel nasEntry = savedNASEntryManager.GetNASEntryFromId(nasId);
                // An id with no saved entry falls back to the NAS list instead of opening an empty
                // dashboard.
                if (nasEntry == null)
                {
                    NavigateTo(ViewNames.SelectNASView, null);
                    return;
                }

                parameters.Add(NavigationParamKeys.NASEntryToConnect, nasEntry);
                parameters.Add(NavigationParamKeys.ConnectImmediatelySelected, true);
            }

            NavigateTo(ViewNames.Dashboard, parameters);
        }

        /// <summary>
        /// Quitting while connected asks first; a yes disconnects, and the application closes once
        /// the disconnection is reported. OperationResult stays true when nothing is connected.
        /// </summary>
        private void OnConfirmVPNDisconnect(EventResult result)
        {
            if (!IsNASConnected)
            {
                return;
            }

            // disconnect is read right after the call, so this relies on the dialog running its
            // callback before ShowConfirmationBoxAsDialog returns.
            bool disconnect = false;
            IDialogService dialogService = Container.Resolve<IDialogService>();
            dialogService.ShowConfirmationBoxAsDialog(Strings.Shell_QuitWhileConnected, MessageBoxTypeOptions.GenericConfirmation, callback =>
            {
                var confirmation = callback as ConfirmationBoxViewModel;
                // UserResponse is compared with true, so a null or false answer or another
                // callback type means no.
                disconnect = confirmation != null && confirmation.UserResponse == true;
            });

            // Whatever the answer, the publisher is told not to close now. A yes closes later
            // through OnNASConnected.
            result.OperationResult = false;
            if (disconnect)
            {
                // The flag is set before publishing, so it is already in place when the
                // disconnection report arrives.
                closeAfterDisconnect = true;
                EventAggregator.GetEvent<NavigateToDashboardEvent>().Publish(-1L);
            }
        }

        /// <summary>
        /// Null arguments report a disconnection.
        /// </summary>
        private void OnNASConnected(NASConnectedEventArgs args)
        {
            if (args == null)
            {
                IsNASConnected = false;
                if (closeAfterDisconnect)
                {
                    // The flag is cleared before the close event is published, so a repeated null
                    // report cannot close twice.
                    closeAfterDisconnect = false;
                    EventAggregator.GetEvent<CloseApplicationAfterVPNDisconnectEvent>().Publish();
                }
            }
            else if (args.IsNASConnectedEvent)
            {
                IsNASConnected = true;
                // A successful connection clears any earlier status or interruption text.
                ConnectionStatusText = string.Empty;
            }
        }

        private void OnConnectionStatus(QTHConnectionReturnType status)
        {
            // Codes outside DRAVANIX_RETURN_CODE leave the previous text unchanged.
            if (Enum.IsDefined(typeof(DRAVANIX_RETURN_CODE), status.Arg))
            {
                ConnectionStatusText = ((DRAVANIX_RETURN_CODE)status.Arg).GetDescription();
            }
        }

        private void OnConnectionInterrupted(QTHConnectionReturnType status)
        {
            IsNASConnected = false;
            // An undefined error code clears the text; a defined one shows its description with
            // the surrounding whitespace trimmed.
            ConnectionStatusText = Enum.IsDefined(typeof(QTH_ERRORCODE), status.Arg) ? ((QTH_ERRORCODE)status.Arg).GetDescription().Trim() : string.Empty;
        }

        /// <summary>
        /// Connects the most recently connected NAS where the connection options ask for it: at a
        /// start by the logon task (DoConnectWhenSystemStarts), at any other start
        /// (DoConnectWhenAppStarts), and when the network comes back while nothing is connected
        /// (DoConnectWhenInternetConnection).
        /// </summary>
        public void ConnectRecentNASIfSettingsSay(bool atStart)
        {
            // At start, GetApplicationStartState picks which setting applies. Otherwise the
            // network setting counts only while no NAS is connected.
            bool connect = atStart
                ? (RegistryHelper.GetApplicationStartState() ? DRAVANIXUserSettings.Default.DoConnectWhenSystemStarts : DRAVANIXUserSettings.Default.DoConnectWhenAppStarts)
                : DRAVANIXUserSettings.Default.DoConnectWhenInternetConnection && !IsNASConnected;
            // The first entry of the recent list is taken as the latest; a null or empty list
            // connects nothing.
            NASEntryModel recent = connect ? savedNASEntryManager.GetRecentlyConnectedNASList()?.FirstOrDefault() : null;
            if (recent != null)
            {
                // Publishing the id lets OnNavigateToDashboard look the entry up and fall back to
                // the list if it is gone.
                EventAggregator.GetEvent<NavigateToDashboardEvent>().Publish(recent.ID);
            }
        }

        /// <summary>
        /// Looks this machine's location up once (an empty address asks for the caller's public
        /// address) and caches it for the NAS and tunnel setup screens.
        /// </summary>
        public async Task CacheUserCountryInfo()
        {
            // The tuple holds country name, code, latitude and longitude in that order; both
            // coordinates are cast to decimal for the model.
            var location = await savedNASEntryManager.GetCountryForNASIPAddress(string.Empty);
            Cache.Add(CacheEntryKeys.UserCountryInfo, new UserCountryModel { CountryName = location.Item1, CountryCode = location.Item2, Latitude = (decimal)location.Item3, Longitude = (decimal)location.Item4 });
        }

        private void SettingsMenuCommandExecute(SettingsMenuItemType? menuType)
        {
            var parameters = new NavigationParameters();
            // The connection state is always passed; the menu type is passed as an int, and only
            // when one was chosen.
            parameters.Add(NavigationParamKeys.SettingsIsConnectedParam, IsNASConnected);
            if (menuType.HasValue)
            {
                parameters.Add(NavigationParamKeys.SettingsMenuType, (int)menuType.Value);
            }

            NavigateTo(ViewNames.SettingsView, parameters);
        }

        /// <summary>
        /// The log and speed-history screens list the NAS names found in the connection log.
        /// </summary>
        private NavigationParameters NASListForLogsParameters()
        {
            var parameters = new NavigationParameters();
            // The log is queried each time the parameters are built, not cached.
            parameters.Add(NavigationParamKeys.ListNASForConnectionLogParam, savedNASEntryManager.GetUniqueConnectionLogEntriesWithNASID());
            return parameters;
        }

        private void AboutMenuCommandExecute(AboutMenuItemType? menuType)
        {
            var parameters = new NavigationParameters();
            if (menuType.HasValue)
            {
                // Unlike the settings menu, the About menu type is passed as the enum value
                // itself.
                parameters.Add(NavigationParamKeys.AboutMenuType, menuType.Value);
            }

            NavigateTo(ViewNames.AboutView, parameters);
        }

        private void NavigateTo(string viewName, NavigationParameters parameters)
        {
            // Navigation reports back through the callback, so the stack changes only after the
            // region answers.
            RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(viewName, UriKind.Relative), result =>
            {
                if (result.Result == true)
                {
                    // Only completed navigations are pushed, so a failed one leaves the stack and
                    // CurrentView unchanged.
                    Push(viewName);
                }
                else if (result.Error != null && Logger != null)
                {
                    // A failure that carries an error is logged; a false result without one
                    // changes nothing.
                    Logger.LogError("Navigation to " + viewName + " failed", result.Error);
                }
            }, parameters);
        }

        private void Push(string viewName)
        {
            // Only consecutive repeats are skipped: Dashboard twice in a row leaves one entry, but
            // A,B,A keeps all three.
            if (viewStack.Count == 0 || viewStack.Peek() != viewName)
            {
                viewStack.Push(viewName);
            }

            // CurrentView is set even when the name was not pushed, so it always follows the
            // latest navigation.
            CurrentView = viewName;
        }
    }
}
