/*
 * Connects a VPN client to a NAS and shows that connection on the dashboard. A NAS entry arrives
 * through navigation parameters, and ConnectAsync hands it to the static connection helper that
 * matches the entry's VPN type. The result then moves the screen to connected or back to
 * disconnected, or starts a timed retry series. The State property is shared by every command and
 * event handler, and each one checks it first, so connect, disconnect, cancel and retry act only
 * from the states they expect. Once connected, a one-second timer on the UI thread shows the time
 * connected, samples adapter byte counters for the speed and stores a per-minute average. Every
 * step also writes a connection log entry for connectedNAS.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using DRAVANIX.Client.APIHelper;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.ResponseModel;
using DRAVANIX.Protocol.Core.Common;
using DRAVANIX.Protocol.Core.Constants;

namespace DRAVANIX.Client.ViewModels
{
    /// <summary>
    /// Connects the NAS it is given through the helper for that NAS's VPN type, shows the state and
    /// speed of the connection, disconnects, retries as the settings say and writes the connection log.
    /// </summary>
    public class DashboardViewModel : ViewModelBase
    {
        /// <summary>
        /// The timer ticks once a second, so speed is sampled every fifth tick, and this is also
        /// the divisor that turns the byte difference into a per-second rate: 640,000 bytes in 5 s
        /// gives 640,000 × 8 / 5 = 1,024,000 bits/s.
        /// </summary>
        private const int SpeedSampleSeconds = 5;
        /// <summary>
        /// Every sixtieth tick the speed samples taken since the last entry are averaged into one
        /// speed-graph entry; at one sample per 5 s that is 12 samples.
        /// </summary>
        private const int SpeedLogSeconds = 60;

        private readonly ISavedNASEntryManager savedNASManager;
        private readonly IDashboardManager dashboardManager;
        private readonly IApiWithSessionHandlingHelper apiWithSessionHandlingHelper;

        private NASEntryModel selectedNASEntry;
        /// <summary>
        /// The entry of the current or most recent attempt. ConnectAsync sets it, and disconnecting
        /// does not clear it, so later log lines and messages still name that NAS. OpenNASEntry
        /// uses it to tell whether a different NAS was opened.
        /// </summary>
        private NASEntryModel connectedNAS;
        private NASEntryModel connectedTier1SurroundingNAS;
        /// <summary>
        /// Picks the helper for connect, cancel, disconnect and release, and decides whether error
        /// codes are read as QTH codes; it keeps the type of the last attempt until the next
        /// connect.
        /// </summary>
        private NASAPIConfigType connectedVPNType;
        private DashboardState state = DashboardState.DISCONNECTED;
        /// <summary>
        /// Changes only when a navigation carries the RedirectGateway key; otherwise the last value
        /// is used again by the next connect.
        /// </summary>
        private bool isGatewayRedirect;
        private bool isConnectionFailed;
        private string statusText = string.Empty;
        private string timeConnected = string.Empty;
        private string uploadSpeed = string.Empty;
        private string downloadSpeed = string.Empty;
        private string connectedInterface = string.Empty;
        /// <summary>
        /// Holds the Item2 of the last outgoing-interface request until a response arrives; a
        /// successful response applies whatever was requested last.
        /// </summary>
        private string pendingInterface;

        /// <summary>
        /// Captured at construction, so the view model must be built on the UI thread for timer
        /// ticks to be posted there; when it is null, ticks run on the timer's own thread.
        /// </summary>
        private readonly SynchronizationContext uiContext = SynchronizationContext.Current;
        /// <summary>
        /// Non-null only while a retry series runs; a failed retry attempt schedules the next one
        /// only while this exists.
        /// </summary>
        private QTHRetryHelper retryHelper;
        private System.Timers.Timer connectionTimer;
        /// <summary>
        /// Set on each successful connect; the base for TimeConnected, logged durations and the
        /// speed-graph connection stamp.
        /// </summary>
        private DateTime connectedAt;
        /// <summary>
        /// Set only on a first attempt and published with every log write, so all the attempts of a
        /// retry series carry the same start time.
        /// </summary>
        private DateTime connectionLogStart;
        /// <summary>
        /// Seconds since StartConnectionTimer; its remainders against the two constants choose the
        /// sampling and logging ticks.
        /// </summary>
        private int timerTicks;
        /// <summary>
        /// Adapter byte totals at the previous sample; the next sample subtracts them.
        /// </summary>
        private long lastBytesSent, lastBytesReceived;
        /// <summary>
        /// Running sums of the 5-second rates since the last speed-graph entry, cleared together
        /// with speedSamples.
        /// </summary>
        private decimal speedSumTx, speedSumRx;
        private int speedSamples;

        public DashboardViewModel(ILogger logger, ICache cache, ISavedNASEntryManager savedNASManager,
                                  IDashboardManager dashboardManager, IApiWithSessionHandlingHelper apiWithSessionHandlingHelper)
            : base(logger, cache)
        {
            this.savedNASManager = savedNASManager;
            this.dashboardManager = dashboardManager;
            this.apiWithSessionHandlingHelper = apiWithSessionHandlingHelper;

            // The connection helpers are static and log and publish through these.
            QTHConnectionHelper.Logger = logger;
            QTHConnectionHelper.EventAggregator = EventAggregator;
            OpenVPNConnectionHelper.Logger = logger;
            OpenVPNConnectionHelper.EventAggregator = EventAggregator;
            SystemConnectionHelper.Logger = logger;
            SystemConnectionHelper.EventAggregator = EventAggregator;

            // None of the commands has a CanExecute; each method instead starts with a state check
            // and ignores calls made in the wrong state.
            ConnectCommand = new DelegateCommand(async () => await ConnectAsync());
            DisconnectCommand = new DelegateCommand(async () => await DisconnectAsync());
            CancelCommand = new DelegateCommand(async () => await CancelAsync());
            EditConnectionCommand = new DelegateCommand(EditConnectionCommandExecute);
            ConnectToNetworkCommand = new DelegateCommand(ConnectToNetworkCommandExecute);
            SurroundingNASCommand = new DelegateCommand(SurroundingNASCommandExecute);

            // The tunnels report drops on their own threads; the dashboard handles them, and its
            // timer ticks, on the UI thread like everything else it does, one at a time.
            EventAggregator.GetEvent<QTHConnectionInterruptedEvent>().Subscribe(OnConnectionInterrupted, ThreadOption.UIThread);
            EventAggregator.GetEvent<SystemConnectionInterruptedEvent>().Subscribe(OnConnectionInterrupted, ThreadOption.UIThread);
            EventAggregator.GetEvent<OpenVPNConnectionInterruptedEvent>().Subscribe(OnConnectionInterrupted, ThreadOption.UIThread);
            // Reuses UpdateSurroundingNAS, so the payload must carry the
            // IsConnectToNASInTier1Network flag and, when that flag is true, the SelectedNASEntry
            // key.
            EventAggregator.GetEvent<SurroundingNASDisconnectedEvent>().Subscribe(UpdateSurroundingNAS, ThreadOption.PublisherThread);
            // Item1 of the request is sent to the tunnel and Item2 is kept as the name to show
            // once the change is confirmed.
            EventAggregator.GetEvent<SendSetOutgoingInterfaceRequest>().Subscribe(OnSetOutgoingInterfaceRequest, ThreadOption.PublisherThread);
            EventAggregator.GetEvent<SetOutgoingInterfaceResponse>().Subscribe(OnSetOutgoingInterfaceResponse, ThreadOption.PublisherThread);
        }

        #region Properties

        public DelegateCommand ConnectCommand { get; private set; }
        public DelegateCommand DisconnectCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand EditConnectionCommand { get; private set; }
        public DelegateCommand ConnectToNetworkCommand { get; private set; }
        public DelegateCommand SurroundingNASCommand { get; private set; }

        /// <summary>The NAS shown on the screen: the connected one, or the one to connect.</summary>
        public NASEntryModel SelectedNASEntry
        {
            get { return selectedNASEntry; }
            set { SetProperty(ref selectedNASEntry, value); }
        }

        public NASEntryModel ConnectedTier1SurroundingNAS
        {
            get { return connectedTier1SurroundingNAS; }
            set { SetProperty(ref connectedTier1SurroundingNAS, value); }
        }

        public DashboardState State
        {
            get { return state; }
            set
            {
                // SetProperty notifies only State; the three flags below have no fields of their
                // own and are computed from it, so they are raised here on every set.
                SetProperty(ref state, value);
                RaisePropertyChanged("IsConnected");
                RaisePropertyChanged("IsBusy");
                RaisePropertyChanged("IsDisconnected");
            }
        }

        public bool IsConnected { get { return State == DashboardState.CONNECTED; } }

        public bool IsDisconnected { get { return State == DashboardState.DISCONNECTED; } }

        public bool IsBusy
        {
            // The three in-progress states; CONNECTED and DISCONNECTED are not busy.
            get { return State == DashboardState.CONNECTING || State == DashboardState.DISCONNECTING || State == DashboardState.RETRYING_CONNECTION; }
        }

        public bool IsConnectionFailed
        {
            get { return isConnectionFailed; }
            set { SetProperty(ref isConnectionFailed, value); }
        }

        public string StatusText
        {
            get { return statusText; }
            set { SetProperty(ref statusText, value); }
        }

        public string TimeConnected
        {
            get { return timeConnected; }
            set { SetProperty(ref timeConnected, value); }
        }

        public string UploadSpeed
        {
            get { return uploadSpeed; }
            set { SetProperty(ref uploadSpeed, value); }
        }

        public string DownloadSpeed
        {
            get { return downloadSpeed; }
            set { SetProperty(ref downloadSpeed, value); }
        }

        /// <summary>The NAS interface the vendor tunnel goes out through, as set from ConnectToNetwork.</summary>
        public string ConnectedInterface
        {
            get { return connectedInterface; }
            set { SetProperty(ref connectedInterface, value); }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The parameters are handled in a fixed order. The surrounding NAS is updated first, then
        /// a disconnect request ends the handling. RedirectGateway is read before the entry is
        /// opened, because ConnectByVPNType reads isGatewayRedirect when it builds the connection.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsUserOnDashboard = true;
            UpdateViewStack(string.Empty);
            var parameters = navigationContext.Parameters;

            if (parameters.Any(p => p.Key == "IsConnectToNASInTier1Network"))
            {
                UpdateSurroundingNAS(parameters);
            }

            // A disconnect request stops the work in progress and returns here, so a NAS entry
            // passed in the same navigation is not opened.
            if (parameters.Any(p => p.Key == NavigationParamKeys.DisconnectNASDashboard) && (bool)parameters[NavigationParamKeys.DisconnectNASDashboard])
            {
                if (State != DashboardState.DISCONNECTED)
                {
                    // CancelOrDisconnect is async void, so the navigation goes on without waiting
                    // for the disconnect to finish.
                    CancelOrDisconnect();
                }
                return;
            }

            if (parameters.Any(p => p.Key == NavigationParamKeys.RedirectGateway))
            {
                isGatewayRedirect = (bool)parameters[NavigationParamKeys.RedirectGateway];
            }

            if (parameters.Any(p => p.Key == NavigationParamKeys.NASEntryToConnect))
            {
                var nasEntry = (NASEntryModel)parameters[NavigationParamKeys.NASEntryToConnect];
                // When the key is missing, the entry is only shown and not connected.
                bool connectNow = parameters.Any(p => p.Key == NavigationParamKeys.ConnectImmediatelySelected)
                                  && (bool)parameters[NavigationParamKeys.ConnectImmediatelySelected];
                OpenNASEntry(nasEntry, connectNow);
            }
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsUserOnDashboard = false;
            base.OnNavigatedFrom(navigationContext);
        }

        /// <summary>
        /// Shows the NAS; a connection to another NAS is ended first when this one is to be
        /// connected now.
        /// </summary>
        private async void OpenNASEntry(NASEntryModel nasEntry, bool connectNow)
        {
            // When the same NAS is opened while it is not disconnected, nothing changes. When
            // another NAS is opened while connected without connectNow, neither branch below
            // applies either, and the screen keeps the current NAS. A connectedNAS of null counts
            // as another NAS.
            bool isOtherNAS = connectedNAS == null || connectedNAS.ID != nasEntry.ID;
            if (State != DashboardState.DISCONNECTED && !isOtherNAS)
            {
                return;
            }

            if (State == DashboardState.DISCONNECTED)
            {
                SelectedNASEntry = nasEntry;
                IsConnectionFailed = false;
            }

            if (connectNow)
            {
                if (State != DashboardState.DISCONNECTED)
                {
                    // Waits until the state has left CONNECTING, because ConnectAsync below
                    // refuses to start unless the state is DISCONNECTED or RETRYING_CONNECTION.
                    await CancelOrDisconnectAsync();
                }
                SelectedNASEntry = nasEntry;
                await ConnectAsync();
            }
        }

        private void UpdateSurroundingNAS(NavigationParameters parameters)
        {
            // When the flag is false the surrounding NAS is cleared and the entry key is not read.
            bool isConnected = (bool)parameters["IsConnectToNASInTier1Network"];
            ConnectedTier1SurroundingNAS = isConnected ? (NASEntryModel)parameters[NavigationParamKeys.SelectedNASEntry] : null;
        }

        private void EditConnectionCommandExecute()
        {
            // The page mode follows the entry's origin, as when the NAS list opens an entry to edit.
            var entryType = (NASEntryTypeEnum)SelectedNASEntry.NASEntryType;
            // Manual, discovered and imported entries each get their edit mode; any other entry
            // type opens the setup page in Default mode.
            var nasSetupPageMode = entryType == NASEntryTypeEnum.AddedManually ? NASSetupPageMode.EditAddedManually
                                 : entryType == NASEntryTypeEnum.Discovered ? NASSetupPageMode.EditDiscovered
                                 : entryType == NASEntryTypeEnum.ImportedFromQID ? NASSetupPageMode.EditImportedFromQID : NASSetupPageMode.Default;

            var parameters = new NavigationParameters();
            parameters.Add(NavigationParamKeys.SelectedNASEntry, SelectedNASEntry);
            parameters.Add(NavigationParamKeys.NASSetupPageMode, nasSetupPageMode);
            parameters.Add(NavigationParamKeys.IsEditConnectionProtocol, true);
            // Publishes the target view and the view it came from before the main region
            // navigates.
            EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.NASSetupView, ViewNames.Dashboard));
            RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.NASSetupView, UriKind.Relative), NavigationCompleted, parameters);
        }

        private void ConnectToNetworkCommandExecute()
        {
            var parameters = new NavigationParameters();
            // The setup screen gets the connected NAS as the tier-1 entry and the interface now in
            // use.
            parameters.Add(NavigationParamKeys.Tier1NASEntry, connectedNAS);
            parameters.Add(NavigationParamKeys.CurrentConnectedInterface, ConnectedInterface);
            EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.ConnectToNetworkView, ViewNames.Dashboard));
            RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.ConnectToNetworkView, UriKind.Relative), NavigationCompleted, parameters);
        }

        private void SurroundingNASCommandExecute()
        {
            var parameters = new NavigationParameters();
            // The same flag key that UpdateSurroundingNAS reads; this view opens in its own region
            // and not in the main region.
            parameters.Add("IsConnectToNASInTier1Network", true);
            parameters.Add(NavigationParamKeys.SelectedNASEntry, connectedNAS);
            if (ConnectedTier1SurroundingNAS != null)
            {
                parameters.Add(NavigationParamKeys.ConnectedTier1SurroundingNAS, ConnectedTier1SurroundingNAS);
            }
            RegionManager.RequestNavigate("SurroundingNASRegion", new Uri(ViewNames.ConnectDiscoveredNASView, UriKind.Relative), NavigationCompleted, parameters);
        }

        #endregion

        #region Connect and disconnect

        /// <summary>
        /// Connects SelectedNASEntry through the helper for its VPN type. A retry attempt keeps the
        /// connection log of the first attempt and shows no message on failure.
        /// </summary>
        public async Task ConnectAsync(bool isRetryAttempt = false)
        {
            // The entry is read once, so the rest of the attempt uses the same entry even if
            // SelectedNASEntry changes during an await.
            var nasEntry = SelectedNASEntry;
            // A user connect comes from DISCONNECTED and a retry attempt from RETRYING_CONNECTION;
            // calls made while connecting, connected or disconnecting are ignored.
            if (nasEntry == null || (State != DashboardState.DISCONNECTED && State != DashboardState.RETRYING_CONNECTION))
            {
                return;
            }

            connectedNAS = nasEntry;
            // A missing VPN type is cast from 0 and goes to whichever switch branch matches that
            // value.
            connectedVPNType = (NASAPIConfigType)(nasEntry.NASEntryProperties.VPNType ?? 0);
            IsConnectionFailed = false;
            State = DashboardState.CONNECTING;
            StatusText = string.Format(Strings.Dashboard_Connecting, nasEntry.Name);
            // NASConnectingEvent carries false here and true at the end of every path, including
            // after a failure message has been closed.
            EventAggregator.GetEvent<NASConnectingEvent>().Publish(false);
            SendDisableBackButtonEvent(false);

            // Only a first attempt clears the temporary log entries of earlier sessions and starts
            // a new log window; retries keep adding to the same one.
            if (!isRetryAttempt)
            {
                await savedNASManager.RemoveTemporaryEntriesFromConnectionLogs();
                connectionLogStart = DateTime.Now;
            }
            WriteConnectionLog(ConnectionLogEntryType.Info, string.Format("Connecting to {0} ({1}) by {2}", nasEntry.Name, nasEntry.IPAddress, connectedVPNType.GetDescription()));

            QTHConnectionReturnType result;
            try
            {
                // An exception from a helper is logged and handled like a failed result with error
                // code 0.
                result = await ConnectByVPNType(nasEntry, isRetryAttempt);
            }
            catch (Exception ex)
            {
                Logger.LogError("Dashboard: connect failed", ex);
                result = null;
            }

            if (result != null && result.IsOperationSuccessful)
            {
                await OnConnected(nasEntry);
            }
            else if (result != null && result.IsCancelInitiated)
            {
                State = DashboardState.DISCONNECTED;
                StatusText = string.Empty;
                WriteConnectionLog(ConnectionLogEntryType.Warning, "Connection cancelled");
                SendDisableBackButtonEvent(true);
            }
            else
            {
                // With a null result the failure path gets error code 0.
                await OnConnectFailed(result == null ? 0 : result.Arg, isRetryAttempt);
            }
            EventAggregator.GetEvent<NASConnectingEvent>().Publish(true);
        }

        private Task<QTHConnectionReturnType> ConnectByVPNType(NASEntryModel nasEntry, bool isRetryAttempt)
        {
            var properties = nasEntry.NASEntryProperties;
            // A null or empty password is passed as an empty string and is never decoded.
            var credential = new NetworkCredential(properties.UserName, string.IsNullOrEmpty(properties.Password) ? string.Empty : properties.Password.Base64Decode());
            switch (connectedVPNType)
            {
                case NASAPIConfigType.QBelt_Client:
                    // DNS is filled only when manual DNS is chosen in the settings, the port is
                    // empty when the entry has none, and the redirect flag is sent as the string
                    // "1" or "0".
                    return QTHConnectionHelper.ConnectQTHProtocol(new QTHConnectionParameters
                    {
                        UserName = credential.UserName,
                        Password = credential.Password,
                        IPAddress = nasEntry.IPAddress,
                        MacAddress = GetMacAddress(),
                        DeviceInfo = Environment.MachineName,
                        PreSharedKey = properties.PreSharedKey,
                        DNS = DRAVANIXUserSettings.Default.IsManualDNSSelected ? DRAVANIXUserSettings.Default.ManualDNSAssigned : string.Empty,
                        VPNPort = nasEntry.VPNPort.HasValue ? nasEntry.VPNPort.Value.ToString() : string.Empty,
                        RedirectGateway = isGatewayRedirect ? "1" : "0",
                        TapAdapterId = GetTapAdapterId()
                    }, isRetryAttempt);

                case NASAPIConfigType.OpenVPNClient:
                    // The config path is the setting, the NAS name and ".ovpn" joined with no
                    // separator, so a setting of cfg\ and a NAS named Home give cfg\Home.ovpn.
                    return OpenVPNConnectionHelper.ConnectDRAVANIXProtocol(DRAVANIXUserSettings.Default.OpenVPNConfigPath + nasEntry.Name + ".ovpn", credential, isRetryAttempt);

                default:
                    // Every other VPN type uses the system connection. L2TP and PPTP map to their
                    // own protocols and anything else maps to OpenVPN; a missing authentication
                    // becomes MSCHAP2 and a missing encryption becomes Optional.
                    return SystemConnectionHelper.ConnectSystemProtocol(new VPNPhonebookEntry
                    {
                        PhoneNumber = nasEntry.IPAddress,
                        VPNProtocol = connectedVPNType == NASAPIConfigType.L2TP_IPSecClient ? VPNProtocol.L2TP
                                    : connectedVPNType == NASAPIConfigType.PPTPClient ? VPNProtocol.PPTP : VPNProtocol.OpenVPN,
                        AuthenticationType = (AuthenticationType)(properties.Authentication ?? (long)AuthenticationType.MSCHAP2),
                        EncryptionType = (EncryptionLevel)(properties.Encryption ?? (long)EncryptionLevel.Optional),
                        PreSharedKey = properties.PreSharedKey,
                        GatewayRedirect = isGatewayRedirect
                    }, credential, isRetryAttempt);
            }
        }

        private async Task OnConnected(NASEntryModel nasEntry)
        {
            // A successful retry attempt ends the retry series before the state changes.
            if (retryHelper != null)
            {
                retryHelper.StopRetryTimer();
                retryHelper = null;
            }

            State = DashboardState.CONNECTED;
            StatusText = Strings.Dashboard_ConnectedTo + ": " + nasEntry.Name;
            connectedAt = DateTime.Now;
            WriteConnectionLog(ConnectionLogEntryType.Info, string.Format("Connected to {0} ({1})", nasEntry.Name, nasEntry.IPAddress));

            // LastConnected is stored in ticks, and UpdateLatencyForNAS receives the entry with
            // this new value.
            nasEntry.LastConnected = connectedAt.Ticks;
            savedNASManager.UpdateLatencyForNAS(nasEntry);

            EventAggregator.GetEvent<NASConnectedEvent>().Publish(new NASConnectedEventArgs
            {
                IsNASConnectedEvent = true,
                NASName = nasEntry.Name,
                NASLocation = nasEntry.Country,
                IPAddress = nasEntry.IPAddress
            });
            SendDisableBackButtonEvent(false);
            SendDisableDRAVANIXMenuEvent(false);
            // The timer starts before sign-in, so the time connected already counts while sign-in
            // is awaited.
            StartConnectionTimer();

            // A failed sign-in leaves the tunnel connected; only the cached session ID is empty.
            await SignInToConnectedNAS(nasEntry);
        }

        /// <summary>
        /// Opens the NAS session the tunnel, surrounding-NAS and interface screens use. When sign-in
        /// fails, the session helper asks for credentials again on the first call that needs it.
        /// </summary>
        private async Task SignInToConnectedNAS(NASEntryModel nasEntry)
        {
            // The session helper gets the connected entry before sign-in, whether or not sign-in
            // succeeds.
            apiWithSessionHandlingHelper.tier1NASEntry = nasEntry;
            string sessionId = string.Empty;
            try
            {
                var authResult = await dashboardManager.AuthenticateUser(new AuthenticationRequestEntity
                {
                    UserName = nasEntry.NASEntryProperties.UserName,
                    EnryptedPassword = nasEntry.NASEntryProperties.Password,
                    RemoteIP = GenericHelper.GetNASUriWithPortNumber(nasEntry)
                });
                // A session is accepted only when the call succeeded, returned data and reported
                // AuthenticationPassed as the string "1"; any other answer keeps the empty session
                // ID.
                if (authResult != null && authResult.ServiceOperationResult == ServiceOperationResult.Success && authResult.Data != null && authResult.Data.AuthenticationPassed == "1")
                {
                    sessionId = authResult.Data.SessionId;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Dashboard: sign-in to the connected NAS failed", ex);
            }
            // The cache always gets an entry here, empty after a failure; OnDisconnected removes
            // it.
            Cache.Add(CacheEntryKeys.SessionIDTier1, sessionId);
        }

        private async Task OnConnectFailed(int errorCode, bool isRetryAttempt)
        {
            // A failed retry attempt stays in RETRYING_CONNECTION, so the next ConnectAsync(true)
            // from the retry helper passes its state check.
            State = isRetryAttempt ? DashboardState.RETRYING_CONNECTION : DashboardState.DISCONNECTED;
            string reason = GetErrorDescription(errorCode);
            WriteConnectionLog(ConnectionLogEntryType.Error, string.Format("Failed to connect to {0}: {1}", connectedNAS.Name, reason));

            // A failed retry attempt schedules the next one and shows no message; when StartRetry
            // throws, the series is ended as timed out.
            if (isRetryAttempt && retryHelper != null)
            {
                try
                {
                    retryHelper.StartRetry();
                    StatusText = Strings.Dashboard_Retrying;
                }
                catch (InvalidOperationException)
                {
                    // Every back-off step was used.
                    await StopRetryAsync(true);
                }
                return;
            }

            // A failed first attempt returns to disconnected, sets the failure flag and shows the
            // reason in a message box.
            StatusText = string.Empty;
            IsConnectionFailed = true;
            SendDisableBackButtonEvent(true);
            await ShowMessageBoxOnUIThread(string.Format(Strings.Dashboard_ConnectionFailed, connectedNAS.Name, reason));
        }

        private async void OnConnectionInterrupted(QTHConnectionReturnType result)
        {
            // Drop events that arrive while connecting, disconnecting, retrying or disconnected
            // are ignored.
            if (State != DashboardState.CONNECTED)
            {
                return;
            }

            // The timer stops before the state changes, and the log entry records how long the
            // connection lasted.
            StopConnectionTimer();
            State = DashboardState.DISCONNECTED;
            WriteConnectionLog(ConnectionLogEntryType.Error, string.Format("Connection to {0} lost: {1}", connectedNAS.Name, GetErrorDescription(result.Arg)), GetConnectedSeconds());
            // A null payload tells subscribers that no NAS is connected any more.
            EventAggregator.GetEvent<NASConnectedEvent>().Publish(null);
            await ReleaseInterruptedConnection();

            // A heartbeat timeout is governed by its own retry setting; every other drop reason
            // uses the general one.
            bool doRetry = result.Arg == (int)QTH_ERRORCODE.E_HEARTBEAT_TIMEOUT
                           ? DRAVANIXUserSettings.Default.DoRetryWhenNoResponseFromTunnel
                           : DRAVANIXUserSettings.Default.DoRetryWhenDisconnected;
            int retryMinutes;
            // Retries run only when the retry time setting parses as whole minutes; a value such
            // as "5" gives five minutes, and text that does not parse leads to the message path
            // below.
            if (doRetry && int.TryParse(DRAVANIXUserSettings.Default.SelectedConnectionRetryTime, out retryMinutes))
            {
                State = DashboardState.RETRYING_CONNECTION;
                StatusText = Strings.Dashboard_Retrying;
                WriteConnectionLog(ConnectionLogEntryType.Warning, string.Format("Retrying the connection for {0} minutes", retryMinutes));
                // The helper calls ConnectAsync(true) for each attempt and StopRetryAsync when the
                // series ends.
                retryHelper = new QTHRetryHelper(() => ConnectAsync(true), StopRetryAsync, retryMinutes);
                retryHelper.StartRetry();
            }
            else
            {
                StatusText = string.Empty;
                SendDisableBackButtonEvent(true);
                SendDisableDRAVANIXMenuEvent(true);
                await ShowMessageBoxOnUIThread(string.Format(Strings.Dashboard_ConnectionInterrupted, connectedNAS.Name));
            }
        }

        /// <summary>
        /// The vendor tunnel frees itself when it drops; a RAS or OpenVPN link is hung up here.
        /// </summary>
        private async Task ReleaseInterruptedConnection()
        {
            // Failures are only logged, so the retry decision in OnConnectionInterrupted still
            // runs.
            try
            {
                if (connectedVPNType == NASAPIConfigType.OpenVPNClient)
                {
                    await OpenVPNConnectionHelper.DisconnectVPN(true);
                }
                else if (connectedVPNType != NASAPIConfigType.QBelt_Client)
                {
                    await SystemConnectionHelper.DisconnectVPN(true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Dashboard: releasing the lost connection failed", ex);
            }
        }

        /// <summary>
        /// Ends the retries; timeUp tells that the retry time of the settings has run out.
        /// </summary>
        private async Task StopRetryAsync(bool timeUp)
        {
            if (retryHelper != null)
            {
                retryHelper.StopRetryTimer();
                retryHelper = null;
            }
            // An attempt still in progress is cancelled through the helper for connectedVPNType.
            if (State == DashboardState.CONNECTING)
            {
                await CancelCurrentOperation();
            }
            // The screen returns to disconnected with the back button and menu enabled whether
            // time ran out or the user stopped it.
            State = DashboardState.DISCONNECTED;
            StatusText = string.Empty;
            WriteConnectionLog(ConnectionLogEntryType.Warning, timeUp ? "Retry time is over" : "Retry stopped");
            SendDisableBackButtonEvent(true);
            SendDisableDRAVANIXMenuEvent(true);
        }

        public async Task DisconnectAsync()
        {
            if (State != DashboardState.CONNECTED)
            {
                return;
            }

            // The duration is taken after the timer stops and before the helper is awaited, so the
            // time spent disconnecting is not counted.
            State = DashboardState.DISCONNECTING;
            StatusText = Strings.Dashboard_Disconnecting;
            EventAggregator.GetEvent<NASConnectingEvent>().Publish(false);
            StopConnectionTimer();
            decimal duration = GetConnectedSeconds();
            try
            {
                switch (connectedVPNType)
                {
                    case NASAPIConfigType.QBelt_Client:
                        await QTHConnectionHelper.DisconnectQTH();
                        break;
                    case NASAPIConfigType.OpenVPNClient:
                        await OpenVPNConnectionHelper.DisconnectVPN();
                        break;
                    default:
                        await SystemConnectionHelper.DisconnectVPN();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Dashboard: disconnect failed", ex);
            }
            OnDisconnected(duration);
        }

        private void OnDisconnected(decimal duration)
        {
            // Clears the tier-1 session, the surrounding NAS and the outgoing interface, since all
            // three belong to the connection that has ended.
            Cache.Remove(CacheEntryKeys.SessionIDTier1);
            ConnectedTier1SurroundingNAS = null;
            ConnectedInterface = string.Empty;
            State = DashboardState.DISCONNECTED;
            StatusText = string.Empty;
            TimeConnected = string.Empty;
            WriteConnectionLog(ConnectionLogEntryType.Info, string.Format("Disconnected from {0}", connectedNAS.Name), duration);
            EventAggregator.GetEvent<NASConnectedEvent>().Publish(null);
            EventAggregator.GetEvent<NASConnectingEvent>().Publish(true);
            SendDisableBackButtonEvent(true);
            SendDisableDRAVANIXMenuEvent(true);
        }

        private async Task CancelAsync()
        {
            // Cancelling works only while retrying or connecting; in any other state it does
            // nothing.
            if (State == DashboardState.RETRYING_CONNECTION)
            {
                await StopRetryAsync(false);
            }
            else if (State == DashboardState.CONNECTING)
            {
                await CancelCurrentOperation();
            }
        }

        /// <summary>
        /// The helper's result is returned, but every caller here only awaits it and ignores the
        /// bool.
        /// </summary>
        private Task<bool> CancelCurrentOperation()
        {
            switch (connectedVPNType)
            {
                case NASAPIConfigType.QBelt_Client:
                    return QTHConnectionHelper.CancelCurentOperation();
                case NASAPIConfigType.OpenVPNClient:
                    return OpenVPNConnectionHelper.CancelCurentOperation();
                default:
                    return SystemConnectionHelper.CancelCurentOperation();
            }
        }

        /// <summary>
        /// Lets OnNavigatedTo start the asynchronous cancel or disconnect without awaiting it.
        /// </summary>
        private async void CancelOrDisconnect()
        {
            await CancelOrDisconnectAsync();
        }

        private async Task CancelOrDisconnectAsync()
        {
            if (State == DashboardState.CONNECTED)
            {
                await DisconnectAsync();
            }
            else
            {
                await CancelAsync();
                // Checks every 200 ms until the cancelled ConnectAsync has moved the state out of
                // CONNECTING; there is no time limit.
                while (State == DashboardState.CONNECTING)
                {
                    await Task.Delay(200);
                }
            }
        }

        private void OnSetOutgoingInterfaceRequest(Tuple<string, string, bool> request)
        {
            // Requests count only while a QTH tunnel is connected; otherwise they are dropped and
            // pendingInterface keeps its old value.
            if (State == DashboardState.CONNECTED && connectedVPNType == NASAPIConfigType.QBelt_Client)
            {
                pendingInterface = request.Item2;
                QTHConnectionHelper.SendSetOutgoingInterfaceRequest(request.Item1);
            }
        }

        private void OnSetOutgoingInterfaceResponse(bool isSet)
        {
            // A false response leaves ConnectedInterface as it was.
            if (isSet)
            {
                ConnectedInterface = pendingInterface;
                WriteConnectionLog(ConnectionLogEntryType.Info, string.Format("Outgoing interface set to {0}", pendingInterface));
            }
        }

        #endregion

        #region Connection log, time and speed

        /// <summary>
        /// Writes one entry for the NAS being connected and tells the live log to refresh. With
        /// "save connection logs" off the entry is temporary and goes at the next connect.
        /// </summary>
        private void WriteConnectionLog(ConnectionLogEntryType type, string description, decimal? duration = null)
        {
            // connectedNAS must be set before the first log write, and every value of the entry is
            // read from it.
            var nasEntry = connectedNAS;
            savedNASManager.AddEntryToConnectionLog(new ConnectionLogModel
            {
                NASID = nasEntry.ID,
                NASName = nasEntry.Name,
                IP = nasEntry.IPAddress,
                Port = nasEntry.VPNPort,
                Type = (long)type,
                Location = nasEntry.Country,
                Duration = duration,
                Description = description,
                CreatedDate = DateTime.Now.Ticks,
                IsDebug = false,
                IsLive = !DRAVANIXUserSettings.Default.DoSaveConnectionLogs
            });
            // Carries the start of the log window, so retry entries are published with the time of
            // the first attempt.
            EventAggregator.GetEvent<RefreshConnectionLogEvent>().Publish(connectionLogStart);
        }

        private string GetErrorDescription(int errorCode)
        {
            // Only QTH connections with a code the QTH enum defines get a text description; any
            // other code reads as "error" and the number, for example "error 42".
            if (connectedVPNType == NASAPIConfigType.QBelt_Client && Enum.IsDefined(typeof(QTH_ERRORCODE), errorCode))
            {
                return ((QTH_ERRORCODE)errorCode).GetDescription().Trim();
            }
            return string.Format("error {0}", errorCode);
        }

        private decimal GetConnectedSeconds()
        {
            // Rounded to whole seconds, so 90.6 s is logged as 91.
            return (decimal)Math.Round(DateTime.Now.Subtract(connectedAt).TotalSeconds);
        }

        private void StartConnectionTimer()
        {
            // Stopping first means a repeated start never leaves two timers running.
            StopConnectionTimer();
            timerTicks = 0;
            speedSamples = 0;
            speedSumTx = speedSumRx = 0;
            // The baseline is read at connect time, so the first sample measures the traffic of
            // the first five seconds.
            ReadTunnelBytes(out lastBytesSent, out lastBytesReceived);
            // Elapsed fires on a thread-pool thread; the handler posts each tick to the captured
            // UI context.
            connectionTimer = new System.Timers.Timer(1000);
            connectionTimer.Elapsed += (sender, e) =>
            {
                if (uiContext != null)
                {
                    uiContext.Post(state => OnConnectionTimer(), null);
                }
                else
                {
                    OnConnectionTimer();
                }
            };
            connectionTimer.Start();
        }

        private void StopConnectionTimer()
        {
            if (connectionTimer != null)
            {
                connectionTimer.Stop();
                connectionTimer.Dispose();
                connectionTimer = null;
            }
        }

        /// <summary>
        /// Every second the time connected; every 5 s the speed; every minute a speed-graph entry
        /// with the average of the minute.
        /// </summary>
        private void OnConnectionTimer()
        {
            timerTicks++;
            // TimeSpan's hh shows only the hours part of a day, so 25 hours connected shows as
            // 01:00:00.
            TimeConnected = DateTime.Now.Subtract(connectedAt).ToString(@"hh\:mm\:ss");
            // Stays null on ticks that take no sample, so the event then carries no speed.
            string speed = null;
            if (timerTicks % SpeedSampleSeconds == 0)
            {
                long sent, received;
                ReadTunnelBytes(out sent, out received);
                // Negative differences, which appear when the adapter totals drop, count as 0.
                // Otherwise bytes become bits per second: 640,000 bytes gives 1,024,000 bits/s.
                decimal tx = Math.Max(0, sent - lastBytesSent) * 8m / SpeedSampleSeconds;
                decimal rx = Math.Max(0, received - lastBytesReceived) * 8m / SpeedSampleSeconds;
                lastBytesSent = sent;
                lastBytesReceived = received;
                UploadSpeed = FormatSpeed(tx);
                DownloadSpeed = FormatSpeed(rx);
                speed = string.Format("▲ {0} ▼ {1}", UploadSpeed, DownloadSpeed);
                speedSumTx += tx;
                speedSumRx += rx;
                speedSamples++;
            }
            // The sample-count check prevents a division by zero in the averages below.
            if (timerTicks % SpeedLogSeconds == 0 && speedSamples > 0)
            {
                savedNASManager.SaveSpeedGraphLog(new SpeedLogModel
                {
                    NasEntryId = connectedNAS.ID,
                    NasName = connectedNAS.Name,
                    IpAddress = connectedNAS.IPAddress,
                    VpnType = (long)connectedVPNType,
                    TimeStamp = DateTime.Now.Ticks,
                    TimeStampOfConnection = connectedAt.Ticks,
                    TxAvgSpeed = speedSumTx / speedSamples,
                    RxAvgSpeed = speedSumRx / speedSamples
                });
                speedSumTx = speedSumRx = 0;
                speedSamples = 0;
            }
            // Published on every tick with IsNASConnectedEvent false, carrying the time connected
            // and, on sample ticks, the speed.
            EventAggregator.GetEvent<NASConnectedEvent>().Publish(new NASConnectedEventArgs
            {
                IsNASConnectedEvent = false,
                TimeConnected = Strings.TimeConnected + ": " + TimeConnected,
                Speed = speed
            });
        }

        private static string FormatSpeed(decimal bitsPerSecond)
        {
            // Divides by 1024 and shows at most two decimals: 1,536,000 bits/s shows as 1500 Kbps,
            // and 1000 bits/s shows as 0.98 Kbps.
            return string.Format("{0:0.##} Kbps", bitsPerSecond / 1024);
        }

        /// <summary>
        /// Bytes through the tunnel adapter (the PPP or TAP adapter that is up), else through all
        /// adapters but loopback.
        /// </summary>
        private static void ReadTunnelBytes(out long sent, out long received)
        {
            // Both totals stay 0 when nothing can be read.
            sent = received = 0;
            try
            {
                var adapters = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToList();
                // A tunnel is a PPP adapter or any adapter whose description contains "TAP",
                // matched case-sensitively.
                var tunnels = adapters.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ppp || n.Description.Contains("TAP")).ToList();
                // When no tunnel adapter is up, the totals of all up, non-loopback adapters are
                // used instead.
                foreach (var adapter in tunnels.Any() ? tunnels : adapters)
                {
                    var statistics = adapter.GetIPv4Statistics();
                    sent += statistics.BytesSent;
                    received += statistics.BytesReceived;
                }
            }
            catch (NetworkInformationException)
            {
            }
        }

        private static string GetMacAddress()
        {
            // Takes the first up, non-loopback adapter with a six-byte address and writes it as
            // six two-digit uppercase hex bytes joined by colons; it returns an empty string when
            // no adapter matches.
            var adapter = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                     && n.GetPhysicalAddress().GetAddressBytes().Length == 6);
            return adapter == null ? string.Empty
                : string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        private static string GetTapAdapterId()
        {
            // Takes the first adapter whose description contains "TAP", whatever its status, and
            // returns its Id, or an empty string when there is none.
            var adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Description.Contains("TAP"));
            return adapter == null ? string.Empty : adapter.Id;
        }

        #endregion
    }
}
