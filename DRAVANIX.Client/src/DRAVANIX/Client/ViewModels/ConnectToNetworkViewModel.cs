/*
 * Manages what sits behind the first-hop NAS passed in by navigation. It loads that NAS's tunnels
 * and interfaces through the session-handling API helper, using the cached Tier1 session ID and an
 * address built from the entry. Tunnel actions call the API and then reload both lists, so the
 * screen shows what the NAS reports. Adding a tunnel, or editing one that is not VyprVPN, hands
 * off to TunnelSetup through navigation parameters, and TunnelSetup comes back here with the
 * tunnel to select. Switching interfaces goes through the event aggregator and takes effect only
 * when a response event arrives.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using Unity;
using DRAVANIX.Client.APIHelper;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.ResponseModel;

namespace DRAVANIX.Client.ViewModels
{
    /// <summary>
    /// The networks behind the connected NAS: its interfaces and second-hop tunnels. Lists them,
    /// switches the interface the vendor tunnel goes out through, enables, disables and deletes
    /// tunnels, and opens TunnelSetup to add or edit one.
    /// </summary>
    public class ConnectToNetworkViewModel : ViewModelBase
    {
        private readonly IApiWithSessionHandlingHelper apiWithSessionHandlingHelper;
        /// <summary>
        /// The first-hop NAS entry. It stays null until navigation supplies it, and LoadNetworks
        /// does nothing while it is null.
        /// </summary>
        private NASEntryModel tier1NASEntry;
        private ObservableCollection<NASEntryModel> tunnels = new ObservableCollection<NASEntryModel>();
        private ObservableCollection<Tier1InterfaceModel> interfaces = new ObservableCollection<Tier1InterfaceModel>();
        private NASEntryModel selectedTunnel;
        private string currentConnectedInterface = string.Empty;
        /// <summary>
        /// The name of the interface last requested in SwitchInterfaceCommandExecute. The response
        /// event carries only a flag, so the name is taken from here.
        /// </summary>
        private string pendingInterface;

        public ConnectToNetworkViewModel(ILogger logger, ICache cache, IApiWithSessionHandlingHelper apiWithSessionHandlingHelper)
            : base(logger, cache)
        {
            this.apiWithSessionHandlingHelper = apiWithSessionHandlingHelper;
            AddTunnelCommand = new DelegateCommand(AddTunnelCommandExecute);
            AddVyprVPNTunnelCommand = new DelegateCommand(AddVyprVPNTunnelCommandExecute);
            EditTunnelCommand = new DelegateCommand<NASEntryModel>(EditTunnelCommandExecute);
            // Enable and disable share SwitchTunnel. Because the lambdas are async, the command
            // returns at the first await while the work continues on the UI context.
            EnableTunnelCommand = new DelegateCommand<NASEntryModel>(async tunnel => await SwitchTunnel(tunnel, true));
            DisableTunnelCommand = new DelegateCommand<NASEntryModel>(async tunnel => await SwitchTunnel(tunnel, false));
            DeleteTunnelCommand = new DelegateCommand<NASEntryModel>(DeleteTunnelCommandExecute);
            SwitchInterfaceCommand = new DelegateCommand<Tier1InterfaceModel>(SwitchInterfaceCommandExecute);
            BackCommand = new DelegateCommand(BackToDashboardViewCommandExecute);
            // Subscribed with ThreadOption.UIThread so that OnSetOutgoingInterfaceResponse updates
            // the bound CurrentConnectedInterface on the UI thread, whichever thread publishes the
            // response.
            EventAggregator.GetEvent<SetOutgoingInterfaceResponse>().Subscribe(OnSetOutgoingInterfaceResponse, Prism.Events.ThreadOption.UIThread);
        }

        #region Properties

        public DelegateCommand AddTunnelCommand { get; private set; }
        public DelegateCommand AddVyprVPNTunnelCommand { get; private set; }
        public DelegateCommand<NASEntryModel> EditTunnelCommand { get; private set; }
        public DelegateCommand<NASEntryModel> EnableTunnelCommand { get; private set; }
        public DelegateCommand<NASEntryModel> DisableTunnelCommand { get; private set; }
        public DelegateCommand<NASEntryModel> DeleteTunnelCommand { get; private set; }
        public DelegateCommand<Tier1InterfaceModel> SwitchInterfaceCommand { get; private set; }
        public DelegateCommand BackCommand { get; private set; }

        public ObservableCollection<NASEntryModel> Tunnels
        {
            get { return tunnels; }
            set { SetProperty(ref tunnels, value); }
        }

        public ObservableCollection<Tier1InterfaceModel> Interfaces
        {
            get { return interfaces; }
            set { SetProperty(ref interfaces, value); }
        }

        public NASEntryModel SelectedTunnel
        {
            get { return selectedTunnel; }
            set { SetProperty(ref selectedTunnel, value); }
        }

        /// <summary>The interface the vendor tunnel goes out through; empty for the NAS's own.</summary>
        public string CurrentConnectedInterface
        {
            get { return currentConnectedInterface; }
            set { SetProperty(ref currentConnectedInterface, value); }
        }

        public string Tier1NASName
        {
            get { return tier1NASEntry == null ? string.Empty : tier1NASEntry.Name; }
        }

        #endregion

        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            UpdateViewStack(string.Empty);
            var parameters = navigationContext.Parameters;
            // Each key is tested before indexing because a navigation may carry only some of them.
            // Without Tier1NASEntry, this instance keeps whatever entry it already holds.
            if (parameters.Any(p => p.Key == NavigationParamKeys.Tier1NASEntry))
            {
                tier1NASEntry = (NASEntryModel)parameters[NavigationParamKeys.Tier1NASEntry];
                RaisePropertyChanged("Tier1NASName");
            }
            if (parameters.Any(p => p.Key == NavigationParamKeys.CurrentConnectedInterface))
            {
                CurrentConnectedInterface = (string)parameters[NavigationParamKeys.CurrentConnectedInterface];
            }

            // The lists are loaded before the selection is restored, because the selection must
            // come from the freshly loaded Tunnels.
            await LoadNetworks();

            // Back from TunnelSetup: the tunnel just added or edited is selected.
            if (parameters.Any(p => p.Key == NavigationParamKeys.SelectedTunnel) && parameters[NavigationParamKeys.SelectedTunnel] != null)
            {
                var tunnel = (NASEntryModel)parameters[NavigationParamKeys.SelectedTunnel];
                // The match is by Index because the reloaded list holds new objects. For example,
                // a returned tunnel with Index 2 selects the loaded entry with Index 2; with no
                // match, the previous selection stays.
                SelectedTunnel = Tunnels.FirstOrDefault(t => t.Index == tunnel.Index) ?? SelectedTunnel;
            }
        }

        private string SessionId
        {
            // Read from the cache on every use, so a session ID refreshed elsewhere is used by the
            // next request.
            get { return (string)Cache.Get(CacheEntryKeys.SessionIDTier1) ?? string.Empty; }
        }

        private string HostAddress
        {
            // Rebuilt on each use from the entry's secure-sign-in flag and LAN port settings.
            get { return GenericHelper.GetNASUriWithPortNumber(tier1NASEntry); }
        }

        private async Task LoadNetworks()
        {
            if (tier1NASEntry == null)
            {
                return;
            }

            try
            {
                IsLoading = true;
                ProgressText = Strings.AddTunnel_FetchingTunnelDetails;
                // Tunnels are fetched and assigned before interfaces. A non-success result or a
                // null payload gives an empty list rather than keeping the old one.
                var tunnelResponse = await apiWithSessionHandlingHelper.FetchAvailableTunnels(SessionId, HostAddress);
                Tunnels = new ObservableCollection<NASEntryModel>(tunnelResponse.ServiceOperationResult == ServiceOperationResult.Success && tunnelResponse.Data != null
                                                                  ? tunnelResponse.Data : Enumerable.Empty<NASEntryModel>());

                var interfaceResponse = await apiWithSessionHandlingHelper.GetAllInterfaces(HostAddress, SessionId);
                Interfaces = new ObservableCollection<Tier1InterfaceModel>(interfaceResponse.ServiceOperationResult == ServiceOperationResult.Success && interfaceResponse.Data != null
                                                                           ? interfaceResponse.Data : Enumerable.Empty<Tier1InterfaceModel>());
            }
            catch (Exception ex)
            {
                Logger.LogError("ConnectToNetwork: fetching the networks failed", ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Asks for the kind of tunnel (another ZENRATEC NAS or an OpenVPN profile) and opens
        /// TunnelSetup to add it.
        /// </summary>
        private void AddTunnelCommandExecute()
        {
            NASEnumDisplayEntity tunnelType = null;
            var dialogService = Container.Resolve<IDialogService>();
            // ShowProtocolSelectionView blocks until the dialog closes and runs the callback
            // before returning, so tunnelType is already set when it is tested below. It stays
            // null when no type was chosen.
            dialogService.ShowProtocolSelectionView(callback =>
            {
                tunnelType = ((SelectTier2TunnelTypeViewModel)callback).SelectedTunnel2Type;
            });

            if (tunnelType != null)
            {
                // The chosen entry's EnumValue is converted to Tier2TunnelType. No tunnel is
                // passed because this adds a new one.
                NavigateToTunnelSetup(tunnelType.EnumValue.ToEnum<Tier2TunnelType>(), TunnelSetupViewMode.AddNewTunnel, null);
            }
        }

        /// <summary>
        /// Signs in to VyprVPN, fetches its servers through the NAS and opens TunnelSetup with them.
        /// </summary>
        private async void AddVyprVPNTunnelCommandExecute()
        {
            bool showInvalidCredentials = false;
            // Repeats until the user leaves the login dialog or the servers load. A non-success
            // response reopens the login with the invalid-credentials message shown.
            while (true)
            {
                UserLoginViewModel login = null;
                var dialogService = Container.Resolve<IDialogService>();
                dialogService.ShowUserLoginView(callback => login = (UserLoginViewModel)callback, showInvalidCredentials, UserLoginMode.VyprVPNLogin);
                // Leaving the login dialog without ShouldContinue ends the loop before any request
                // is made.
                if (login == null || !login.ShouldContinue)
                {
                    return;
                }

                try
                {
                    IsLoading = true;
                    ProgressText = Strings.AddTunnel_FetchingTunnelDetails;
                    var serversResponse = await apiWithSessionHandlingHelper.GetVyprVPNServers(HostAddress, SessionId, login.Username, login.Password);
                    if (serversResponse.ServiceOperationResult == ServiceOperationResult.Success && serversResponse.Data != null)
                    {
                        // TunnelSetup dials the VyprVPN server on the port kept in the settings.
                        var port = serversResponse.Data.Port == null ? null : serversResponse.Data.Port.FirstOrDefault(p => p != null && p.Any());
                        if (port != null)
                        {
                            DRAVANIXUserSettings.Default.VyprVPNPort = port.First();
                            DRAVANIXUserSettings.Default.Save();
                        }

                        var parameters = new NavigationParameters();
                        parameters.Add(NavigationParamKeys.VyprVPNServers, serversResponse.Data.VyprVPNServers);
                        parameters.Add(NavigationParamKeys.UserNameVypr, login.Username);
                        parameters.Add(NavigationParamKeys.PasswordVypr, login.Password);
                        // The VyprVPN sign-in and the server list travel as navigation parameters,
                        // and NavigateToTunnelSetup adds the standard keys to this same parameter
                        // set.
                        NavigateToTunnelSetup(Tier2TunnelType.VyprVPNNAS, TunnelSetupViewMode.AddNewTunnel, null, parameters);
                        return;
                    }
                }
                finally
                {
                    IsLoading = false;
                }
                showInvalidCredentials = true;
            }
        }

        private async void EditTunnelCommandExecute(NASEntryModel tunnel)
        {
            if (tunnel == null)
            {
                return;
            }
            // If the metadata is missing or holds a value outside Tier2TunnelType, the type falls
            // back to OtherNAS.
            var tunnelType = tunnel.TunnelMetadata != null && Enum.IsDefined(typeof(Tier2TunnelType), tunnel.TunnelMetadata.tunnelType)
                             ? (Tier2TunnelType)tunnel.TunnelMetadata.tunnelType : Tier2TunnelType.OtherNAS;
            // VyprVPN tunnels do not go to TunnelSetup for editing; only their protocol and
            // reconnect choice can change here.
            if (tunnelType == Tier2TunnelType.VyprVPNNAS)
            {
                await EditVyprVPNTunnel(tunnel);
                return;
            }
            NavigateToTunnelSetup(tunnelType, TunnelSetupViewMode.EditTunnel, tunnel);
        }

        /// <summary>
        /// A VyprVPN tunnel is edited in the protocol dialog: the same protocol saves the reconnect
        /// choice on the tunnel; for another protocol the old tunnel is deleted first (the new one
        /// takes the same name), then created anew with its server, sign-in, reconnect choice and location.
        /// </summary>
        private async Task EditVyprVPNTunnel(NASEntryModel tunnel)
        {
            SelectVyprVPNProtocolViewModel choice = null;
            // The dialog opens in edit mode, preset with the tunnel's current protocol (cast from
            // its VPNType code) and its reconnect flag.
            Container.Resolve<IDialogService>().ShowVyprVPNProtocolSelectionView(callback => choice = (SelectVyprVPNProtocolViewModel)callback,
                true, (VyprVPNProtocol)tunnel.NASEntryProperties.VPNType.Value, tunnel.CanReconnect);
            if (choice == null || choice.SelectedProtocol == null)
            {
                return;
            }

            ResponseModel<NASEntryModel> response = null;
            try
            {
                IsLoading = true;
                var protocol = choice.SelectedProtocol.EnumValue.ToEnum<VyprVPNProtocol>();
                // Compares the chosen protocol's numeric value with the stored VPNType code to
                // decide between editing in place and recreating the tunnel.
                if ((long)protocol == tunnel.NASEntryProperties.VPNType.Value)
                {
                    tunnel.CanReconnect = choice.AutomaticallyReconnect;
                    response = await apiWithSessionHandlingHelper.EditTunnel(tunnel, SessionId, HostAddress);
                }
                else
                {
                    var deleted = await apiWithSessionHandlingHelper.DeleteTunnel(tunnel.NASEntryProperties.VPNType.Value.ToString(), tunnel.Index, SessionId, HostAddress);
                    // If the delete does not succeed, nothing is created and response stays null,
                    // which leads to the error message below. The new tunnel reuses the old one's
                    // server address, password and location metadata, plus the VyprVPN port saved
                    // in the settings when a tunnel was added.
                    if (deleted != null && deleted.ServiceOperationResult == ServiceOperationResult.Success)
                    {
                        // A PPTP tunnel keeps the user name with the "|nan" suffix its creation added.
                        response = await apiWithSessionHandlingHelper.CreateAndConnectVyprVPN(SessionId, HostAddress, tunnel.NASEntryProperties.UserName.Replace("|nan", string.Empty), tunnel.NASEntryProperties.Password,
                            tunnel.IPAddress, DRAVANIXUserSettings.Default.VyprVPNPort.ToString(), protocol == VyprVPNProtocol.PPTP, choice.AutomaticallyReconnect,
                            tunnel.TunnelMetadata.latitude, tunnel.TunnelMetadata.longitude, tunnel.TunnelMetadata.countryCode);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ConnectToNetwork: editing the VyprVPN tunnel failed", ex);
            }
            finally
            {
                IsLoading = false;
            }
            // The error message covers a failed edit, a failed delete, a failed creation and any
            // exception logged above. The lists are then reloaded.
            if (response == null || response.ServiceOperationResult != ServiceOperationResult.Success)
            {
                await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EditTunnel);
            }
            await LoadNetworks();
        }

        private void NavigateToTunnelSetup(Tier2TunnelType tunnelType, TunnelSetupViewMode viewMode, NASEntryModel tunnel, NavigationParameters parameters = null)
        {
            // The SelectedTunnel key is added even when its value is null, as it is for new
            // tunnels; OnNavigatedTo checks for null before using it on return.
            parameters = parameters ?? new NavigationParameters();
            parameters.Add(NavigationParamKeys.Tunnel2Type, tunnelType);
            parameters.Add(NavigationParamKeys.TunnelSetupViewMode, viewMode);
            parameters.Add(NavigationParamKeys.Tier1NASEntry, tier1NASEntry);
            parameters.Add(NavigationParamKeys.SelectedTunnel, tunnel);
            EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.TunnelSetup, ViewNames.ConnectToNetworkView));
            RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.TunnelSetup, UriKind.Relative), NavigationCompleted, parameters);
        }

        private async Task SwitchTunnel(NASEntryModel tunnel, bool enable)
        {
            if (tunnel == null)
            {
                return;
            }

            try
            {
                IsLoading = true;
                // Only enabling shows progress text and an error message. A failed disable shows
                // nothing and is visible only through the reload.
                ProgressText = enable ? Strings.AddNetwork_EnablingTunnelInProgress : string.Empty;
                // The tunnel's VPNType code, sent as a string, together with its Index identifies
                // the tunnel on the NAS.
                string vpnType = tunnel.NASEntryProperties.VPNType.Value.ToString();
                var response = enable
                    ? await apiWithSessionHandlingHelper.EnableTunnel(vpnType, tunnel.Index, SessionId, HostAddress)
                    : await apiWithSessionHandlingHelper.DisableTunnel(vpnType, tunnel.Index, SessionId, HostAddress);
                if (response.ServiceOperationResult != ServiceOperationResult.Success && enable)
                {
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EnableTunnel);
                }
            }
            finally
            {
                IsLoading = false;
            }
            await LoadNetworks();
        }

        private async void DeleteTunnelCommandExecute(NASEntryModel tunnel)
        {
            // The confirmation shows the tunnel's name in the shared remove-dialog text. A
            // declined confirmation or a null tunnel sends nothing.
            if (tunnel == null || !await ShowMessageBoxOnUIThread(string.Format(Strings.remove_nas_dialog_msg, tunnel.Name), MessageBoxTypeOptions.GenericConfirmation))
            {
                return;
            }

            try
            {
                IsLoading = true;
                // The delete result is not inspected; the reload below shows whether the tunnel is
                // gone.
                await apiWithSessionHandlingHelper.DeleteTunnel(tunnel.NASEntryProperties.VPNType.Value.ToString(), tunnel.Index, SessionId, HostAddress);
            }
            finally
            {
                IsLoading = false;
            }
            await LoadNetworks();
        }

        /// <summary>
        /// Asks the dashboard to send the vendor tunnel out through the chosen interface; the
        /// tunnel library confirms with SetOutgoingInterfaceResponse.
        /// </summary>
        private void SwitchInterfaceCommandExecute(Tier1InterfaceModel networkInterface)
        {
            if (networkInterface != null)
            {
                // The name is stored before publishing so that a response arriving right after the
                // publish still finds it.
                pendingInterface = networkInterface.Name;
                // The request carries the interface's NAT value, its name, and true when
                // IsInterface is false.
                EventAggregator.GetEvent<SendSetOutgoingInterfaceRequest>().Publish(
                    new Tuple<string, string, bool>(networkInterface.NAT, networkInterface.Name, !networkInterface.IsInterface));
            }
        }

        private void OnSetOutgoingInterfaceResponse(bool isSet)
        {
            // A false response, or one arriving when no request was made from this view model,
            // leaves CurrentConnectedInterface unchanged.
            if (isSet && pendingInterface != null)
            {
                CurrentConnectedInterface = pendingInterface;
            }
        }
    }
}
