/*
 * Drives the screen that adds or edits a second-tier tunnel through a tier-1 NAS session, using
 * the tier-1 entry passed at navigation and the session ID read from the cache. OnNavigatedTo
 * reads the navigation parameters and then either shows the VyprVPNNAS server list and measures
 * latencies, or fills the dropdowns and the tunnel model. The Selected* dropdown setters write
 * straight into SelectedTunnel.NASEntryProperties, so SelectedTunnel must be set before any
 * selection is made. The create/edit command validates and then takes one of three paths, chosen
 * by VPN type and tunnel type: a direct add or edit API call, an OpenVPN profile downloaded after
 * signing in to the tier-2 NAS (with optional two-step verification), or a user-supplied profile
 * file. With ConnectImmediatelySelected, the tunnel is enabled and, if it is not yet connected,
 * enabled again up to four more times two seconds apart before going back to the connect-network
 * view; OnNavigatedFrom clears the per-visit state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Unity;
using Prism.Commands;
using Prism.Regions;
using Prism.Mvvm;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Core.ResponseModel;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Core.Constants;
using DRAVANIX.Client.Constants;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Cache;
using System.ComponentModel;
using System.Device.Location;
using DRAVANIX.Core.Logger;
using System.Threading.Tasks;
using DRAVANIX.Client.Base;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using DRAVANIX.Core;
using System.Net;
using System.Net.Security;
using DRAVANIX.Client.APIHelper;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Core.ExceptionHandling;
using DRAVANIX.Client.Helpers;
using System.Windows;
using System.Windows.Threading;
using DRAVANIX.Client.Shared.Resources;

namespace DRAVANIX.Client.ViewModels
{
    /// <summary>
    /// Screen for adding or editing a tier-2 tunnel: to another ZENRATEC NAS, to another NAS
    /// through an uploaded OpenVPN profile, or to a VyprVPN server. The tunnel is created through
    /// the tier-1 NAS session stored in the cache.
    /// </summary>
    public class TunnelSetupViewModel : ViewModelBase, IDataErrorInfo
    {
        private ISavedNASEntryManager savedNASManager;
        private ITier2Manager tier2Manager;
        private IDashboardManager dashboardManager;
        /// <summary>
        /// Wraps the tier-1 API calls used here (add, edit, enable, OpenVPN upload and VyprVPN
        /// create); each of those calls is given the tier-1 session ID read from the cache and the
        /// tier-1 NAS URL.
        /// </summary>
        private IApiWithSessionHandlingHelper iApiWithSessionHandlingHelper;

        /// <summary>
        /// Used by ReFetchStatusOnConnection. Its loop runs while the counter is 0 through 3, so it
        /// makes up to 4 extra EnableTunnel calls, not 3.
        /// </summary>
        const int MAXRETRYCOUNTONCONNECTION = 3;
        /// <summary>
        /// Delay in milliseconds before each retry in ReFetchStatusOnConnection; four retries add
        /// up to 8 seconds of waiting before the API time is counted.
        /// </summary>
        const int WAITINTERVAL = 2000; //two seconds irrespective of the connection which the user has

        /// <summary>
        /// Taken relative to AppDomain.CurrentDomain.BaseDirectory. The downloaded profile is
        /// written here and may be edited in place before upload, so each download overwrites the
        /// last one.
        /// </summary>
        private const string ZENRATEC_OPENVPN_FILE_NAME = @"Resources\OpenVPN_ZENRATEC.ovpn";
        /// <summary>
        /// Matches addresses that start with 127., 10., 172.16. through 172.31. or 192.168.; for
        /// example, a prefix of 172.20. matches while 172.32. does not. Only the start of the
        /// string is tested.
        /// </summary>
        private const string PRIVATEIP_REGEX = @"(^127\.)|(^10\.)|(^172\.1[6-9]\.)|(^172\.2[0-9]\.)|(^172\.3[0-1]\.)|(^192\.168\.)";
        /// <summary>
        /// Token in a user-supplied OpenVPN profile that ReplaceNonZENRATECOpenVPNFileWithIPAddress
        /// replaces with the entered tier-2 address.
        /// </summary>
        private const string NONQNAP_IPADDRESS_PLACEHOLDER = "YOUR_SERVER_IP";
        /// <summary>
        /// Plain-text password bound to the view. It is Base64-encoded into
        /// NASEntryProperties.Password only when a tunnel is created or edited, and it is decoded
        /// from there when an existing tunnel is opened.
        /// </summary>
        string password = string.Empty;
        /// <summary>
        /// Path of the profile chosen for an OtherNAS OpenVPN tunnel; the file at this path is
        /// rewritten in place before it is uploaded.
        /// </summary>
        string nonQNAPOVPNFilePath = string.Empty;

        private NASEntryModel selectedTunnel;
        /// <summary>
        /// Tier-1 NAS that the tunnel is created on. Its URL is the target of every tier-1 call
        /// here, and its IPAddress is compared with the tier-2 address before submit.
        /// </summary>
        private NASEntryModel tier1NASEntry;
        private string title;
        private string profileNameText;
        private string ipAddressText;

        /// <summary>
        /// Set from the navigation parameters. It decides add versus edit throughout, including the
        /// IsNewTunnelAdded flag sent back when navigating away.
        /// </summary>
        private Constants.TunnelSetupViewMode viewMode;
        /// <summary>
        /// Tunnel kind passed at navigation; the code checks QNAPNAS, OtherNAS and VyprVPNNAS. It
        /// decides which dropdown entries are offered, which form flags change when a VPN type is
        /// picked, and which creation path runs.
        /// </summary>
        private Constants.Tier2TunnelType tunnelType;
        private NASEnumDisplayEntity selectedVPNType;
        private NASEnumDisplayEntity selectedAuthType;
        private NASEnumDisplayEntity selectedPPTPEncType;
        private ObservableCollection<NASEnumDisplayEntity> vpnTypes;
        private ObservableCollection<NASEnumDisplayEntity> authTypes;
        private ObservableCollection<NASEnumDisplayEntity> pptpEncTypes;
        private ObservableCollection<UserCountryModel> vyprVPNServers;

        private bool isPasswordBoxVisible;
        private bool isPasswordTextBoxVisible;
        /// <summary>
        /// Form visibility flags. UpdateUIComponentsForQNAPNAS or UpdateUIComponentsForNonQNAPNAS
        /// sets them together each time a VPN type is selected.
        /// </summary>
        private bool isEditable, isL2TPSelected, isZENRATECSelected, isQBeltSelected, isOpenVPNForNonQNAPNASSelected;
        private bool areAdvancedOptionsShown;
        private bool connectImmediatelySelected;
        /// <summary>
        /// Set when the create/edit command finds a validation failure, and cleared when validation
        /// passes or a new visit starts.
        /// </summary>
        private bool isValidationUnSuccessful;
        private bool isViewInAddMode;
        private bool isVyprVPNSelected;

        /// <summary>
        /// Server picked from the list. A fastest-server pick is replaced here by the result of
        /// FetchFastestServer before the tunnel is created.
        /// </summary>
        private UserCountryModel selectedVPNServer;
        /// <summary>
        /// Credentials passed at navigation for the VyprVPNNAS type; they are sent unchanged to
        /// CreateAndConnectVyprVPN.
        /// </summary>
        private string userNameVypr;
        private string passwordVypr;
        /// <summary>
        /// Each visit starts with this set to true. It is cleared only when an existing OpenVPN
        /// tunnel is opened for editing.
        /// </summary>
        private bool canEditIPAddress;

        /// <summary>
        /// Created on first read so bindings never see null. UpdateViewForAddVyprVPNTunnel replaces
        /// the whole collection on each visit.
        /// </summary>
        public ObservableCollection<UserCountryModel> VyprVPNServers
        {
            get
            {
                if (vyprVPNServers == null)
                {
                    vyprVPNServers = new ObservableCollection<UserCountryModel>();
                }
                return vyprVPNServers;
            }
            set
            {
                SetProperty<ObservableCollection<UserCountryModel>>(ref vyprVPNServers, value, "VyprVPNServers");
            }
        }

        public bool IsVyprVPNSelected
        {
            get
            {
                return isVyprVPNSelected;
            }
            set
            {
                SetProperty<bool>(ref isVyprVPNSelected, value, "IsVyprVPNSelected");
            }
        }

        /// <summary>
        /// Model that the form edits. Several setters here write into its NASEntryProperties, so it
        /// must be assigned before any dropdown selection is made; OnNavigatedFrom sets it back to
        /// null.
        /// </summary>
        public NASEntryModel SelectedTunnel
        {
            get
            {
                return selectedTunnel;
            }
            set
            {
                SetProperty(ref selectedTunnel, value, "SelectedTunnel");
            }
        }

        /// <summary>
        /// True only for the QNAPNAS tunnel type, computed from tunnelType each time it is read.
        /// </summary>
        public bool IsZENRATECTunnel
        {
            get
            {
                return tunnelType == Constants.Tier2TunnelType.QNAPNAS;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                SetProperty(ref title, value, "Title");
            }
        }

        public string ProfileNameText
        {
            get
            {
                return profileNameText;
            }
            set
            {
                SetProperty(ref profileNameText, value, "ProfileNameText");
            }
        }

        public string IPAddressText
        {
            get
            {
                return ipAddressText;
            }
            set
            {
                SetProperty(ref ipAddressText, value, "IPAddressText");
            }
        }

        public string NonQNAPOVPNFilePath
        {
            get
            {
                return nonQNAPOVPNFilePath;
            }
            set
            {
                SetProperty(ref nonQNAPOVPNFilePath, value, "NonQNAPOVPNFilePath");
            }
        }

        /// <summary>
        /// Filled by InitializeDropdowns; QBelt_Client is left out for OtherNAS tunnels.
        /// </summary>
        public ObservableCollection<NASEnumDisplayEntity> VPNTypes
        {
            get
            {
                if (vpnTypes == null)
                {
                    vpnTypes = new ObservableCollection<NASEnumDisplayEntity>();
                }
                return vpnTypes;
            }
            set
            {
                SetProperty<ObservableCollection<NASEnumDisplayEntity>>(ref vpnTypes, value, "VPNTypes");
            }
        }

        /// <summary>
        /// Filled by InitializeDropdowns; MSCHAP and CHAP are left out for QNAPNAS tunnels.
        /// </summary>
        public ObservableCollection<NASEnumDisplayEntity> AuthTypes
        {
            get
            {
                if (authTypes == null)
                {
                    authTypes = new ObservableCollection<NASEnumDisplayEntity>();
                }
                return authTypes;
            }
            set
            {
                SetProperty<ObservableCollection<NASEnumDisplayEntity>>(ref authTypes, value, "AuthTypes");
            }
        }

        /// <summary>
        /// Filled first with every encryption option, then rebuilt by the SelectedAuthType setter
        /// whenever an authentication type is chosen.
        /// </summary>
        public ObservableCollection<NASEnumDisplayEntity> PPTPEncTypes
        {
            get
            {
                if (pptpEncTypes == null)
                {
                    pptpEncTypes = new ObservableCollection<NASEnumDisplayEntity>();
                }
                return pptpEncTypes;
            }
            set
            {
                SetProperty<ObservableCollection<NASEnumDisplayEntity>>(ref pptpEncTypes, value, "PPTPEncTypes");
            }
        }

        public NASEnumDisplayEntity SelectedVPNType
        {
            get
            {
                return selectedVPNType;
            }
            set
            {
                // A null value is ignored, so clearing the selection never changes the model's VPN
                // type or the form flags.
                if (value != null)
                {
                    SetProperty<NASEnumDisplayEntity>(ref selectedVPNType, value, "SelectedVPNType");

                    // Only QNAPNAS and OtherNAS adjust the form flags; the VyprVPNNAS path never
                    // fills this dropdown.
                    if (tunnelType == Constants.Tier2TunnelType.QNAPNAS)
                        UpdateUIComponentsForQNAPNAS(value.EnumValue);
                    else if (tunnelType == Constants.Tier2TunnelType.OtherNAS)
                        UpdateUIComponentsForNonQNAPNAS(value.EnumValue);

                    // The string EnumValue, for example "L2TP_IPSecClient", is parsed back to
                    // NASAPIConfigType and stored in the model as its numeric value.
                    var selectedVPN = value.EnumValue.ToEnum<NASAPIConfigType>();
                    SelectedTunnel.NASEntryProperties.VPNType = (long)selectedVPN;
                }
            }
        }

        public NASEnumDisplayEntity SelectedAuthType
        {
            get
            {
                return selectedAuthType;
            }
            set
            {
                // Null is ignored, as in SelectedVPNType, so the model keeps its last
                // authentication value.
                if (value != null)
                {
                    SetProperty<NASEnumDisplayEntity>(ref selectedAuthType, value, "SelectedAuthType");
                    // Authentication is written to the model at once, before the encryption list
                    // is rebuilt below.
                    SelectedTunnel.NASEntryProperties.Authentication = (long)value.EnumValue.ToEnum<NASAPIAuthResponseType>();

                    // The allowed encryption values depend on the authentication type. The list is
                    // therefore rebuilt on every change and its first entry is selected, which
                    // writes Encryption through the SelectedPPTPEncType setter.
                    PPTPEncTypes.Clear();

                    // PAP allows only None; for example, choosing PAP leaves a single entry and
                    // sets the model's Encryption to None.
                    if (value.EnumValue.ToEnum<NASAPIAuthResponseType>() == NASAPIAuthResponseType.PAP)
                    {
                        PPTPEncTypes.Add(new NASEnumDisplayEntity
                        {
                            EnumDescription = NASAPIEncResponseTypePPTP.None.GetDescription(),
                            EnumValue = NASAPIEncResponseTypePPTP.None.ToString(),
                        });
                        SelectedPPTPEncType = PPTPEncTypes.First();
                    }
                    else
                    {
                        // Every other authentication type offers all encryption values except
                        // None, in the order EnumsHelper returns them, and the first of those
                        // becomes the selection.
                        foreach (var pptpEncType in EnumsHelper.GetEnumAndDescriptionValues(typeof(NASAPIEncResponseTypePPTP)))
                        {
                            if (pptpEncType.Key == NASAPIEncResponseTypePPTP.None.ToString())
                                continue;

                            PPTPEncTypes.Add(new NASEnumDisplayEntity
                            {
                                EnumDescription = pptpEncType.Value,
                                EnumValue = pptpEncType.Key
                            });
                        }
                        SelectedPPTPEncType = PPTPEncTypes.First();
                    }
                }
            }
        }

        public NASEnumDisplayEntity SelectedPPTPEncType
        {
            get
            {
                return selectedPPTPEncType;
            }
            set
            {
                // Null is ignored; any other value is stored in the model as the numeric
                // NASAPIEncResponseTypePPTP value.
                if (value != null)
                {
                    SetProperty<NASEnumDisplayEntity>(ref selectedPPTPEncType, value, "SelectedPPTPEncType");
                    SelectedTunnel.NASEntryProperties.Encryption = (long)value.EnumValue.ToEnum<NASAPIEncResponseTypePPTP>();
                }
            }
        }

        /// <summary>
        /// Checked by the indexer at the end of the class: an empty value records
        /// Strings.Password_Empty in ValidationErrors, which blocks the create/edit command.
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                SetProperty<string>(ref password, value, "Password");
            }
        }

        public bool IsPasswordBoxVisible
        {
            get
            {
                return isPasswordBoxVisible;
            }
            set
            {
                SetProperty<bool>(ref isPasswordBoxVisible, value, "IsPasswordBoxVisible");
            }
        }

        public bool IsPasswordTextBoxVisible
        {
            get
            {
                return isPasswordTextBoxVisible;
            }
            set
            {
                SetProperty<bool>(ref isPasswordTextBoxVisible, value, "IsPasswordTextBoxVisible");
            }
        }

        /// <summary>
        /// False after an existing tunnel's stored password is loaded. The first key or mouse press
        /// in the password box then clears the field and sets this back to true.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return isEditable;
            }
            set
            {
                SetProperty<bool>(ref isEditable, value, "IsEditable");
            }
        }

        public bool IsL2TPSelected
        {
            get
            {
                return isL2TPSelected;
            }
            set
            {
                SetProperty<bool>(ref isL2TPSelected, value, "IsL2TPSelected");
            }
        }

        public bool IsZENRATECSelected
        {
            get
            {
                return isZENRATECSelected;
            }
            set
            {
                SetProperty<bool>(ref isZENRATECSelected, value, "IsZENRATECSelected");
            }
        }

        public bool IsQBeltSelected
        {
            get
            {
                return isQBeltSelected;
            }
            set
            {
                SetProperty<bool>(ref isQBeltSelected, value, "IsQBeltSelected");
            }
        }

        public bool IsOpenVPNForNonQNAPNASSelected
        {
            get
            {
                return isOpenVPNForNonQNAPNASSelected;
            }
            set
            {
                SetProperty<bool>(ref isOpenVPNForNonQNAPNASSelected, value, "IsOpenVPNForNonQNAPNASSelected");
            }
        }

        public bool AreAdvancedOptionsShown
        {
            get
            {
                return areAdvancedOptionsShown;
            }
            set
            {
                SetProperty<bool>(ref areAdvancedOptionsShown, value, "AreAdvancedOptionsShown");
            }
        }

        /// <summary>
        /// When true, the add, edit and OpenVPN upload paths end by enabling the new tunnel instead
        /// of navigating back at once.
        /// </summary>
        public bool ConnectImmediatelySelected
        {
            get
            {
                return connectImmediatelySelected;
            }
            set
            {
                SetProperty<bool>(ref connectImmediatelySelected, value, "ConnectImmediatelySelected");
            }
        }

        public bool IsValidationUnSuccessful
        {
            get
            {
                return isValidationUnSuccessful;
            }
            set
            {
                SetProperty<bool>(ref isValidationUnSuccessful, value, "IsValidationUnSuccessful");
            }
        }

        /// <summary>
        /// Set only in InitializeUIControls, so the VyprVPNNAS path leaves it at its previous
        /// value.
        /// </summary>
        public bool IsViewInAddMode
        {
            get
            {
                return isViewInAddMode;
            }
            set
            {
                SetProperty<bool>(ref isViewInAddMode, value, "IsViewInAddMode");
            }
        }

        /// <summary>
        /// Turned off in InitializeDropdownSelectedValues for an existing OpenVPN tunnel;
        /// OnNavigatedTo turns it back on for every visit.
        /// </summary>
        public bool CanEditIPAddress
        {
            get
            {
                return canEditIPAddress;
            }
            set
            {
                SetProperty<bool>(ref canEditIPAddress, value, "CanEditIPAddress");
            }
        }

        public bool IsDomainNameEnteredInIPAddress
        {
            get
            {
                // Only ZENRATEC tunnels report a domain name here. The getter reads selectedTunnel
                // directly, so it needs a tunnel to be set.
                return tunnelType == Constants.Tier2TunnelType.QNAPNAS && selectedTunnel.IsDomainNameEnteredInIPAddress;
            }
        }

        /// <summary>
        /// Runs CreateEditTunnelCommandExecute, which validates and then adds or edits according to
        /// viewMode.
        /// </summary>
        public ICommand CreateEditTunnelCommand
        {
            get;
            set;
        }

        public ICommand CancelCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Takes the server picked from the list as its parameter; anything that is not a
        /// UserCountryModel is ignored.
        /// </summary>
        public ICommand SelectVyprVPNServerCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Sends a placeholder server flagged IsFastestServer through the same path as a server
        /// picked from the list.
        /// </summary>
        public ICommand FastestServerSelectedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Both password commands run the same logic, so typing or clicking unlocks the field in
        /// the same way.
        /// </summary>
        public ICommand PasswordKeyDownCommand { get; private set; }
        public ICommand PasswordMouseDownCommand { get; private set; }

        /// <summary>
        /// Stores the injected managers and creates the commands the view binds to. The logger and
        /// cache go to ViewModelBase and are read here through Logger and Cache.
        /// </summary>
        public TunnelSetupViewModel(ILogger logger,
                                    ISavedNASEntryManager savedNASManager,
                                    ITier2Manager tier2Manager,
                                    IDashboardManager dashboardManager, ICache cache,
                                    IApiWithSessionHandlingHelper iApiWithSessionHandlingHelper) : base(logger, cache)
        {
            this.savedNASManager = savedNASManager;
            this.tier2Manager = tier2Manager;
            this.dashboardManager = dashboardManager;
            this.iApiWithSessionHandlingHelper = iApiWithSessionHandlingHelper;
            CreateEditTunnelCommand = new DelegateCommand(CreateEditTunnelCommandExecute);
            CancelCommand = new DelegateCommand(CancelCommandExecute);
            FastestServerSelectedCommand = new DelegateCommand(FastestServerSelectedCommandExecute);
            SelectVyprVPNServerCommand = new DelegateCommand<object>(SelectVyprVPNServerCommandExecute);
            PasswordKeyDownCommand = new DelegateCommand(PasswordKeyDownCommandExecute);
            PasswordMouseDownCommand = new DelegateCommand(PasswordMouseDownCommandExecute);
        }

        /// <summary>
        /// The placeholder has only IsFastestServer and a display name.
        /// SelectVyprVPNServerCommandExecute swaps it for a real server before any of its address
        /// or coordinates are read.
        /// </summary>
        private void FastestServerSelectedCommandExecute()
        {
            var fastestServer = new UserCountryModel()
            {
                IsFastestServer = true,
                CountryName = Strings.VyprVPN_FastestServer
            };

            SelectVyprVPNServerCommandExecute(fastestServer);
        }

        public async override void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                IsLoading = true;
                // Defaults for every visit. Editing an OpenVPN tunnel or loading a stored password
                // later turns CanEditIPAddress or IsEditable off.
                CanEditIPAddress = true;
                this.IsEditable = true;
                this.IsPasswordBoxVisible = true;
                this.IsPasswordTextBoxVisible = false;
                ProgressText = Strings.AddTunnel_FetchingTunnelDetails;
                UpdateViewStack(string.Empty);
                IsValidationUnSuccessful = false;            

                var parameters = navigationContext.Parameters;

                // Keys not listed are skipped. Nothing is built until the loop ends, so the order
                // of the keys does not matter.
                foreach (var keyValue in navigationContext.Parameters)
                {
                    switch (keyValue.Key)
                    {
                        case "Tunnel2Type":
                            tunnelType = (Constants.Tier2TunnelType)keyValue.Value;
                            break;

                        case "TunnelSetupViewMode":
                            viewMode = (Constants.TunnelSetupViewMode)keyValue.Value;
                            break;

                        case "Tier1NASEntry":
                            tier1NASEntry = (NASEntryModel)keyValue.Value;
                            break;

                        case "SelectedTunnel":
                            SelectedTunnel = (NASEntryModel)keyValue.Value;
                            break;
                    }
                }

                // The VyprVPNNAS type needs credentials and a server list from the caller, and it
                // skips the dropdowns and the tunnel model entirely.
                if (tunnelType == Constants.Tier2TunnelType.VyprVPNNAS)
                {
                    userNameVypr = (string)navigationContext.Parameters["UserNameVypr"];
                    passwordVypr = (string)navigationContext.Parameters["PasswordVypr"];

                    UpdateViewForAddVyprVPNTunnel((List<UserCountryModel>)navigationContext.Parameters
                        .FirstOrDefault(param => param.Key == "VyprVPNServers").Value);
                }
                else
                {
                    // InitializeUIControls must run first, because it fills the lists that
                    // InitializeTunnelValues picks its selections from.
                    InitializeUIControls();
                    InitializeTunnelValues();
                }
            }
            finally
            {
                IsLoading = false;
                ProgressText = string.Empty;
            }
            // Runs after the finally block, so the loading state is already cleared. The
            // domain-name flag is reset on each visit, and its later changes are relayed so the
            // IsDomainNameEnteredInIPAddress binding updates.
            if (selectedTunnel != null)
            {
                selectedTunnel.IsDomainNameEnteredInIPAddress = false;
                selectedTunnel.PropertyChanged += selectedTunnel_PropertyChanged;
            }
            
        }

        /// <summary>
        /// Relays only the domain-name flag; other property changes on the tunnel model are not
        /// forwarded.
        /// </summary>
        protected void selectedTunnel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDomainNameEnteredInIPAddress")
                this.RaisePropertyChanged("IsDomainNameEnteredInIPAddress");
        }

        /// <summary>
        /// Clears the per-visit state so the next OnNavigatedTo starts with empty lists, an empty
        /// password and a null tunnel.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (IsVyprVPNSelected)
                IsVyprVPNSelected = false;

            Password = string.Empty;
            NonQNAPOVPNFilePath = string.Empty;
            SelectedTunnel = null;
            // The backing fields are cleared directly because the Selected* setters ignore null.
            selectedAuthType = null;
            selectedPPTPEncType = null;
            selectedVPNType = null;
            // The lists are cleared rather than replaced, so the same collections stay bound and
            // InitializeDropdowns appends into empty ones next time.
            vpnTypes.Clear();
            authTypes.Clear();
            pptpEncTypes.Clear();

            base.OnNavigatedFrom(navigationContext);
        }

        /// <summary>
        /// After a stored password has been loaded (IsEditable false), the first key press throws
        /// it away instead of letting the user edit the decoded text; later key presses do nothing
        /// here.
        /// </summary>
        private void PasswordKeyDownCommandExecute()
        {
            if (!(this.IsEditable))
            {
                this.Password = string.Empty;
                this.IsEditable = true;
            }
        }

        /// <summary>
        /// Same behaviour as PasswordKeyDownCommandExecute, triggered by a mouse press.
        /// </summary>
        private void PasswordMouseDownCommandExecute()
        {
            if (!(this.IsEditable))
            {
                this.Password = string.Empty;
                this.IsEditable = true;
            }
        }

        /// <summary>
        /// Goes back without a tunnel, so the connect view receives a null SelectedTunnel.
        /// </summary>
        private void CancelCommandExecute()
        {
            NavigateBacktoConnectNetworkView(null);
        }

        /// <summary>
        /// Handles submit. It rejects a tier-2 address equal to the tier-1 address, validates, and
        /// then creates or edits according to viewMode; an exception from any path is logged and
        /// turned into the add or edit error message, and the loading state is always reset.
        /// </summary>
        private async void CreateEditTunnelCommandExecute()
        {
            try
            {
                // A tier-2 NAS must not use the same IP address as the tier-1 NAS it tunnels from.
                // The check applies only to ZENRATEC tunnels and runs before any validation.
                if ((tunnelType == Constants.Tier2TunnelType.QNAPNAS) && (this.SelectedTunnel.IPAddress == tier1NASEntry.IPAddress))
                {
                    ShowMessageBoxOnUIThread(Strings.Tier2IP_SameAs_Tier1IP_Error,
                                             Constants.MessageBoxTypeOptions.GenericMessage, "Error");
                    return;
                }

                // All three checks must pass: the model's own rules, its properties' rules, and an
                // empty ValidationErrors, which the indexer fills when Password is empty.
                bool isValidationSuccessful = SelectedTunnel.IsValidationSuccessful()
                                              && SelectedTunnel.NASEntryProperties.IsValidationSuccessful()
                                              && !ValidationErrors.Any();
                if (isValidationSuccessful)
                {
                    IsValidationUnSuccessful = false;
                    // Loading starts only after validation passes, so a failed form never shows
                    // progress; the finally block below ends it on every exit.
                    IsLoading = true;

                    if (viewMode == Constants.TunnelSetupViewMode.AddNewTunnel)
                        await CreateNewTunnel();
                    else
                        await EditExistingTunnel();
                }
                else
                {
                    IsValidationUnSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in processing response from API of adding/modifying tunnel: " + SelectedTunnel.Name, ex);

                if (viewMode == Constants.TunnelSetupViewMode.AddNewTunnel)
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel,
                                                Constants.MessageBoxTypeOptions.GenericMessage);
                else
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EditTunnel,
                                                Constants.MessageBoxTypeOptions.GenericMessage);
            }
            finally
            {
                IsLoading = false;
                ProgressText = string.Empty;
            }
        }

        /// <summary>
        /// Shows the server list and starts measuring latencies. FetchLatencyForVyprVPNServers is
        /// not awaited, so the list appears first and each latency fills in as its call completes.
        /// </summary>
        private void UpdateViewForAddVyprVPNTunnel(List<UserCountryModel> vyprVPNServers)
        {
            IsVyprVPNSelected = true;
            VyprVPNServers = new ObservableCollection<UserCountryModel>();
            VyprVPNServers.AddRange(vyprVPNServers);

            FetchLatencyForVyprVPNServers();
        }

        /// <summary>
        /// After a server is picked, asks for a protocol in a dialog and then creates and connects
        /// the tunnel in one call through the tier-1 session.
        /// </summary>
        private async void SelectVyprVPNServerCommandExecute(object parameter)
        {
            if (parameter != null && parameter is UserCountryModel)
            {
                selectedVPNServer = parameter as UserCountryModel;
                // The fastest-server placeholder is replaced by the nearest server outside the
                // user's own country.
                if (selectedVPNServer.IsFastestServer)
                {
                    selectedVPNServer = FetchFastestServer();
                }
                // Both keep these defaults if the dialog's callback never runs, and a null
                // protocol means nothing is created.
                NASEnumDisplayEntity vpnProtocolType = null;
                bool connectAutomatically = false;
                IDialogService dialogService = this.Container.Resolve<IDialogService>();
                dialogService.ShowVyprVPNProtocolSelectionView((callback) =>
                {
                    SelectVyprVPNProtocolViewModel model = (SelectVyprVPNProtocolViewModel)callback;
                    vpnProtocolType = model.SelectedProtocol;
                    connectAutomatically = model.AutomaticallyReconnect;
                }, false, Constants.VyprVPNProtocol.OpenVPN, false);

                // This check runs right after the dialog call, so it relies on the callback having
                // run by then.
                if (vpnProtocolType != null)
                {
                    try
                    {
                        // Checked before progress is shown, so with no network only the
                        // no-internet message appears.
                        if (!GenericHelper.IsConnectedToNetwork())
                        {
                            await ShowMessageBoxOnUIThread(Strings.NoInternet_ErrorMessage, Constants.MessageBoxTypeOptions.GenericMessage);
                            return;
                        }

                        IsLoading = true;
                        ProgressText = Strings.AddNetwork_AddingTunnelInProgress;

                        // The PPTP flag is true only when the chosen protocol's EnumValue is
                        // "PPTP"; the default OpenVPN sends false. The chosen server's coordinates
                        // and country code are sent with the request.
                        var addNewTunnelResponse = await iApiWithSessionHandlingHelper.CreateAndConnectVyprVPN(
                                                                            Cache.Get(Constants.CacheEntryKeys.SessionIDTier1).ToString(),
                                                                            GenericHelper.GetNASUriWithPortNumber(tier1NASEntry),
                                                                            userNameVypr, passwordVypr, selectedVPNServer.VyprVPNIPAddress,
                                                                            DRAVANIXUserSettings.Default.VyprVPNPort.ToString(),
                                                                            vpnProtocolType.EnumValue.Equals(Constants.VyprVPNProtocol.PPTP.ToString()),
                                                                            connectAutomatically, selectedVPNServer.Latitude.ToString(),
                                                                            selectedVPNServer.Longitude.ToString(), selectedVPNServer.CountryCode);

                        if (addNewTunnelResponse.ServiceOperationResult == ServiceOperationResult.Success)
                        {
                            if (addNewTunnelResponse.Data != null)
                            {
                                // A tunnel that is created but not yet connected is polled by
                                // ReFetchStatusOnConnection, which navigates back in every case; a
                                // connected tunnel navigates back at once.
                                if (addNewTunnelResponse.Data.TunnelStatus != (int)TunnelStatus.Connected)
                                {
                                    await ReFetchStatusOnConnection(addNewTunnelResponse.Data);
                                }
								else
                                {
                                    NavigateBacktoConnectNetworkView(addNewTunnelResponse.Data);
                                }
                                
                            }
                            else
                            {
                                await ShowMessageBoxOnUIThread(string.Format(Strings.AddNetwork_ErrorMessage_AddTunnel, selectedVPNServer.CountryName),
                                                Constants.MessageBoxTypeOptions.ErrorVyprVPNTunnelCreation);
                            }
                        }
                        else
                        {
                            // The session-timeout error code shows no message; every other failure
                            // shows the add error with the server's country name.
                            if (addNewTunnelResponse.ErrorCode != (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
                            {
                                await ShowMessageBoxOnUIThread(string.Format(Strings.AddNetwork_ErrorMessage_AddTunnel, selectedVPNServer.CountryName),
                                                Constants.MessageBoxTypeOptions.ErrorVyprVPNTunnelCreation);
                            }
                        }
                    }
                    catch (ServiceAccessException)
                    {
                        await ShowMessageBoxOnUIThread(string.Format(Strings.AddNetwork_ErrorMessage_AddTunnel, selectedVPNServer.CountryName),
                                                Constants.MessageBoxTypeOptions.ErrorVyprVPNTunnelCreation);
                    }
                    catch (Exception ex)
                    {
                        // Only unexpected exceptions are logged; a ServiceAccessException just
                        // shows the message.
                        Logger.LogError("Error", ex);
                        await ShowMessageBoxOnUIThread(string.Format(Strings.AddNetwork_ErrorMessage_AddTunnel, selectedVPNServer.CountryName),
                                                Constants.MessageBoxTypeOptions.ErrorVyprVPNTunnelCreation);
                    }
                    finally
                    {
                        IsLoading = false;
                        ProgressText = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the server nearest to the user's cached location, using
        /// GeoCoordinate.GetDistanceTo in metres, but skips it when it is in the user's own
        /// country. For example, with servers at 50 km (same country), 400 km and 900 km, the 400
        /// km server is returned.
        /// </summary>
        private UserCountryModel FetchFastestServer()
        {
            // Requires the user's country, with its coordinates, to be in the cache.
            var userCountry = (UserCountryModel)Cache.Get(Constants.CacheEntryKeys.UserCountryInfo);

            var userLocation = new GeoCoordinate((double)userCountry.Latitude, (double)userCountry.Longitude);
            Dictionary<UserCountryModel, double> serverDistances = new Dictionary<UserCountryModel, double>();

            foreach (var vyprVPNserver in VyprVPNServers)
            {
                var vyprVPNlocation = new GeoCoordinate((double)vyprVPNserver.Latitude, (double)vyprVPNserver.Longitude);
                // Each server's distance in metres from the user's location.
                serverDistances.Add(vyprVPNserver, userLocation.GetDistanceTo(vyprVPNlocation));
            }

            var nearestServer = (from nasEntry in serverDistances
                                  orderby nasEntry.Value ascending
                                  select nasEntry).First().Key;

            // Country codes are compared without regard to case. Only the nearest server is
            // checked, so the second nearest is returned even if it is in the same country too.
            if (userCountry.CountryCode.ToLower().Equals(nearestServer.CountryCode.ToLower()))
            {
                nearestServer = (serverDistances.OrderBy(pair => pair.Value)).ElementAt(1).Key;
            }

            return nearestServer;
        }

        /// <summary>
        /// Skips entries flagged IsFastestServer and runs the per-server requests through
        /// ForEachAsync with ProcessorCount * 2 as its first argument, for example 16 on a machine
        /// that reports 8 processors.
        /// </summary>
        private async Task FetchLatencyForVyprVPNServers()
        {
            await VyprVPNServers.Where(vyprVPNserver => !vyprVPNserver.IsFastestServer).ForEachAsync(System.Environment.ProcessorCount * 2,
                (server) => FetchLatencyForVyprVPNServer(server.VyprVPNIPAddress));
        }

        /// <summary>
        /// Asks the tier-1 NAS for the latency to one server, converts it to decimal, and stores it
        /// on the first list entry with that address.
        /// </summary>
        private async Task FetchLatencyForVyprVPNServer(string vyprVPNIPAddress)
        {
            var latencyResponse = await tier2Manager.GetLatencyForVyprVPNServer(GenericHelper.GetNASUriWithPortNumber(tier1NASEntry),
                Cache.Get(Constants.CacheEntryKeys.SessionIDTier1).ToString(), vyprVPNIPAddress);

            VyprVPNServers.FirstOrDefault(server => server.VyprVPNIPAddress == vyprVPNIPAddress).Latency = Convert.ToDecimal(latencyResponse.Data);
        }

        /// <summary>
        /// Chooses the creation path. OpenVPN on QNAPNAS downloads a profile from the tier-2 NAS,
        /// OpenVPN on OtherNAS uploads the user's profile, and every other VPN type uses the
        /// AddNewTunnel API for either tunnel type.
        /// </summary>
        private async Task CreateNewTunnel()
        {
            var selectedVPN = SelectedVPNType.EnumValue.ToEnum<NASAPIConfigType>();

            if (selectedVPN == NASAPIConfigType.OpenVPN_Client)
            {
                if (tunnelType == Constants.Tier2TunnelType.QNAPNAS)
                {
                    await CreateNewZENRATECOpenVPNTunnel();
                }
                else if (tunnelType == Constants.Tier2TunnelType.OtherNAS)
                {
                    // A non-ZENRATEC OpenVPN tunnel cannot be created without a profile file, so
                    // an empty path shows the generic add error.
                    if (!string.IsNullOrEmpty(NonQNAPOVPNFilePath))
                        await CreateNewNonZENRATECOpenVPNTunnel();
                    else
                        await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel,
                                                   Constants.MessageBoxTypeOptions.GenericMessage);
                }
            }
            else
            {
                await CreateNewZENRATECTunel();
            }
        }

        /// <summary>
        /// Fills the model from the selections, adds the tunnel through the tier-1 session, then
        /// either enables it or navigates back with the tunnel the API returned.
        /// </summary>
        private async Task CreateNewZENRATECTunel()
        {
            ProgressText = Strings.AddNetwork_AddingTunnelInProgress;
            // Must run before the API call, because it writes the VPN type, authentication,
            // encryption, encoded password, mask length and metadata into SelectedTunnel.
            await UpdateTunnelModelForSelectedValues();

            var addNewTunnelResponse = await iApiWithSessionHandlingHelper.AddNewTunnel(SelectedTunnel,
                                        Cache.Get(Constants.CacheEntryKeys.SessionIDTier1).ToString(),
                                        GenericHelper.GetNASUriWithPortNumber(tier1NASEntry));

            if (addNewTunnelResponse.ServiceOperationResult == ServiceOperationResult.Success)
            {
                if (addNewTunnelResponse.Data != null)
                {
                    // The tunnel returned by the API is passed on, since EnableTunnel is called
                    // with its VPN type and Index.
                    if (ConnectImmediatelySelected)
                    {
                        ProgressText = Strings.AddNetwork_EnablingTunnelInProgress;
                        await ConnectIfConnectImmediatelySelected(addNewTunnelResponse.Data);
                    }
                    else
                    {
                        NavigateBacktoConnectNetworkView(addNewTunnelResponse.Data);
                    }
                }
                else
                {
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel,
                                                Constants.MessageBoxTypeOptions.GenericMessage);
                }
            }
            else
            {
                // A session timeout shows nothing, a duplicate tunnel gets its own message, and
                // any other error shows the generic add message.
                if (addNewTunnelResponse.ErrorCode != (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
                {
                    if (addNewTunnelResponse.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_DUPLICATE_TUNNELS)
                    {
                        await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel_Duplicate, Constants.MessageBoxTypeOptions.GenericMessage);
                    }
                    else
                    {
                        await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel,
                                                   Constants.MessageBoxTypeOptions.GenericMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the two-step dialog until the tier-2 NAS returns a session or the user stops,
        /// and returns the response that ended the loop.
        /// </summary>
        private async Task<ResponseModel<NASAuthenticationModel>> Do2StepVerification(int lostphone, string securityQuestion, bool noMoreRetry)
        {
            bool isConnect = false;
            bool isRemember = false;
            string sessionID = "";
            bool isAdmin = false;
            ResponseModel<NASAuthenticationModel> ret = null;
            var errorMessage = string.Empty;

            var dialogService = this.Container.Resolve<IDialogService>();

            // isConnect is changed only by the dialog's callback, so the loop condition uses
            // whatever value the callback last set.
            do
            {
                ret = null;
                TwoStepVerificationViewModel Login2SVM = null;

                // The dialog is shown on the UI thread through the application dispatcher, and the
                // awaited BeginInvoke completes once that delegate has run.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    dialogService.Show2StepView((callback) =>
                        {
                            Login2SVM = (TwoStepVerificationViewModel)callback;
                            isConnect = Login2SVM.IsConnectClicked;
                            isRemember = Login2SVM.SaveQtoken;
                        }, GenericHelper.GetNASUriWithPortNumber(SelectedTunnel), SelectedTunnel.NASEntryProperties.UserName,
                        SelectedTunnel.NASEntryProperties.Password, lostphone, securityQuestion, noMoreRetry, false, errorMessage);
                }));

                // Verification uses the tier-2 URL built by GetTier2OpenVPNIP and the Base64
                // password already stored on the model.
                if (isConnect)
                {
                    await dashboardManager
                    .Auth2StepVerify(new AuthenticationRequestEntity()
                    {
                        EnryptedPassword = SelectedTunnel.NASEntryProperties.Password,
                        RemoteIP = GetTier2OpenVPNIP(SelectedTunnel),
                        UserName = SelectedTunnel.NASEntryProperties.UserName,
                        Verify2StepString = Login2SVM.VerificationString,
                        IsSecurityAnswer = Login2SVM.UseSecurityAnswer
                    })
                    .ContinueWith((taskCompletion) =>
                    {
                        if (taskCompletion.IsCompleted)
                        {
                            if (taskCompletion.Result.ServiceOperationResult == ServiceOperationResult.Success)
                            {
                                var authenticateResult = taskCompletion.Result;
                                // AuthenticationPassed is a string flag, and only "1" counts as
                                // success; the session ID it brings ends the loop.
                                if (authenticateResult.Data.AuthenticationPassed == "1")
                                {
                                    sessionID = authenticateResult.Data.SessionId;
                                    isAdmin = authenticateResult.Data.IsAdmin == "1";
                                }
                                else
                                {
                                    int retryCount = 0;
                                    int retryLimit = 0;

                                    // When both counts parse, the next dialog is told whether
                                    // retries are used up; for example, RetryCount "3" with
                                    // RetryLimit "3" sets noMoreRetry to true. If either fails to
                                    // parse, the previous value stays.
                                    if (int.TryParse(authenticateResult.Data.RetryCount, out retryCount) && int.TryParse(authenticateResult.Data.RetryLimit, out retryLimit))
                                    {
                                        noMoreRetry = retryCount >= retryLimit;
                                    }

                                    // The failure text depends on whether a security answer or a
                                    // code was entered, and it is shown in the next dialog.
                                    if (Login2SVM.UseSecurityAnswer)
                                        errorMessage = Strings.TwoStep_Answer_Fail;
                                    else
                                        errorMessage = Strings.TwoStep_Code_Fail;
                                }

                                // ret is cleared at the top of each pass, so only the pass that
                                // ends the loop decides what is returned.
                                ret = authenticateResult;
                            }
                        }
                    });
                }
            } while (string.IsNullOrEmpty(sessionID) & isConnect);

            // A null result is turned into TaskCanceledException. It is not caught in
            // CreateNewZENRATECOpenVPNTunnel, so it reaches the catch in
            // CreateEditTunnelCommandExecute, which logs it and shows the generic add/edit error.
            if (ret == null)
            {
                throw new TaskCanceledException();
            }

            return ret;
        }

        /// <summary>
        /// Downloads the tier-2 NAS's OpenVPN profile with the tier-2 session ID into the fixed
        /// file under the application folder, then uploads it through the tier-1 session. It does
        /// nothing unless the selected VPN type is OpenVPN_Client.
        /// </summary>
        private async Task DownloadAndCreateZENRATECOpenVPNTunnel(string tier2sid)
        {
            var selectedVPN = SelectedVPNType.EnumValue.ToEnum<NASAPIConfigType>();

            if (selectedVPN == NASAPIConfigType.OpenVPN_Client)
            {
                string filePath = AppDomain.CurrentDomain.BaseDirectory + ZENRATEC_OPENVPN_FILE_NAME;
                var oVPNFileDownloadResponse = await dashboardManager.DownloadZENRATECOpenVPNFile(filePath, GetTier2OpenVPNIP(SelectedTunnel), tier2sid);

                // Both the call result and the boolean Data must be true; otherwise the generic
                // add error is shown and nothing is uploaded.
                if ((oVPNFileDownloadResponse.ServiceOperationResult == ServiceOperationResult.Success) && oVPNFileDownloadResponse.Data)
                {
                    await UploadAndCreateNewZENRATECOpenVPNTunnel(filePath);
                }
                else
                {
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel,
                                                   Constants.MessageBoxTypeOptions.GenericMessage);
                }
            }
        }

        /// <summary>
        /// Signs in to the tier-2 NAS directly to get a session for downloading its profile,
        /// handling two-step verification and an HTTPS redirect along the way.
        /// </summary>
        private async Task CreateNewZENRATECOpenVPNTunnel()
        {
            try
            {
                // AuthenticateUser, two-step verification and the later upload all read this
                // encoded value.
                SelectedTunnel.NASEntryProperties.Password = Password.Base64Encode();
                // The port is InternetPortUser, and ssl is 1 when SecureSignIn is true and 0
                // otherwise.
                await SetTunnelMetadata((int)tunnelType, (int)SelectedTunnel.NASEntryProperties.InternetPortUser.Value,
                    Convert.ToInt32(SelectedTunnel.NASEntryProperties.SecureSignIn), SelectedTunnel.IPAddress);

                var authenticateResult = await dashboardManager.AuthenticateUser(new AuthenticationRequestEntity()
                {
                    EnryptedPassword = SelectedTunnel.NASEntryProperties.Password,
                    RemoteIP = GetTier2OpenVPNIP(SelectedTunnel),
                    UserName = SelectedTunnel.NASEntryProperties.UserName,
                }, null, false);

                if (authenticateResult.ServiceOperationResult == ServiceOperationResult.Success)
                {
                    if (authenticateResult.Data.AuthenticationPassed == "1")
                    {
                        //below code downloads the openvpnfile from zenratec
                        string tier2sid = authenticateResult.Data.SessionId;
                        await DownloadAndCreateZENRATECOpenVPNTunnel(tier2sid);
                    }
                    else if (authenticateResult.Data.Need2StepVerification == "1")
                    {
                        // Values that fail to parse become 0; for example, with no RetryCount and
                        // no RetryLimit, 0 >= 0 makes the first dialog report that no retries
                        // remain.
                        int lostPhone; int.TryParse(authenticateResult.Data.LostPhone, out lostPhone);
                        string securityQuestion = authenticateResult.Data.SecurityQuestion;

                        int retryCount; int.TryParse(authenticateResult.Data.RetryCount, out retryCount);
                        int retryLimit; int.TryParse(authenticateResult.Data.RetryLimit, out retryLimit);

                        // Do2StepVerification throws TaskCanceledException instead of returning
                        // null, so this result always has a value.
                        authenticateResult = await Do2StepVerification(lostPhone, securityQuestion, retryCount >= retryLimit);

                        //there is no guarantee that authenticateResult will be set properly, so a check is done
                        if (authenticateResult.ServiceOperationResult == ServiceOperationResult.Success && authenticateResult.Data.AuthenticationPassed == "1")
                        {
                            string tier2sid = authenticateResult.Data.SessionId;
                            await DownloadAndCreateZENRATECOpenVPNTunnel(tier2sid);
                        }
                        else
                        {
                            await ShowMessageBoxOnUIThread(Strings.AddTunnel_InvalidCredentials,
                              Constants.MessageBoxTypeOptions.GenericMessage);
                        }
                    }
                    else
                    {
                        await ShowMessageBoxOnUIThread(Strings.AddTunnel_InvalidCredentials,
                              Constants.MessageBoxTypeOptions.GenericMessage);
                    }
                }
                else
                {
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel,
                                                   Constants.MessageBoxTypeOptions.GenericMessage);
                }
            }
            catch (HttpRequireRedirectExpcetion redirect_ex)
            {
                // A redirect is followed only from plain HTTP to HTTPS, and only after the user
                // agrees. In every other case the attempt ends with no message and the finally
                // block resets the loading state.
                if (!SelectedTunnel.NASEntryProperties.SecureSignIn && redirect_ex.redirectLocation.Scheme == "https")
                {
                    bool confirmationResult = await ShowMessageBoxOnUIThread(Strings.SSL_Error_Redirect,
                                                                      Constants.MessageBoxTypeOptions.GenericConfirmation);

                    if (confirmationResult)
                    {
                        SelectedTunnel.NASEntryProperties.SecureSignIn = true;
                        // Both the sign-in port and the LAN secure port take the redirect's port;
                        // for example, a redirect to port 443 sets both to 443. The whole method
                        // then runs again, re-encoding the same Password.
                        SelectedTunnel.NASEntryProperties.InternetPortUser = (SelectedTunnel.NASEntryProperties.LANSecurePort = redirect_ex.redirectLocation.Port);
                        await CreateNewZENRATECOpenVPNTunnel();
                    }
                }
            }
            finally
            {
                IsLoading = false;
                ProgressText = string.Empty;
            }
        }

        /// <summary>
        /// Unlike the QNAPNAS OpenVPN path, there is no sign-in to the tier-2 device; the user's
        /// own profile file is uploaded.
        /// </summary>
        private async Task CreateNewNonZENRATECOpenVPNTunnel()
        {
            SelectedTunnel.NASEntryProperties.Password = Password.Base64Encode();
            // Non-ZENRATEC tunnels have no sign-in port or SSL setting, so both are recorded as 0.
            await SetTunnelMetadata((int)tunnelType, 0, 0, SelectedTunnel.IPAddress);
            await UploadAndCreateNewNonZENRATECOpenVPNTunnel();
        }

        /// <summary>
        /// Writes the entered address into the user's profile before upload, then enables the
        /// tunnel by the index the upload returns, or navigates back.
        /// </summary>
        private async Task UploadAndCreateNewNonZENRATECOpenVPNTunnel()
        {
            ReplaceNonZENRATECOpenVPNFileWithIPAddress();

            var newTunnelIndexResponse = await iApiWithSessionHandlingHelper.CreateOpenVPNConnection(Cache.Get(Constants.CacheEntryKeys.SessionIDTier1).ToString(),
                                                                                GenericHelper.GetNASUriWithPortNumber(tier1NASEntry), NonQNAPOVPNFilePath, SelectedTunnel);

            // Data is the new tunnel's index, and -1 counts as failure even when the call itself
            // succeeds.
            if (newTunnelIndexResponse.ServiceOperationResult == ServiceOperationResult.Success
                && newTunnelIndexResponse.Data != -1)
            {
                if (ConnectImmediatelySelected)
                {
                    SelectedTunnel.Index = newTunnelIndexResponse.Data.ToString();
                    await ConnectIfConnectImmediatelySelected(SelectedTunnel);
                }
                else
                {
                    // Navigates back with a null tunnel, because this call returns only an index
                    // and not a tunnel model.
                    NavigateBacktoConnectNetworkView(null);
                }
            }
            else
            {
                // Unlike the other paths, every failure here, including a session timeout, shows
                // the add error.
                await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel,
                                                Constants.MessageBoxTypeOptions.GenericMessage);
            }
        }

        /// <summary>
        /// Uploads the downloaded profile, first pointing its remote line at the entered address
        /// when that address is private.
        /// </summary>
        private async Task UploadAndCreateNewZENRATECOpenVPNTunnel(string filePath)
        {
            // For example, an address starting with 192.168. matches and the profile's remote host
            // is replaced with it; any other address leaves the file as it was downloaded.
            if (Regex.Match(SelectedTunnel.IPAddress, PRIVATEIP_REGEX).Success)
            {
                ReplacePublicIPWithPrivateIPInOVPNFile(filePath);
            }

            var newTunnelIndexResponse = await iApiWithSessionHandlingHelper.CreateOpenVPNConnection(Cache.Get(Constants.CacheEntryKeys.SessionIDTier1).ToString(),
                                                                        GenericHelper.GetNASUriWithPortNumber(tier1NASEntry), filePath, SelectedTunnel);

            if (newTunnelIndexResponse.ServiceOperationResult == ServiceOperationResult.Success
                && newTunnelIndexResponse.Data != -1)
            {
                if (ConnectImmediatelySelected)
                {
                    // Same as the non-ZENRATEC path: the index from the upload response is what
                    // EnableTunnel sends.
                    SelectedTunnel.Index = newTunnelIndexResponse.Data.ToString();
                    await ConnectIfConnectImmediatelySelected(SelectedTunnel);
                }
                else
                {
                    NavigateBacktoConnectNetworkView(null);
                }
            }
            else
            {
                if (newTunnelIndexResponse.ErrorCode != (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
                {
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel,
                                                   Constants.MessageBoxTypeOptions.GenericMessage);
                }
            }
        }

        /// <summary>
        /// Replaces every occurrence of the placeholder with the entered address and writes the
        /// result back to the same file, so the file the user chose is itself changed. Without a
        /// placeholder the content is written back unchanged.
        /// </summary>
        private void ReplaceNonZENRATECOpenVPNFileWithIPAddress()
        {
            string contents;

            // The reader is closed before the writer opens, since both use the same path.
            using (StreamReader sr = new StreamReader(NonQNAPOVPNFilePath))
            {
                contents = sr.ReadToEnd();
            }

            contents = contents.Replace(NONQNAP_IPADDRESS_PLACEHOLDER, SelectedTunnel.IPAddress);

            using (StreamWriter sw = new StreamWriter(NonQNAPOVPNFilePath))
            {
                sw.Write(contents);
            }
        }

        /// <summary>
        /// Rewrites the host on the first line that contains the substring "remote" and returns
        /// whether any line was rewritten.
        /// </summary>
        private bool ReplacePublicIPWithPrivateIPInOVPNFile(string filePath)
        {
            bool hasReplaced = false;
            string fileContents, eachLine;
            string fileLineContainingRemoteIP = string.Empty;

            using (StreamReader sr = new StreamReader(filePath))
            {
                fileContents = sr.ReadToEnd();
            }

            // A second reader walks the file line by line to find the line to change, while the
            // first read kept the whole text for the final replace.
            using (StreamReader sr = new StreamReader(filePath))
            {
                while ((eachLine = sr.ReadLine()) != null)
                {
                    if (eachLine.Contains("remote"))
                    {
                        // The host is taken as the second space-separated word, so "remote <host>
                        // 1194" becomes "remote <entered address> 1194"; every occurrence of that
                        // word within the line is replaced.
                        var splittedRemoteWords = eachLine.Split(' ');
                        fileLineContainingRemoteIP = eachLine.Replace(splittedRemoteWords[1], SelectedTunnel.IPAddress);
                        // After the break, eachLine still holds the matched line, which is used
                        // below to find it in the whole text.
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(fileLineContainingRemoteIP))
            {
                // String.Replace changes every identical copy of that line in the file.
                fileContents = fileContents.Replace(eachLine, fileLineContainingRemoteIP);

                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    sw.Write(fileContents);
                }

                hasReplaced = true;
            }

            return hasReplaced;
        }

        private string GetTier2OpenVPNIP(NASEntryModel tunnel)
        {
            return tunnel.NASEntryProperties.SecureSignIn ? string.Format("https://{0}:{1}", tunnel.IPAddress, tunnel.NASEntryProperties.InternetPortUser)
                                                          : string.Format("http://{0}:{1}", tunnel.IPAddress, tunnel.NASEntryProperties.InternetPortUser);
        }

        /// <summary>
        /// Same pattern as CreateNewZENRATECTunel, but it calls EditTunnel and uses the edit
        /// wording in its messages.
        /// </summary>
        private async Task EditExistingTunnel()
        {
            ProgressText = Strings.AddNetwork_EditingTunnelInProgress;
            await UpdateTunnelModelForSelectedValues();

            var editTunnelResponse = await iApiWithSessionHandlingHelper.EditTunnel(SelectedTunnel,
                                            Cache.Get(Constants.CacheEntryKeys.SessionIDTier1).ToString(),
                                            GenericHelper.GetNASUriWithPortNumber(tier1NASEntry));

            if (editTunnelResponse.ServiceOperationResult == ServiceOperationResult.Success)
            {
                if (editTunnelResponse.Data != null)
                {
                    if (ConnectImmediatelySelected)
                    {
                        ProgressText = Strings.AddNetwork_EnablingTunnelInProgress;
                        await ConnectIfConnectImmediatelySelected(editTunnelResponse.Data);
                    }
                    else
                    {
                        NavigateBacktoConnectNetworkView(editTunnelResponse.Data);
                    }
                }
                else
                {
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EditTunnel,
                                                Constants.MessageBoxTypeOptions.GenericMessage);
                }
            }
            else
            {
                if (editTunnelResponse.ErrorCode != (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
                {
                    if (editTunnelResponse.ErrorCode == (int)ErrorCodes.HTTP_ERROR_OK_DUPLICATE_TUNNELS)
                    {
                        await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_AddTunnel_Duplicate, Constants.MessageBoxTypeOptions.GenericMessage);
                    }
                    else
                    {
                        await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EditTunnel,
                                                   Constants.MessageBoxTypeOptions.GenericMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any earlier metadata on SelectedTunnel with a new object, then sets latitude
        /// and longitude from the third and fourth items of the country lookup for the address.
        /// </summary>
        private async Task SetTunnelMetadata(int tunnelType, int port, int ssl, string IPAddress)
        {
            SelectedTunnel.TunnelMetadata = new TunnelMetadataModel();
            SelectedTunnel.TunnelMetadata.port = port;
            SelectedTunnel.TunnelMetadata.ssl = ssl;
            SelectedTunnel.TunnelMetadata.tunnelType = tunnelType;

            var countryInfo = await savedNASManager.GetCountryForNASIPAddress(IPAddress, false);
            SelectedTunnel.TunnelMetadata.latitude = countryInfo.Item3.ToString();
            SelectedTunnel.TunnelMetadata.longitude = countryInfo.Item4.ToString();
        }

        /// <summary>
        /// Copies the dropdown selections and the encoded password into SelectedTunnel and rebuilds
        /// its metadata before an add or edit call.
        /// </summary>
        private async Task UpdateTunnelModelForSelectedValues()
        {
            var selectedVPN = SelectedVPNType.EnumValue.ToEnum<NASAPIConfigType>();

            SelectedTunnel.NASEntryProperties.VPNType = (long)selectedVPN;

            // OpenVPN tunnels keep whatever authentication and encryption they already had, and
            // encryption is copied only for PPTP.
            if (selectedVPN != NASAPIConfigType.OpenVPN_Client)
            {
                if (SelectedAuthType != null)
                    SelectedTunnel.NASEntryProperties.Authentication = (long)SelectedAuthType.EnumValue.ToEnum<NASAPIAuthResponseType>();

                if (selectedVPN == NASAPIConfigType.PPTPClient && SelectedPPTPEncType != null)
                    SelectedTunnel.NASEntryProperties.Encryption = (long)SelectedPPTPEncType.EnumValue.ToEnum<NASAPIEncResponseTypePPTP>();
            }

            SelectedTunnel.NASEntryProperties.Password = Password.Base64Encode();
            // Every tunnel sent through this method gets a mask length of 24.
            SelectedTunnel.MaskLength = 24;

            // Any tunnel type other than these two gets no new metadata.
            switch (tunnelType)
            {
                case Constants.Tier2TunnelType.QNAPNAS:
                    // ZENRATEC tunnels record their port and whether secure sign-in is used (1 or
                    // 0). Other NAS devices always record port 0 and ssl 0.
                    await SetTunnelMetadata((int)tunnelType, (int)SelectedTunnel.NASEntryProperties.InternetPortUser.Value,
                        Convert.ToInt32(SelectedTunnel.NASEntryProperties.SecureSignIn), SelectedTunnel.IPAddress);
                    break;

                case Constants.Tier2TunnelType.OtherNAS:
                    await SetTunnelMetadata((int)tunnelType, 0, 0, SelectedTunnel.IPAddress);
                    break;
            }
        }

        /// <summary>
        /// Enables the given tunnel by its VPN type and Index through the tier-1 session, and hands
        /// a tunnel that comes back not yet connected to ReFetchStatusOnConnection.
        /// </summary>
        private async Task ConnectIfConnectImmediatelySelected(NASEntryModel tunnel)
        {
            // VPNType must have a value, because reading .Value on an empty nullable throws.
            var enableTunnelResponse = await iApiWithSessionHandlingHelper.EnableTunnel(tunnel.NASEntryProperties.VPNType.Value.ToString(),
                                        tunnel.Index, Cache.Get(Constants.CacheEntryKeys.SessionIDTier1).ToString(),
                                        GenericHelper.GetNASUriWithPortNumber(tier1NASEntry));

            if (enableTunnelResponse.ServiceOperationResult == ServiceOperationResult.Success)
            {
                if (enableTunnelResponse.Data != null)
                {
                    if(enableTunnelResponse.Data.TunnelStatus != (int)TunnelStatus.Connected)
                    {
                        await ReFetchStatusOnConnection(enableTunnelResponse.Data);
                    }
					else
                    {
                        NavigateBacktoConnectNetworkView(tunnel);
                    }                    
                }
                else
                {
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EnableTunnel,
                                                Constants.MessageBoxTypeOptions.GenericMessage);
                }
            }
            else
            {
                // As elsewhere, the session-timeout code shows no message.
                if (enableTunnelResponse.ErrorCode != (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
                {
                    await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EnableTunnel,
                                                   Constants.MessageBoxTypeOptions.GenericMessage);
                }
            }
        }

        /// <summary>
        /// Calls EnableTunnel again every WAITINTERVAL until the tunnel reports Connected, up to
        /// MAXRETRYCOUNTONCONNECTION + 1 times, then navigates back with the latest tunnel in every
        /// case.
        /// </summary>
        private async Task ReFetchStatusOnConnection(NASEntryModel tunnel)
        {
            //This code runs while added tunnel is not connected

            int index = 0;
            bool isConnectedSuccessfully = false;

            // index runs through 0, 1, 2 and 3, so four calls are made; the first comes after 2
            // seconds and the last after about 8.
            while (index <= MAXRETRYCOUNTONCONNECTION)
            {
                // The interval is an awaited delay, so the calling thread stays free while it
                // waits.
                await Task.Delay(WAITINTERVAL);
                index++;

                var enableTunnelResponse = await iApiWithSessionHandlingHelper.EnableTunnel(tunnel.NASEntryProperties.VPNType.Value.ToString(),
                                            tunnel.Index, Cache.Get(Constants.CacheEntryKeys.SessionIDTier1).ToString(),
                                            GenericHelper.GetNASUriWithPortNumber(tier1NASEntry));

                if (enableTunnelResponse.ServiceOperationResult == ServiceOperationResult.Success)
                {
                    // Each successful response replaces the tunnel, so the navigation below
                    // carries the most recent status.
                    tunnel = enableTunnelResponse.Data;

                    if (tunnel.TunnelStatus == (int)TunnelStatus.Connected)
                    {
                        isConnectedSuccessfully = true;
                        break;
                    }
                }
                else
                {
                    // A session-timeout error keeps the loop going; any other error shows the
                    // enable error and stops polling.
                    if (enableTunnelResponse.ErrorCode != (int)ErrorCodes.HTTP_ERROR_OK_SESSION_ID_TIMEOUT)
                    {
                        await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EnableTunnel,
                                                       Constants.MessageBoxTypeOptions.GenericMessage);

                        break;
                    }
                }
            }

            // Reached when the attempts run out or when polling stops on an error; in both cases
            // the enable error is shown.
            if (!isConnectedSuccessfully)
            {
                await ShowMessageBoxOnUIThread(Strings.AddNetwork_ErrorMessage_EnableTunnel,
                                                    Constants.MessageBoxTypeOptions.GenericMessage);
            }

            // Navigation happens whether or not the tunnel connected.
            NavigateBacktoConnectNetworkView(tunnel);
        }

        /// <summary>
        /// Pops the view stack and navigates the main region to the connect-network view, passing
        /// whether this was an add and the tunnel, which may be null.
        /// </summary>
        private void NavigateBacktoConnectNetworkView(NASEntryModel tunnel)
        {
            EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);
            var navigationParameters = new NavigationParameters();
            // True only in add mode; edits always report false.
            navigationParameters.Add("IsNewTunnelAdded", viewMode == Constants.TunnelSetupViewMode.AddNewTunnel);
            navigationParameters.Add("SelectedTunnel", tunnel);
            EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(Constants.ViewNames.ConnectToNetworkView, Constants.ViewNames.Dashboard));
            RegionManager.RequestNavigate(Constants.RegionNames.MainRegion, new Uri(Constants.ViewNames.ConnectToNetworkView, UriKind.Relative), NavigationCompleted, navigationParameters);
        }

        /// <summary>
        /// Sets the form flags for QNAPNAS tunnels. PPTP and L2TP show advanced options, OpenVPN
        /// and QBelt hide them, and QBelt also sets IsL2TPSelected; any other value changes only
        /// the two flags set first.
        /// </summary>
        private void UpdateUIComponentsForQNAPNAS(string enumValue)
        {
            IsOpenVPNForNonQNAPNASSelected = false;
            IsZENRATECSelected = true;

            switch (enumValue.ToEnum<NASAPIConfigType>())
            {
                case NASAPIConfigType.PPTPClient:
                    IsQBeltSelected = false;
                    IsL2TPSelected = false;
                    AreAdvancedOptionsShown = true;
                    break;

                case NASAPIConfigType.L2TP_IPSecClient:
                    IsQBeltSelected = false;
                    IsL2TPSelected = true;
                    AreAdvancedOptionsShown = true;
                    break;

                case NASAPIConfigType.OpenVPN_Client:
                    IsQBeltSelected = false;
                    IsL2TPSelected = false;
                    AreAdvancedOptionsShown = false;
                    break;

                case NASAPIConfigType.QBelt_Client:
                    IsQBeltSelected = true;
                    IsL2TPSelected = true;
                    AreAdvancedOptionsShown = false;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Form flags for OtherNAS tunnels. Only OpenVPN sets IsOpenVPNForNonQNAPNASSelected, and
        /// IsZENRATECSelected and IsQBeltSelected are cleared whatever the value.
        /// </summary>
        private void UpdateUIComponentsForNonQNAPNAS(string enumValue)
        {
            IsZENRATECSelected = false;
            IsQBeltSelected = false;

            switch (enumValue.ToEnum<NASAPIConfigType>())
            {
                case NASAPIConfigType.PPTPClient:
                    IsL2TPSelected = false;
                    IsOpenVPNForNonQNAPNASSelected = false;
                    AreAdvancedOptionsShown = true;
                    break;

                case NASAPIConfigType.L2TP_IPSecClient:
                    IsL2TPSelected = true;
                    IsOpenVPNForNonQNAPNASSelected = false;
                    AreAdvancedOptionsShown = true;
                    break;

                case NASAPIConfigType.OpenVPN_Client:
                    IsL2TPSelected = false;
                    AreAdvancedOptionsShown = false;
                    IsOpenVPNForNonQNAPNASSelected = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the captions from viewMode and tunnelType and fills the dropdowns; it runs only for
        /// the QNAPNAS and OtherNAS types.
        /// </summary>
        private void InitializeUIControls()
        {
            Title = viewMode == Constants.TunnelSetupViewMode.AddNewTunnel ? Strings.AddTunnel_Header_Add : Strings.AddTunnel_Header_Edit;
            ProfileNameText = tunnelType == Constants.Tier2TunnelType.QNAPNAS ? Strings.Tunnel_ZENRATEC_ProfileName : Strings.Tunnel_NonZENRATEC_ProfileName;
            IPAddressText = tunnelType == Constants.Tier2TunnelType.QNAPNAS ? Strings.Tunnel_ZENRATEC_IPAddress : Strings.Tunnel_NonZENRATEC_IPAddress;
            IsViewInAddMode = viewMode == Constants.TunnelSetupViewMode.AddNewTunnel;
            InitializeDropdowns();
        }

        /// <summary>
        /// Appends to the existing lists, so they must be empty first, as OnNavigatedFrom leaves
        /// them. No selection is made here, so no setter touches SelectedTunnel yet.
        /// </summary>
        private void InitializeDropdowns()
        {
            foreach (var vpnType in EnumsHelper.GetEnumAndDescriptionValues(typeof(NASAPIConfigType)))
            {
                // QBelt_Client is offered only for ZENRATEC tunnels.
                if (tunnelType == Constants.Tier2TunnelType.OtherNAS && vpnType.Key == "QBelt_Client")
                    continue;

                VPNTypes.Add(new NASEnumDisplayEntity()
                {
                    EnumDescription = vpnType.Value,
                    EnumValue = vpnType.Key,
                });
            }

            // Authentication options come from GetWithOrder, while the other two lists come from
            // EnumsHelper.
            foreach (var dropDownOption in typeof(NASAPIAuthResponseType).GetWithOrder())
            {
                // ZENRATEC tunnels do not offer MSCHAP or CHAP authentication.
                if (tunnelType == Constants.Tier2TunnelType.QNAPNAS && (dropDownOption.Key == "MSCHAP" || dropDownOption.Key == "CHAP"))
                    continue;

                AuthTypes.Add(new NASEnumDisplayEntity()
                {
                    EnumDescription = dropDownOption.Value,
                    EnumValue = dropDownOption.Key,
                });
            }

            // Every encryption option is listed here, including None, until the first
            // SelectedAuthType change rebuilds the list.
            foreach (var encType in EnumsHelper.GetEnumAndDescriptionValues(typeof(NASAPIEncResponseTypePPTP)))
            {
                PPTPEncTypes.Add(new NASEnumDisplayEntity()
                {
                    EnumDescription = encType.Value,
                    EnumValue = encType.Key
                });
            }
        }

        /// <summary>
        /// In add mode a new model is created first, so the default selections have somewhere to
        /// write. In edit mode the stored password is decoded into the field and locked until the
        /// first key or mouse press.
        /// </summary>
        private void InitializeTunnelValues()
        {
            if (viewMode == Constants.TunnelSetupViewMode.AddNewTunnel)
            {
                SelectedTunnel = new NASEntryModel();
                // Marks the new model as a tier-2 entry and records whether it is of the QNAPNAS
                // type.
                SelectedTunnel.NASEntryProperties.IsAssociatedNASTier2 = true;
                SelectedTunnel.NASEntryProperties.IsTier2NASQNAP = tunnelType == Constants.Tier2TunnelType.QNAPNAS;
                InitializeDropdownsDefaultValues();
            }
            else
            {
                if (!string.IsNullOrEmpty(SelectedTunnel.NASEntryProperties.Password))
                {
                    Password = SelectedTunnel.NASEntryProperties.Password.Base64Decode();
                    this.IsEditable = false;
                }

                InitializeDropdownSelectedValues();
            }
        }

        /// <summary>
        /// Defaults are L2TP_IPSecClient, MSCHAP2 and High, set in that order. MSCHAP2 rebuilds the
        /// encryption list without None, and High is then looked up in the rebuilt list; First
        /// throws if any entry is missing.
        /// </summary>
        private void InitializeDropdownsDefaultValues()
        {
            SelectedVPNType = VPNTypes.First(vpnType => vpnType.EnumValue == NASAPIConfigType.L2TP_IPSecClient.ToString());
            SelectedAuthType = AuthTypes.First(authType => authType.EnumValue == NASAPIAuthResponseType.MSCHAP2.ToString());
            SelectedPPTPEncType = PPTPEncTypes.First(encType => encType.EnumValue == NASAPIEncResponseTypePPTP.High.ToString());
        }

        /// <summary>
        /// Restores the dropdowns from the numeric values stored on an existing tunnel.
        /// </summary>
        private void InitializeDropdownSelectedValues()
        {
            var encryption = SelectedTunnel.NASEntryProperties.Encryption;

            // Stays at the enum's 0 value when the tunnel has no stored VPN type, and then no VPN
            // selection is made.
            var selectedVPN = (NASAPIConfigType)0;

            if (SelectedTunnel.NASEntryProperties.VPNType != null)
            {
                selectedVPN = (NASAPIConfigType)SelectedTunnel.NASEntryProperties.VPNType;
                SelectedVPNType = VPNTypes.First(vpnType => vpnType.EnumValue == selectedVPN.ToString());
            }

            // Authentication is restored first because it rebuilds the encryption list, and the
            // stored encryption is then looked up in that rebuilt list.
            if (selectedVPN != NASAPIConfigType.OpenVPN_Client)
            {
                if (SelectedTunnel.NASEntryProperties.Authentication != null)
                {
                    var selectedAuth = (NASAPIAuthResponseType)SelectedTunnel.NASEntryProperties.Authentication;
                    SelectedAuthType = AuthTypes.First(authType => authType.EnumValue == selectedAuth.ToString());
                }

                if (encryption != null)
                {
                    var selectedEnc = (NASAPIEncResponseTypePPTP)encryption;
                    SelectedPPTPEncType = PPTPEncTypes.First(encType => encType.EnumValue == selectedEnc.ToString());
                }
            }
            else
            {
                // An existing OpenVPN tunnel keeps its address fixed and is marked on the model as
                // being edited.
                IsOpenVPNForNonQNAPNASSelected = false;
                CanEditIPAddress = false;
                SelectedTunnel.NASEntryProperties.IsTier2NASInEditMode = true;
            }
        }

        /// <summary>
        /// Object-level error for IDataErrorInfo; it is always empty, since only the Password
        /// column is checked.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Called by WPF for each bound property, and only Password has a rule. The result also
        /// updates ValidationErrors, which the create/edit command checks, so an error is recorded
        /// there only after the binding has asked for it.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string validationError = string.Empty;

                switch (columnName)
                {
                    case "Password":
                        if (string.IsNullOrEmpty(Password))
                            validationError = Strings.Password_Empty;
                        break;
                }

                // Every other column returns empty, which removes any error stored for it.
                if (validationError != string.Empty)
                {
                    AddOrUpdateValidationErrors(columnName, validationError);
                }
                else if (validationError == string.Empty)
                {
                    RemoveValidationErrorIfExist(columnName);
                }
                return validationError;
            }
        }
    }
}
