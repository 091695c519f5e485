/*
 * Drives the page that adds or edits a saved NAS VPN profile. OnNavigatedTo reads the entry and
 * page mode from the navigation parameters, fills the protocol, authentication and encryption
 * lists, and selects the stored values; the selection setters write each choice back into the
 * entry as a number. The save command runs a server check the first time a new profile is saved:
 * it logs in to the NAS, checks or installs and enables the service package and VPN server, and
 * copies the server's settings into the entry. It then hands over to DoSaveNasEntry, which
 * validates, fills in latency and country, inserts or updates through the manager and navigates
 * away. State shared across these steps is skipAuthCheck, currentSid and oldEntryName, and all
 * three are reset on each navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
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
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.ResponseModel;
using DRAVANIX.Protocol.Core.Constants;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.Common;
using System.Text.RegularExpressions;
using CacheEntryKeys = DRAVANIX.Client.Constants.CacheEntryKeys;
using ExtensionMethods = DRAVANIX.Core.Common.ExtensionMethods;
using RegionNames = DRAVANIX.Client.Constants.RegionNames;
using ViewNames = DRAVANIX.Client.Constants.ViewNames;
using System.IO;
using System.IO.Compression;
using DRAVANIX.Client.Manager;

namespace DRAVANIX.Client.ViewModels
{
	/// <summary>
	/// Acts as the view model and as its own IDataErrorInfo source; the indexer near the end
	/// records Password and OpenVPNFilePath errors through AddOrUpdateValidationErrors, and
	/// DoSaveNasEntry checks IsValidationSuccessful before saving.
	/// </summary>
	public class NASSetupViewModel : ViewModelBase, IDataErrorInfo
	{
		/// <summary>
		/// Set to the most recently constructed instance; the static ShowMessageBox resolves the
		/// dialog service through it, so that method needs at least one instance to exist.
		/// </summary>
		public static NASSetupViewModel pInstance = null;
		#region Properties
		private string password = string.Empty;
		private string backingPassword = string.Empty;

		public string Password
		{
			get { return password; }
			set
			{
				SetProperty(ref password, value);

				// The empty-password text only appears while StaySignedIn is on, so a blank
				// password is accepted when the user is not kept signed in; StaySignedIn's setter
				// recomputes the same expression, so toggling either one updates the text.
				PasswordBoxErrorText = StaySignedIn && string.IsNullOrWhiteSpace(value) ? Strings.Password_Empty : null;
			}
		}

		private string passwordBoxErrorText;
		public string PasswordBoxErrorText
		{
			get { return passwordBoxErrorText; }
			set { SetProperty(ref passwordBoxErrorText, value); }
		}

		private string saveButtonContent;
		public string SaveButtonContent
		{
			get { return saveButtonContent; }
			set { SetProperty(ref saveButtonContent, value); }
		}

		private string cancelButtonContent;
		public string CancelButtonContent
		{
			get { return cancelButtonContent; }
			set { SetProperty(ref cancelButtonContent, value); }
		}

		/// <summary>
		/// Set from navigation parameters; it picks the subtitle, the stored entry type, whether
		/// saving inserts or updates, and which view Cancel and Save return to.
		/// </summary>
		public NASSetupPageMode Mode { get; set; }

		private NASEntryModel selectedNASEntry;
		/// <summary>
		/// Gets/sets SelectedNASEntry
		/// </summary>
		public NASEntryModel SelectedNASEntry
		{
			get { return selectedNASEntry; }
			set
			{
				// Ports are derived only for a non-null entry, so OnNavigatedFrom can clear the
				// entry. While OnNavigatedTo runs, isNavigating is true and the derivation takes
				// its loading branch.
				SetProperty(ref selectedNASEntry, value);

				if (SelectedNASEntry != null)
				{
					SetLANAndInternetPortValues();
				}
			}

		}

		/// <summary>
		/// Gets the SaveSelectedNASEntryCommand
		/// </summary>
		public DelegateCommand SaveSelectedNASEntryCommand { get; private set; }

		/// <summary>
		/// Gets the CancelCommand
		/// </summary>
		public DelegateCommand CancelCommand { get; private set; }

		/// <summary>
		/// Gets the AuthenticationChangedCommand
		/// </summary>
		public DelegateCommand AuthenticationChangedCommand { get; private set; }

		/// <summary>
		/// Runs the same port derivation as assigning SelectedNASEntry, but from a command outside
		/// navigation, so it takes the branch for user changes.
		/// </summary>
		public DelegateCommand SetLANAndInternetPortValuesCommand { get; private set; }

		private bool isValidationUnSuccessful;
		/// <summary>
		/// Gets or sets a value indicating whether IsValidationUnSuccessful
		/// </summary>
		public bool IsValidationUnSuccessful
		{
			get { return isValidationUnSuccessful; }
			set { SetProperty(ref isValidationUnSuccessful, value); }
		}

		/// <summary>
		/// True only while OnNavigatedTo applies parameters; SetLANAndInternetPortValues and
		/// AuthenticationChangedCommandExecute read it so that loading keeps stored values instead
		/// of replacing them.
		/// </summary>
		private bool isNavigating;
		/// <summary>
		/// Set when the page is left and SelectedNASEntry has been cleared;
		/// AuthenticationChangedCommandExecute returns early while it is set, and OnNavigatedTo
		/// clears it again.
		/// </summary>
		private bool isNavigatedFrom;
		private bool showPreSharedKey;

		private string presharedKeyTooltip;

		private bool showAuthType;
		private bool showEncrypt;
		private bool showVPNPort;
		private bool showOpenVPN;
		private bool isEditConnectionProtocol;
		private ObservableCollection<NASEnumDisplayEntity> vpnTypes;
		private ObservableCollection<NASEnumDisplayEntity> vpnAuthTypes;
		private ObservableCollection<NASEnumDisplayEntity> vpnEncrypts;

		/// <summary>
		/// The three dictionaries are built from enum descriptions in the constructor;
		/// AuthenticationChangedCommandExecute later replaces the encryption one with a reduced
		/// set.
		/// </summary>
		private Dictionary<string, string> encryptionTypeEnumDictionary;
		private Dictionary<string, string> vpnTypeEnumDictionary;
		private Dictionary<string, string> authenticationTypeEnumDictionary;

		private NASEnumDisplayEntity selectedVPNProtocol;
		private NASEnumDisplayEntity selectedAuthType;
		private NASEnumDisplayEntity selectedEncrypt;
		private string title;
		private string subTitle;

		/// <summary>
		/// Port values shown on the page. SetLANAndInternetPortValues derives them, and the entry's
		/// NASEntryProperties keeps its own stored copies.
		/// </summary>
		private long? lanPortUser;
		private long? internetPortUser;

		private UserCountryModel userCountryInfo;

		private const string PRIVATEIP_REGEX = @"(^127\.)|(^10\.)|(^172\.1[6-9]\.)|(^172\.2[0-9]\.)|(^172\.3[0-1]\.)|(^192\.168\.)";

		public long? LANPortUser
		{
			get { return lanPortUser; }
			set { SetProperty(ref lanPortUser, value); }
		}
		public long? InternetPortUser
		{
			get { return internetPortUser; }
			set { SetProperty(ref internetPortUser, value); }
		}

		public string Title
		{
			get { return title; }
			set { SetProperty(ref title, value); }
		}

		public string SubTitle
		{
			get { return subTitle; }
			set { SetProperty(ref subTitle, value); }
		}

		private string warningMessage;

		/// <summary>
		/// Gets or sets the WarningMessage to be shown.
		/// </summary>
		public string WarningMessage
		{
			get => warningMessage;
			set
			{
				// Raising ShowWarningMessage makes the view read it again, and that read runs
				// CheckShowAdditinalSettings, so setting a warning also refreshes which protocol
				// fields are visible.
				SetProperty(ref warningMessage, value);
				RaisePropertyChanged("ShowWarningMessage");
			}
		}

		private string oldIpAddress;
		/// <summary>
		/// Maps the selected protocol to the extra fields shown. For example, L2TP_IPSecClient
		/// shows authentication and the pre-shared key with the L2TP tooltip, and hides encryption,
		/// port and the file picker. A protocol outside these four leaves the flags unchanged. The
		/// method reads selectedVPNProtocol directly, so a protocol must already be selected.
		/// </summary>
		public void ShowAdditionalSettings()
		{
			if (selectedVPNProtocol.EnumValue == NASAPIConfigType.OpenVPN_Client.ToString())
			{
				ShowAuthType = true;
				ShowEncrypt = true;
				ShowPreSharedKey = false;
				ShowVPNPort = false;
				ShowOpenVPN = false;
			}
			else if (selectedVPNProtocol.EnumValue == NASAPIConfigType.L2TP_IPSecClient.ToString())
			{
				ShowAuthType = true;
				ShowEncrypt = false;
				ShowPreSharedKey = true;
				PresharedKeyTooltip = Strings.NAS_PreSharedKey_Tooltip_L2TP;
				ShowVPNPort = false;
				ShowOpenVPN = false;
			}
			else if (selectedVPNProtocol.EnumValue == NASAPIConfigType.QBelt_Client.ToString())
			{
				ShowAuthType = false;
				ShowEncrypt = false;
				ShowPreSharedKey = true;
				PresharedKeyTooltip = Strings.NAS_PreSharedKey_Tooltip;
				ShowVPNPort = true;
				ShowOpenVPN = false;
			}

			else if (selectedVPNProtocol.EnumValue == NASAPIConfigType.OpenVPNClient.ToString())
			{
				ShowAuthType = false;
				ShowEncrypt = false;
				ShowPreSharedKey = false;
				ShowVPNPort = false;
				ShowOpenVPN = true;
			}
			// Raising OpenVPNFilePath makes the view ask the indexer again, so the file-path error
			// follows the protocol change.
			RaisePropertyChanged("OpenVPNFilePath");
		}
		/// <summary>
		/// Gets the flag to show warning message
		/// </summary>
		public bool ShowWarningMessage => CheckShowAdditinalSettings();
		/// <summary>
		/// Called from a property getter, and it has a side effect: for a new profile the extra
		/// fields stay hidden, as set in OnNavigatedTo, until a warning is shown or the server
		/// check has been skipped.
		/// </summary>
		bool CheckShowAdditinalSettings()
		{
			bool ret = !(string.IsNullOrEmpty(warningMessage));
			if (ret||IsEditMode||skipAuthCheck)
			{
				ShowAdditionalSettings();
			}
			return ret;
		}

		public bool ShowAuthType { get { return showAuthType; } set { SetProperty(ref showAuthType, value); } }
		public bool ShowEncrypt { get { return showEncrypt; } set { SetProperty(ref showEncrypt, value); } }
		public string PresharedKeyTooltip { get { return presharedKeyTooltip; } set { SetProperty(ref presharedKeyTooltip, value); } }
		public bool ShowPreSharedKey { get { return showPreSharedKey; } set { SetProperty(ref showPreSharedKey, value); } }
		public bool ShowVPNPort { get { return showVPNPort; } set { SetProperty(ref showVPNPort, value); } }
		public bool ShowOpenVPN { get { return showOpenVPN; } set { SetProperty(ref showOpenVPN, value); } }

		public string OpenVPNFilePath
		{
			get { return openVPNFilePath; }
			set { SetProperty(ref openVPNFilePath, value); }
		}

		/// <summary>
		/// When true, SaveOpenVPNPConfigFile downloads the profile from the NAS and ignores
		/// OpenVPNFilePath; raising OpenVPNFilePath re-runs its check, because the indexer only
		/// requires a path when this is false.
		/// </summary>
		public bool AutoOpenVPNConfig
		{
			get { return autoOpenVPNConfig; }
			set { SetProperty(ref autoOpenVPNConfig, value);
				RaisePropertyChanged("OpenVPNFilePath");
			}
		}

		public bool IsEditConnectionProtocol
		{
			get { return isEditConnectionProtocol; }
			set
			{
				SetProperty(ref isEditConnectionProtocol, value);
                // While the connection protocol is being edited from the dashboard, the save
                // button reads Connect, since a successful save then starts a connection.
                SaveButtonContent = IsEditConnectionProtocol ? Strings.Button_Connect : Strings.Button_Save;
            }
		}

		private bool isEditMode;
		/// <summary>
		/// Gets or sets a value if the page is in Edit mode or Add mode
		/// </summary>
		public bool IsEditMode
		{
			get => isEditMode;
			set => SetProperty(ref isEditMode, value);
		}

		/// <summary>
		/// Gets or sets VPNTypes
		/// </summary>
		public ObservableCollection<NASEnumDisplayEntity> VPNTypes
		{
			// Created on first read, so OnNavigatedTo can test Count == 0 and fill each list once;
			// the lists keep their items on later visits to this instance.
			get { return vpnTypes ?? (vpnTypes = new ObservableCollection<NASEnumDisplayEntity>()); }
			set { SetProperty(ref vpnTypes, value); }
		}

		/// <summary>
		/// Gets or sets VpnEncrypts
		/// </summary>
		public ObservableCollection<NASEnumDisplayEntity> VpnEncrypts
		{
			get { return vpnEncrypts ?? (vpnEncrypts = new ObservableCollection<NASEnumDisplayEntity>()); }
			set { SetProperty(ref vpnEncrypts, value); }
		}

		/// <summary>
		/// Gets or sets VPNAuthTypes
		/// </summary>
		public ObservableCollection<NASEnumDisplayEntity> VPNAuthTypes
		{
			get { return vpnAuthTypes ?? (vpnAuthTypes = new ObservableCollection<NASEnumDisplayEntity>()); }
			set { SetProperty(ref vpnAuthTypes, value); }
		}

		private int maxUsernameSize;
		public int MaxUsernameSize
		{
			get { return maxUsernameSize; }
			set { SetProperty(ref maxUsernameSize, value); }
		}
		/// <summary>
		/// Gets or sets SelectedVPNProtocol
		/// </summary>
		public NASEnumDisplayEntity SelectedVPNProtocol
		{
			get { return selectedVPNProtocol; }
			set
			{
				// Choosing OpenVPNClient with no config folder configured checks for an installed
				// client, and if there is none shows a message with a download address; the
				// selection is still applied afterwards.
				if (value.EnumValue == NASAPIConfigType.OpenVPNClient.ToString() && string.IsNullOrEmpty(DRAVANIXUserSettings.Default.OpenVPNConfigPath))
				{
					if (!ShellViewModel.CheckOpenVPNPath())
					{
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
						{
							var dialogService = Container.Resolve<IDialogService>();
							dialogService.ShowConfirmationBoxAsDialog(Strings.NASSup_No_OpenVPN, "https://openvpn.net/community-downloads/", MessageBoxTypeOptions.GenericMessage, (x) =>
							{

							});

						}));
					}
				}

				if (SelectedNASEntry != null && !string.IsNullOrEmpty(SelectedNASEntry.DisplayModelName))
				{
					var modelName = SelectedNASEntry.DisplayModelName.ToLower();
					// For models whose display name starts with "qhora-" (compared after ToLower),
					// any protocol other than QBelt_Client or L2TP_IPSecClient brings up a hint
					// dialog, but the choice is still kept.
					if (modelName.StartsWith("qhora-"))
					{
						if (value!=null && value.EnumValue != NASAPIConfigType.QBelt_Client.ToString()&& value.EnumValue != NASAPIConfigType.L2TP_IPSecClient.ToString())
						{
							Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
							{
								var dialogService = Container.Resolve<IDialogService>();
								dialogService.ShowConfirmationBoxAsDialog(Strings.QHora_Support_Qbelt_Hint, MessageBoxTypeOptions.GenericMessage, (x) =>
								{

								});

							}));
						}
					}
				}

				SetProperty(ref selectedVPNProtocol, value);
				if (value != null && SelectedNASEntry != null)
				{
					// The display entity carries the enum name as a string; it is parsed back and
					// stored as its number. The username limit follows the protocol: 127 for
					// OpenVPNClient, 64 for QBelt_Client and 255 for the rest, the same as the
					// constructor default.
					SelectedNASEntry.NASEntryProperties.VPNType = (long)value.EnumValue.ToEnum<NASAPIConfigType>();
					if (value.EnumValue == NASAPIConfigType.OpenVPNClient.ToString())
						MaxUsernameSize = 127;
					else if (value.EnumValue == NASAPIConfigType.QBelt_Client.ToString())
						MaxUsernameSize = 64;
					else
						MaxUsernameSize = 255;
				}
				// Re-evaluating ShowWarningMessage runs CheckShowAdditinalSettings, so visible
				// extra fields switch to match the new protocol.
				RaisePropertyChanged("ShowWarningMessage");
			}
		}

		/// <summary>
		/// Gets or sets SelectedAuthType
		/// </summary>
		public NASEnumDisplayEntity SelectedAuthType
		{
			get { return selectedAuthType; }
			set
			{
				SetProperty(ref selectedAuthType, value);
				if (value != null && SelectedNASEntry != null)
				{
					// An authentication of None rebuilds the encryption list with only the None
					// level, and any other choice rebuilds it with Medium and High. UpdateEncrypts
					// also selects an item, which writes Encryption into the entry before
					// Authentication is stored here.
					AuthenticationType authenticationType = value.EnumValue.ToEnum<AuthenticationType>();
					if (authenticationType == AuthenticationType.None)
					{
						UpdateEncrypts(false);
					}
					else
					{
						UpdateEncrypts(true);
					}

					SelectedNASEntry.NASEntryProperties.Authentication = (long)authenticationType;
				}
			}
		}

		/// <summary>
		/// Gets or sets SelectedEncrypt
		/// </summary>
		public NASEnumDisplayEntity SelectedEncrypt
		{
			get { return selectedEncrypt; }
			set
			{
				SetProperty(ref selectedEncrypt, value);
				if (value != null && SelectedNASEntry != null)
				{
					// UpdateEncrypts can assign null here when its list ends up empty; in that
					// case the entry's Encryption is left as it was.
					SelectedNASEntry.NASEntryProperties.Encryption = (long)value.EnumValue.ToEnum<EncryptionLevel>();
				}
			}
		}

		/// <summary>
		/// Gets or sets EncryptionTypeEnumDictionary
		/// </summary>
		public Dictionary<string, string> EncryptionTypeEnumDictionary
		{
			get { return encryptionTypeEnumDictionary; }
			set { SetProperty(ref encryptionTypeEnumDictionary, value); }
		}

		/// <summary>
		/// Gets or sets VPNTypeEnumDictionary
		/// </summary>
		public Dictionary<string, string> VPNTypeEnumDictionary
		{
			get { return vpnTypeEnumDictionary; }
			set { SetProperty(ref vpnTypeEnumDictionary, value); }
		}

		/// <summary>
		/// Gets or sets AuthenticationTypeEnumDictionary
		/// </summary>
		public Dictionary<string, string> AuthenticationTypeEnumDictionary
		{
			get { return authenticationTypeEnumDictionary; }
			set { SetProperty(ref authenticationTypeEnumDictionary, value); }
		}

		/// <summary>
		/// Gets the UserCountryInfo
		/// </summary>
		public UserCountryModel UserCountryInfo
		{
			get
			{
				if (userCountryInfo == null)
				{
					// Read from the cache on first use and then held. The SaveDiscovered save
					// branch writes a new country into this same object when the NAS address has
					// changed.
					userCountryInfo = (UserCountryModel)Cache.Get(CacheEntryKeys.UserCountryInfo);
				}

				return userCountryInfo;
			}
		}

		#endregion

		#region Constructor

		public NASSetupViewModel(
			ISavedNASEntryManager savedNASManager,
			IDashboardManager dashboardManager,
			ICache cache,
			ILogger logger) : base(logger, cache)
		{
			// Each construction replaces the static pInstance used by ShowMessageBox.
			pInstance = this;
			this.savedNASManager = savedNASManager;
			this.dashboardManager = dashboardManager;

			SaveSelectedNASEntryCommand = new DelegateCommand(SaveSelectedNASEntryCommandExecute);
			CancelCommand = new DelegateCommand(CancelCommandExecute);
			AuthenticationChangedCommand = new DelegateCommand(AuthenticationChangedCommandExecute);
			SetLANAndInternetPortValuesCommand = new DelegateCommand(SetLANAndInternetPortValues);
			PasswodKeyDownCommand = new DelegateCommand(ExecutePasswodKeyDownCommand);
			PasswodMouseDownCommand = new DelegateCommand(ExecutePasswodMouseDownCommand);

			VPNTypeEnumDictionary = EnumsHelper.GetEnumAndDescriptionValues(typeof(VPNProtocol));
			AuthenticationTypeEnumDictionary = EnumsHelper.GetEnumAndDescriptionValues(typeof(AuthenticationType));
			EncryptionTypeEnumDictionary = EnumsHelper.GetEnumAndDescriptionValues(typeof(EncryptionLevel));

			MaxUsernameSize = 255;
		}
		#endregion

		#region Methods

		/// <summary>
		/// The on navigated to.
		/// </summary>
		/// <param name="navigationContext">
		/// The navigation context.
		/// </param>
		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			// These fields reset on every visit because the instance keeps them between visits.
			// isNavigating turns on before SelectedNASEntry is assigned so that port derivation
			// takes its loading branch, and StaySignedIn defaults to true until the entry's own
			// value is read.
			IsEditConnectionProtocol = false;
			isNavigatedFrom = false;
			IsValidationUnSuccessful = false;
			isNavigating = true;
			IsPasswordBoxVisible = true;
			StaySignedIn = true;
			IsPasswordTextBoxVisible = false;
			skipAuthCheck = false;
			WarningMessage = string.Empty;
			currentSid = string.Empty;
			oldEntryName = string.Empty;
			AutoOpenVPNConfig = true;
			OpenVPNFilePath = string.Empty;

			UpdateViewStack("");

			NavigationParameters navParameters = navigationContext.Parameters;
			// Code after this block dereferences SelectedNASEntry without a check, and
			// OnNavigatedFrom clears it, so every navigation here must pass an entry parameter.
			if (navParameters.Any((p) => p.Key == NavigationParamKeys.SelectedNASEntry))
			{
				{
					if (navParameters[NavigationParamKeys.NASSetupPageMode] is NASSetupPageMode)
					{
						Mode = (NASSetupPageMode)navParameters[NavigationParamKeys.NASSetupPageMode];
					}



					if (navParameters[NavigationParamKeys.SelectedNASEntry] is NASEntryModel)
					{

						SelectedNASEntry = (NASEntryModel)navParameters[NavigationParamKeys.SelectedNASEntry];
						if (!string.IsNullOrEmpty(SelectedNASEntry.NASEntryProperties.Password))
						{
							// The stored password is Base64 text; it is decoded here for display
							// and encoded again by DoSaveNasEntry and
							// CheckAuthenticationAndGetSettings.
							Password = ExtensionMethods.Base64Decode(SelectedNASEntry.NASEntryProperties.Password);
						}
						StaySignedIn = SelectedNASEntry.NASEntryProperties.StaySignedIn;

					}

					// Both Edit modes always edit; EditImportedFromQID edits only when a user name
					// is already stored. For example, an imported entry with an empty UserName
					// stays in add mode, gets the cloud subtitle and goes through the server check
					// on its first save.
					IsEditMode = Mode == NASSetupPageMode.EditAddedManually || Mode == NASSetupPageMode.EditDiscovered;
					if (Mode == NASSetupPageMode.EditImportedFromQID)
					{
						if (!string.IsNullOrEmpty(SelectedNASEntry.NASEntryProperties.UserName))
							IsEditMode = true;
					}

					Title = (SelectedNASEntry != null && IsEditMode) ? SelectedNASEntry.Name : Strings.add_new_nas;

					if (!IsEditMode)
					{
						if (Mode == NASSetupPageMode.SaveDiscovered)
							SubTitle = Strings.Text_DiscoveredNAS_SubTitle;
						else if (Mode == NASSetupPageMode.EditImportedFromQID)
							SubTitle = Strings.Text_ZENRATECCloudNAS_SubTitle;
						else
							SubTitle = Strings.Text_ManualNAS_SubTitle;
					}
					else
					{
						// The old name is kept only for OpenVPNClient entries, so
						// SaveOpenVPNPConfigFile can find "<old name>.ovpn" in the config folder
						// and rename or rewrite it.
						if(SelectedNASEntry.NASEntryProperties.VPNType== (long)NASAPIConfigType.OpenVPNClient)
							oldEntryName = SelectedNASEntry.Name;
					}

					// Editing is locked only when the parameter is the boolean false; while
					// locked, the first key press or click in the password field clears the loaded
					// password.
					if (navigationContext.Parameters["IsEditable"] != null && navigationContext.Parameters["IsEditable"].Equals(false))
					{
						IsEditable = false;
					}
					else
					{
						IsEditable = true;
					}
				}
			}

			if (navigationContext.Parameters.Any((p) => p.Key == NavigationParamKeys.IsEditConnectionProtocol))
			{
				// Any boolean value turns this mode on, whatever the value is. The entry is then
				// reloaded from storage by the ID of the entry assigned above, and both signing in
				// and connecting immediately are forced on, so a successful save goes straight to
				// the dashboard and connects.
				if (navigationContext.Parameters[NavigationParamKeys.IsEditConnectionProtocol] is bool)
				{
					IsEditConnectionProtocol = true;
					ConnectImmediatelySelected = true;
					SelectedNASEntry = savedNASManager.GetNASEntryFromId(SelectedNASEntry.ID);
					SelectedNASEntry.NASEntryProperties.StaySignedIn = true;
				}

				if (navigationContext.Parameters[NavigationParamKeys.NASSetupPageMode] is NASSetupPageMode)
				{
					Mode = (NASSetupPageMode)navigationContext.Parameters[NavigationParamKeys.NASSetupPageMode];
				}
			}

			// oldIpAddress is captured after any reload, so the SaveDiscovered save can tell
			// whether the user changed the address and a new country lookup is needed.
			SelectedNASEntry.IsDomainNameEnteredInIPAddress = false;
			isNavigating = false;
			oldIpAddress = SelectedNASEntry.IPAddress;
			if (VPNTypes.Count == 0)
			{
				// Only the four client protocols tested here are offered, in the order the helper
				// returns them.
				foreach (var enumValue in EnumsHelper.GetEnumAndDescriptionValues(typeof(NASAPIConfigType)))
				{
					if ((enumValue.Key != NASAPIConfigType.OpenVPN_Client.ToString())
						&& (enumValue.Key != NASAPIConfigType.L2TP_IPSecClient.ToString())
						&& (enumValue.Key != NASAPIConfigType.QBelt_Client.ToString())
						&& (enumValue.Key != NASAPIConfigType.OpenVPNClient.ToString()))
					{
						continue;
					}
						
					NASEnumDisplayEntity vpnType = new NASEnumDisplayEntity { EnumDescription = enumValue.Value, EnumValue = enumValue.Key };
					VPNTypes.Add(vpnType);
				}
			}

			if (VPNAuthTypes.Count == 0)
			{
				// Only PAP and MSCHAP2 are offered as authentication choices.
				foreach (var enumValue in EnumsHelper.GetEnumAndDescriptionValues(typeof(AuthenticationType)))
				{
					if (enumValue.Key != AuthenticationType.PAP.ToString() && enumValue.Key != AuthenticationType.MSCHAP2.ToString())
					{
						continue;
					}

					NASEnumDisplayEntity vpnAuthType = new NASEnumDisplayEntity
					{
						EnumDescription = enumValue.Value,
						EnumValue = enumValue.Key
					};

					VPNAuthTypes.Add(vpnAuthType);
				}
			}

			// Starts with the no-encryption list; choosing an auth type below replaces it. Both
			// write their own choice to the entry, so the stored level is read first.
			var storedEncryption = SelectedNASEntry.NASEntryProperties.Encryption;
			UpdateEncrypts(false);

			//Set selected entry for VPN Protocol
			if (SelectedNASEntry.NASEntryProperties != null)
			{
				// An entry with no VPNType defaults to QBelt_Client; assigning SelectedVPNProtocol
				// then writes that type back into the entry.
				if (!SelectedNASEntry.NASEntryProperties.VPNType.HasValue)
				{
					// If not set, set to Default as QBelt
					foreach (var item in VPNTypes)
					{
						if (NASAPIConfigType.QBelt_Client.ToString() == item.EnumValue)
						{
							SelectedVPNProtocol = item;
							break;
						}
					}
				}
				else
				{
					var vpnType = ((NASAPIConfigType)SelectedNASEntry.NASEntryProperties.VPNType).ToString();
					if (vpnType != string.Empty)
					{
						foreach (var item in VPNTypes)
						{
							if (vpnType == item.EnumValue)
							{
								SelectedVPNProtocol = item;
								break;
							}
						}
					}
				}
			}

			if (IsEditMode)
			{
				//Set selected entry for Auth Type
				if (SelectedVPNProtocol.EnumValue == NASAPIConfigType.OpenVPN_Client.ToString() || SelectedVPNProtocol.EnumValue == NASAPIConfigType.L2TP_IPSecClient.ToString())
				{
					var authType = ((AuthenticationType)SelectedNASEntry.NASEntryProperties.Authentication).ToString();
					if (authType != string.Empty)
					{
						foreach (var item in VPNAuthTypes)
						{
							if (authType == item.EnumValue)
							{
								SelectedAuthType = item;
								break;
							}
						}
					}

					//Set selected entry for Encrypt
					if (SelectedVPNProtocol.EnumValue == NASAPIConfigType.OpenVPN_Client.ToString())
					{
						var encryptType = ((EncryptionLevel)storedEncryption).ToString();
						if (encryptType != string.Empty)
						{
							foreach (var item in VpnEncrypts)
							{
								if (encryptType == item.EnumValue)
								{
									SelectedEncrypt = item;
									break;
								}
							}
						}
					}
				}
			}
			else
			{
				// A new profile starts with every extra field hidden; they only appear through
				// ShowAdditionalSettings after a warning or a skipped check.
				ShowAuthType = false;
				ShowEncrypt = false;
				ShowPreSharedKey = false;
				ShowVPNPort = false;
				ShowOpenVPN = false;
			}

			if (SelectedAuthType == null)
			{
				// This fallback also runs for protocols that hide authentication, so every entry
				// leaves the page with an Authentication value and, through UpdateEncrypts, an
				// Encryption value.
				SelectedAuthType = VPNAuthTypes[0];
			}

			if (SelectedEncrypt == null)
			{
				SelectedEncrypt = VpnEncrypts[0];
			}
		}

		/// <summary>
		/// The on navigated from.
		/// </summary>
		/// <param name="navigationContext">
		/// The navigation context.
		/// </param>
		public override void OnNavigatedFrom(NavigationContext navigationContext)
		{
			// isNavigatedFrom is set before the entry is cleared, so an authentication-change
			// command fired during teardown returns early instead of dereferencing a null entry.
			isNavigatedFrom = true;
			backingPassword = string.Empty;
			Password = string.Empty;
			SelectedNASEntry = null;
			ConnectImmediatelySelected = false;
			base.OnNavigatedFrom(navigationContext);
		}

		#endregion

		#region Command Executes
		/// <summary>
		/// There are three exits, and each pops the view stack once before navigating: back to the
		/// dashboard after a protocol edit, with IsEditConnectionSuccessful set to false; back to
		/// the discovered list for SaveDiscovered; and back to the NAS selection view otherwise.
		/// </summary>
		private void CancelCommandExecute()
		{
			if (IsEditConnectionProtocol)
			{
				var parameters = new NavigationParameters();
				parameters.Add(NavigationParamKeys.IsEditConnectionProtocol, true);
				parameters.Add(NavigationParamKeys.IsEditConnectionSuccessful, false);

				// Pop out the NAS Setup page from the View Stack
				EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);

				// Navigate the above NAvigation event for setting the address bar

				EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.Dashboard, ViewNames.Dashboard));
				RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.Dashboard, UriKind.Relative), parameters);
			}
			else if (Mode == NASSetupPageMode.SaveDiscovered)
			{
				EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);

				EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.SelectNASView, ViewNames.NASSetupView));


				RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.DiscoveredNASView, UriKind.Relative));
			}
			else
			{
				EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);

				EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.SelectNASView, ViewNames.NASSetupView));

				RegionManager.RequestNavigate(RegionNames.MainRegion,new Uri(ViewNames.SelectNASView, UriKind.Relative));
			}
		}

		/// <summary>
		/// Does the actual save. It validates, measures latency, writes the password, applies
		/// protocol-specific steps, then inserts or updates according to Mode and navigates away.
		/// The finally block always clears the loading state, including after the early returns.
		/// </summary>
		private async Task DoSaveNasEntry()
		{
			string passwordEncoded = string.Empty;

			try
			{
				IsLoading = true;
				ProgressText = Strings.NASSetup_Saving;

				// DoValidation fills the entry's errors before the three checks run; these cover
				// this view model (the indexer's fields), the entry and its properties.
				SelectedNASEntry.DoValidation();
				if (IsValidationSuccessful() && SelectedNASEntry.IsValidationSuccessful() && SelectedNASEntry.NASEntryProperties.IsValidationSuccessful())
				{
					IsValidationUnSuccessful = false;
					bool? insertUpdateSuccesful = false;

					// Imported entries and entries without an address skip the ping, so their
					// Latency stays as it was.
					if (!string.IsNullOrWhiteSpace(SelectedNASEntry.IPAddress) && Mode != NASSetupPageMode.EditImportedFromQID)
					{
						//Get Latency
						await GetLatencyValueForNAS(SelectedNASEntry);

					}
					// The password and sign-in flag are written into the entry before any early
					// return, so the in-memory entry holds them even when the save stops.
					passwordEncoded = ExtensionMethods.Base64Encode(Password);

					SelectedNASEntry.NASEntryProperties.Password = passwordEncoded;
					SelectedNASEntry.NASEntryProperties.StaySignedIn = StaySignedIn;

					if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.L2TP_IPSecClient)
					{
						// A pre-shared key is required only when editing the connection protocol.
						// The message and return leave the page open, and finally clears the
						// loading state.
						if (IsEditConnectionProtocol && string.IsNullOrWhiteSpace(SelectedNASEntry.NASEntryProperties.PreSharedKey))
						{
							await ShowMessageBoxOnUIThread(Strings.NasSetup_ValidPresharedKeyWarning);
							return;
						}
						else
						{
							//Always set to template which has L2tp with optional
							SelectedNASEntry.NASEntryProperties.Encryption = 2;
						}
					}
					else if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.OpenVPNClient)
					{
						// For OpenVPNClient the config file has to be placed before saving. A
						// failure sets a warning and skipAuthCheck, so the next press skips the
						// server check and shows the extra fields, including the file picker.
						bool ret = await SaveOpenVPNPConfigFile();
						if (!ret)
						{
							Logger.LogInfo("Failed to Save OpenVPN Config File for {0}", SelectedNASEntry.Name);
							WarningMessage = Strings.NASSetup_DRAVANIX_fill_to_Add;
							skipAuthCheck = true;
							return;
						}
					}

					// Mode decides insert or update. AddManually looks up the country of the typed
					// address; the Edit modes pass the cached country to UpdateNASEntry and
					// publish NASConnectedEvent on success; SaveDiscovered reuses the cached
					// country unless the address changed.
					switch (Mode)
					{
						case NASSetupPageMode.AddManually:
							await FetchAndSaveCountryWhenNASAddedManually();
							SelectedNASEntry.NASEntryType = (long)GetNASEntryTypeBasedOnMode();
							insertUpdateSuccesful = savedNASManager.SaveSelectedNASEntry(SelectedNASEntry);

							if (insertUpdateSuccesful.HasValue && insertUpdateSuccesful.Value)
							{
								Logger.LogInfo("Add NAS profile: {0}", SelectedNASEntry.Name);
							}
							else
							{
								Logger.LogError("Failed to add NAS profile: {0}", SelectedNASEntry.Name);
							}
							break;

						case NASSetupPageMode.EditDiscovered:
						case NASSetupPageMode.EditImportedFromQID:
						case NASSetupPageMode.EditAddedManually:
							insertUpdateSuccesful = await savedNASManager.UpdateNASEntry(SelectedNASEntry, UserCountryInfo);

							if (insertUpdateSuccesful.HasValue && insertUpdateSuccesful.Value)
							{
								Logger.LogInfo("Edit NAS profile: {0}", SelectedNASEntry.Name);
								EventAggregator.GetEvent<NASConnectedEvent>().Publish(null);
							}
							else
							{
								Logger.LogError("Failed to edit NAS profile: {0}", SelectedNASEntry.Name);
							}
							break;

						case NASSetupPageMode.SaveDiscovered:
							{
								if (oldIpAddress != SelectedNASEntry.IPAddress)
								{
									// The lookup result overwrites the cached UserCountryInfo
									// object in place, and its doubles are converted to decimal
									// for the entry.
									var countryAPIResponse = await savedNASManager.GetCountryForNASIPAddress(SelectedNASEntry.IPAddress, false);
									UserCountryInfo.CountryName = countryAPIResponse.Item1;
									UserCountryInfo.CountryCode = countryAPIResponse.Item2;
									UserCountryInfo.Latitude = (decimal)countryAPIResponse.Item3;
									UserCountryInfo.Longitude = (decimal)countryAPIResponse.Item4;
								}

								SelectedNASEntry.Country = UserCountryInfo.CountryName;
								SelectedNASEntry.CountryCode = UserCountryInfo.CountryCode;
								SelectedNASEntry.Latitude = UserCountryInfo.Latitude;
								SelectedNASEntry.Longitude = UserCountryInfo.Longitude;

								SelectedNASEntry.NASEntryType = (long)GetNASEntryTypeBasedOnMode();
								insertUpdateSuccesful = savedNASManager.SaveSelectedNASEntry(SelectedNASEntry);

								if (insertUpdateSuccesful.HasValue && insertUpdateSuccesful.Value)
								{
									Logger.LogInfo("Add NAS profile: {0}", SelectedNASEntry.Name);
								}
								else
								{
									Logger.LogError("Failed to add NAS profile: {0}", SelectedNASEntry.Name);
								}
							}
							break;
					}

					if (insertUpdateSuccesful.HasValue && insertUpdateSuccesful.Value)
					{
						if (this.ConnectImmediatelySelected)
						{
							// A freshly inserted entry may still have ID 0, so it is re-read by
							// name and address to get its stored ID before the dashboard connects
							// it; the encoded password is then set on the object now held.
							if (this.SelectedNASEntry.ID == 0)
							{
								this.SelectedNASEntry = savedNASManager.GetNASEntryForNameAndIPAddress(this.SelectedNASEntry.Name, this.SelectedNASEntry.IPAddress);
							}
							this.SelectedNASEntry.NASEntryProperties.Password = passwordEncoded;

							EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);

							NavigationParameters queryString = new NavigationParameters();
							queryString.Add(NavigationParamKeys.ConnectImmediatelySelected, true);
							queryString.Add(NavigationParamKeys.NASEntryToConnect, this.SelectedNASEntry);
							EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.Dashboard, ViewNames.Dashboard));

							RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.Dashboard, UriKind.Relative), queryString);
						}
						else
						{
							NavigationParameters queryString = new NavigationParameters();

							// The tab flag tells the selection view which list to open: the cloud
							// tab for imported entries and the saved tab for new ones. Edit modes
							// pass neither.
							if (Mode == NASSetupPageMode.EditImportedFromQID)
							{
								queryString.Add(NavigationParamKeys.SelectedTabZENRATECCloud, true);
							}
							else if (Mode == NASSetupPageMode.AddManually || Mode == NASSetupPageMode.SaveDiscovered)
							{
								queryString.Add(NavigationParamKeys.SelectedTabSaved, true);
							}

							EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);
							if (Mode == NASSetupPageMode.SaveDiscovered)
							{
								// Need to pop another entry for the NASSetup view
								EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);
							}

							EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.SelectNASView, ViewNames.NASSetupView));
							RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.SelectNASView, UriKind.Relative), queryString);
						}
					}
					else if (!insertUpdateSuccesful.HasValue || insertUpdateSuccesful.Value)
					{
						ShowAlreadyExistsMessageBox();
					}
				}
				else
				{
					// Raising this flag lets the view show that validation failed while the page
					// stays open.
					IsValidationUnSuccessful = true;
				}
			}
			finally
			{
				IsLoading = false;
				ProgressText = string.Empty;
			}
		}

		/// <summary>
		/// Shows a confirmation on the UI thread through Dispatcher.Invoke and returns the user's
		/// answer read from ConfirmationBoxViewModel.UserResponse. The result is whatever the
		/// callback set by the time Invoke returns, and it is false when there is no response.
		/// Being static, it can be called from the task continuation in DoAuthenticateUser.
		/// </summary>
		public static bool ShowMessageBox(string PromptMessage, MessageBoxTypeOptions msgType = MessageBoxTypeOptions.GenericConfirmation)
		{
			bool ret = false;

			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				var dialogService = pInstance.Container.Resolve<IDialogService>();
				dialogService.ShowConfirmationBoxAsDialog(PromptMessage, msgType, (x) =>
				{
					if (x != null)
					{
						var confirmationViewModel = x as ConfirmationBoxViewModel;
						if (confirmationViewModel.UserResponse != null)
						{
							ret = confirmationViewModel.UserResponse.Value;
						}
					}
				});
			}));
			return ret;
		}
		/// <summary>
		/// Places the OpenVPN profile into the config folder as "&lt;Name&gt;.ovpn". The source is
		/// a download from the NAS in auto mode, or the user's file, which may be a zip. The method
		/// then writes the entry name and address into the copy and removes the old files after a
		/// rename. It returns false whenever no usable file results.
		/// </summary>
		private async Task<bool> SaveOpenVPNPConfigFile()
		{
			string configPath = OpenVPNFilePath;

			if (AutoOpenVPNConfig)
			{
				//no ovpn file, login as admin
				if (String.IsNullOrEmpty(currentSid))
				{
					// A session left by CheckAuthenticationAndGetSettings is reused; otherwise
					// this logs in afresh, with the flag that allows one automatic port lookup.
					Tuple<bool, string, bool> authResult = await DoAuthenticateUser(false);
					if (authResult.Item1 && !string.IsNullOrEmpty(authResult.Item2))
					{
						currentSid = authResult.Item2;
					}
				}
				if (!string.IsNullOrEmpty(currentSid))
				{
					string filePath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\OpenVPN_ZENRATEC.ovpn";

					var oVPNFileDownloadResponse = await dashboardManager.DownloadZENRATECOpenVPNFile(filePath, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), currentSid);
					// If the download fails, configPath keeps the user's path; when that path is
					// empty, File.Exists below is false and the method returns false.
					if (oVPNFileDownloadResponse.Data)
						configPath = filePath;
					else
						Logger.LogWarning("Failed to download ovpn file for :{0}, to {1}", SelectedNASEntry.Name, filePath);
				}
				else
				{
					Logger.LogWarning("No Sid to download ovpn file for :{0}", SelectedNASEntry.Name);
				}
			}
			else
			{
				if (String.IsNullOrEmpty(OpenVPNFilePath))
				{
					if (IsEditMode)
					{
						// Edit with no new file: the existing "<old name>.ovpn" is rewritten in
						// place with the new name and address, and its file name is kept. Names
						// are appended directly to OpenVPNConfigPath, so that setting has to end
						// with a path separator.
						string currConfigPath = DRAVANIXUserSettings.Default.OpenVPNConfigPath + oldEntryName + ".ovpn";
						Helpers.OpenVPNConfig ovpnConfig = new Helpers.OpenVPNConfig(currConfigPath);
						ovpnConfig.EntryName = SelectedNASEntry.Name;
						ovpnConfig.RemoteIP = selectedNASEntry.IPAddress;
						ovpnConfig.SaveConfig();

						return true;
					}
					else
					{
						Logger.LogWarning("No OpenVPN Config File Exist for add profile :{0}", SelectedNASEntry.Name);
						return false;
					}
				}
			}

			if (File.Exists(configPath))
			{
				string cafile = string.Empty;

				FileInfo fi = new FileInfo(configPath);

				if (fi.Extension.ToLower() == ".zip")
				{
					// The temporary extraction folder is wiped first so files from an earlier
					// extract do not mix in. The archive must hold openvpn.ovpn at its root, and
					// the CA path inside it is resolved relative to that folder.
					string tmpFolder = Path.GetTempPath() + "QVPNunzip";
					if (Directory.Exists(tmpFolder))
					{
						Directory.Delete(tmpFolder, true);
					}
					Directory.CreateDirectory(tmpFolder);
					ZipFile.ExtractToDirectory(configPath, tmpFolder);

					//get the one ovpn file, it must be some folder + openvpn.ovpn
					configPath = tmpFolder + @"\openvpn.ovpn";
					if (!File.Exists(configPath))
					{
						configPath = string.Empty;
						return false;
					}
					Helpers.OpenVPNConfig ovpnConfig = new Helpers.OpenVPNConfig(configPath);
					if (ovpnConfig != null)
					{
						//get ca file must be extarct to the same folder as openvpn.ovpn
						cafile = string.Format(@"{0}\{1}", tmpFolder, ovpnConfig.CAPath);
						// If the config names a CA file that is not in the extracted folder, the
						// whole import fails.
						if (!string.IsNullOrEmpty(cafile) && !File.Exists(cafile))
						{
							return false;
						}
					}

				}
				//copy file to configpath and noheader for config file
				string newConfigPath = DRAVANIXUserSettings.Default.OpenVPNConfigPath + SelectedNASEntry.Name + ".ovpn";
				// The copy is skipped when the source already is the destination. A new profile
				// whose name collides with an existing file asks before overwriting, and declining
				// returns false, which leads to the warning path in DoSaveNasEntry.
				if (newConfigPath != configPath)
				{
					if (!IsEditMode && File.Exists(newConfigPath))
					{
						//new profile, check overwrite
						var overwrite = await ShowMessageBoxOnUIThread(Strings.NASSetup_Ovpn_Name_Exist, MessageBoxTypeOptions.GenericConfirmation);
						if (!overwrite) return false;
					}
					File.Copy(configPath, newConfigPath, true);
					configPath = newConfigPath;
				}

				// The copied profile is then edited: its CA reference points to "<Name>.ca" copied
				// alongside it, and its entry name and remote address come from the entry.
				Helpers.OpenVPNConfig profileConfig = new Helpers.OpenVPNConfig(configPath);
				if (!string.IsNullOrEmpty(cafile))
				{
					FileInfo cafi = new FileInfo(cafile);
					string newCAPath = DRAVANIXUserSettings.Default.OpenVPNConfigPath + SelectedNASEntry.Name + ".ca";
					File.Copy(cafile, newCAPath, true);
					profileConfig.CAPath = string.Format("{0}.ca", SelectedNASEntry.Name);
				}
				profileConfig.EntryName = SelectedNASEntry.Name;
				profileConfig.RemoteIP = selectedNASEntry.IPAddress;
				profileConfig.SaveConfig();

				//delete old file if need
				if (IsEditMode && SelectedNASEntry.Name != oldEntryName)
				{
					string oldConfigPath = DRAVANIXUserSettings.Default.OpenVPNConfigPath + oldEntryName + ".ovpn";
					string oldCAPath = DRAVANIXUserSettings.Default.OpenVPNConfigPath + oldEntryName + ".ca";
					if (File.Exists(oldConfigPath)) File.Delete(oldConfigPath);
					if (File.Exists(oldCAPath)) File.Delete(oldCAPath);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Repeats the two-step dialog until a session is obtained or the user leaves without
		/// pressing connect. Each round passes along the previous error text and the
		/// retry-exhausted flag. result is always true, so callers tell success apart by a
		/// non-empty session id.
		/// </summary>
		private async Task<Tuple<bool, string, bool>> Do2StepVerification(int lostphone, string securityQuestion, bool noMoreRetry)
		{
			bool isConnect = false;
			bool isRemember = false;
			string qToken = "";
			bool result = true;
			string sessionID = "";
			bool isAdmin = false;

			string errorMessage = string.Empty;
			var dialogService = Container.Resolve<IDialogService>();
			do
			{
				TwoStepVerificationViewModel Login2SVM = null;
				dialogService.Show2StepView(callback =>
				{
					Login2SVM = (TwoStepVerificationViewModel)callback;
					isConnect = Login2SVM.IsConnectClicked;
					isRemember = Login2SVM.SaveQtoken;
				}, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), SelectedNASEntry.NASEntryProperties.UserName, SelectedNASEntry.NASEntryProperties.Password, lostphone, securityQuestion, noMoreRetry, StaySignedIn, errorMessage);

				if (isConnect == true)
				{
					// Awaiting the ContinueWith task waits for the continuation itself, so
					// sessionID, errorMessage and noMoreRetry are set before the loop condition is
					// tested.
					await dashboardManager.Auth2StepVerify(new AuthenticationRequestEntity
					{
						EnryptedPassword = SelectedNASEntry.NASEntryProperties.Password,
						RemoteIP = GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false),
						UserName = SelectedNASEntry.NASEntryProperties.UserName,
						Verify2StepString = Login2SVM.VerificationString,
						IsSecurityAnswer = Login2SVM.UseSecurityAnswer
					}).ContinueWith(taskCompletion =>
					{
						if (taskCompletion.IsCompleted)
						{
							if (taskCompletion.Result.ServiceOperationResult == ServiceOperationResult.Success)
							{
								var authResult = taskCompletion.Result;
								if (authResult.Data.AuthenticationPassed == "1")
								{
									sessionID = authResult.Data.SessionId;
									isAdmin = authResult.Data.IsAdmin == "1" ? true : false;
									if (isRemember)
									{
										SelectedNASEntry.NASEntryProperties.Qtoken = authResult.Data.qToken;
									}
								}
								else
								{
									// Check if we have exhausted the retry limit
									int retryTimes = 0;
									int retryLimit = 0;
									// noMoreRetry changes only when both counts parse; for example
									// RetryCount "3" with RetryLimit "3" gives true, and the next
									// dialog receives it.
									if (int.TryParse(authResult.Data.RetryCount, out retryTimes) && int.TryParse(authResult.Data.RetryLimit, out retryLimit))
									{
										noMoreRetry = retryTimes >= retryLimit;
									}

									//Need tell user update error
									if (Login2SVM.UseSecurityAnswer)
										errorMessage = Strings.TwoStep_Answer_Fail;
									else
										errorMessage = Strings.TwoStep_Code_Fail;
								}
							}
						}
					});
				}
			} while (string.IsNullOrEmpty(sessionID) & isConnect);

			return new Tuple<bool, string, bool>(result, sessionID, isAdmin);
		}

		/// <summary>
		/// Logs in to the NAS and returns (result, session id, admin flag). result is false for a
		/// faulted call or an unsuccessful response; true with an empty session means the NAS
		/// answered but the login did not pass. Redirects and port swaps retry once through
		/// recursion, and passing true skips the device port lookup on that retry.
		/// </summary>
		private async Task<Tuple<bool, string, bool>> DoAuthenticateUser(bool bDoAutoPortRetry)
		{
			bool bNeedRedirect = false;
			bool result = true;
			string sessionID = "";
			bool isAdmin = false;
			bool need2SV = false;
			bool noMoreRetry = false;
			int lostPhone = 0;
			string securityQuestion = "";

			//Auto detect port
			if (SelectedNASEntry.NASEntryProperties.DetectPortAutomatically && SelectedNASEntry.IsMyQNAPcloudDevice && !bDoAutoPortRetry)
			{
				// The device name is the text before the first dot of the address, so "abc.def"
				// gives "abc".
				string device = SelectedNASEntry.IPAddress.Substring(0, SelectedNASEntry.IPAddress.IndexOf('.'));
				try
				{
					var ports = await savedNASManager.GetDeviceInternetPort(device, SelectedNASEntry.NASEntryProperties.SecureSignIn);
					if (!string.IsNullOrEmpty(ports.Item1))
					{
						// The looked-up host replaces the address. Item2 and Item3 become the
						// internet and LAN ports, stored as plain or secure ports according to
						// SecureSignIn and also copied into the user port fields.
						SelectedNASEntry.IPAddress = ports.Item1;
						if (!SelectedNASEntry.NASEntryProperties.SecureSignIn)
						{
							SelectedNASEntry.NASEntryProperties.InternetPortUser = SelectedNASEntry.NASEntryProperties.InternetPort = ports.Item2;
							SelectedNASEntry.NASEntryProperties.LANPortUser = SelectedNASEntry.NASEntryProperties.LANPort = ports.Item3;
						}
						else
						{
							SelectedNASEntry.NASEntryProperties.InternetPortUser = SelectedNASEntry.NASEntryProperties.InternetSecurePort = ports.Item2;
							SelectedNASEntry.NASEntryProperties.LANPortUser = SelectedNASEntry.NASEntryProperties.LANSecurePort = ports.Item3;
						}
					}
				}
				catch (Exception ex)
				{
					Logger.LogError("Createing Profile: auth and enable vpn error:{0}", ex.Message);
				}
			}

			await dashboardManager.AuthenticateUser(new AuthenticationRequestEntity
			{
				EnryptedPassword = SelectedNASEntry.NASEntryProperties.Password,
				RemoteIP = GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false),
				UserName = SelectedNASEntry.NASEntryProperties.UserName
			}, null, true).ContinueWith(taskCompletion =>
			{
				// On a fault, only an HttpRequireRedirectExpcetion among the inner exceptions is
				// acted on. If the user agrees and the redirect goes from plain to https, secure
				// sign-in is switched on at the redirect's port and a retry is queued. Any other
				// fault just yields false.
				if (taskCompletion.IsFaulted)
				{
					// we want to check for HTTPS redirect first, we'll ignore all other errors
					if (taskCompletion.Exception != null && taskCompletion.Exception.InnerExceptions != null)
					{
						int index = -1;
						for (int i = 0; i < taskCompletion.Exception.InnerExceptions.Count; i++)
						{
							if (taskCompletion.Exception.InnerExceptions[i] is HttpRequireRedirectExpcetion)
							{
								index = i;
								break;
							}
						}
						if (index != -1)
						{
							var exception = (HttpRequireRedirectExpcetion)taskCompletion.Exception.InnerExceptions[index];
							if (exception.redirectLocation != null)
							{
								bool retValue = ShowMessageBox(Strings.SSL_Error_Redirect);
								if (retValue)
								{
									if (!SelectedNASEntry.NASEntryProperties.SecureSignIn && exception.redirectLocation.Scheme == "https")
									{
										SelectedNASEntry.NASEntryProperties.SecureSignIn = true;
										// Port derivation runs after SecureSignIn is turned on, so
										// the displayed ports switch to secure values before the
										// redirect port overwrites them. For example, a redirect
										// to https port 5001 with manual ports sets both secure
										// ports and both user ports to 5001.
										SetLANAndInternetPortValues();
										SelectedNASEntry.NASEntryProperties.InternetSecurePort = SelectedNASEntry.NASEntryProperties.LANSecurePort = exception.redirectLocation.Port;
										// if detect automatically, we'll use our port number, otherwise, we have to redirect to the same port we just tried
										if (!SelectedNASEntry.NASEntryProperties.DetectPortAutomatically)
										{
											SelectedNASEntry.NASEntryProperties.InternetPortUser =
												SelectedNASEntry.NASEntryProperties.LANPortUser = exception.redirectLocation.Port;
										}
										savedNASManager.UpdateNASEntry(SelectedNASEntry, UpdateNASEntryType.ConnectionPorts);
										bNeedRedirect = true;
									}
								}
							}
						}
					}
					result = false;
				}
				else if (taskCompletion.IsCompleted)
				{
					if (taskCompletion.Result.ServiceOperationResult == ServiceOperationResult.Success)
					{
						var authResult = taskCompletion.Result;
						if (authResult.Data.AuthenticationPassed == "1")
						{
							sessionID = authResult.Data.SessionId;
							// IsAdmin and AuthenticationPassed arrive as strings; only "1" counts
							// as true.
							isAdmin = authResult.Data.IsAdmin == "1" ? true : false;
						}
						else if (authResult.Data.Need2StepVerification == "1")
						{
							need2SV = true;
							int.TryParse(authResult.Data.LostPhone, out lostPhone);
							securityQuestion = authResult.Data.SecurityQuestion;
							int retryTimes;
							int.TryParse(authResult.Data.RetryCount, out retryTimes);
							int retryLimit;
							int.TryParse(authResult.Data.RetryLimit, out retryLimit);
							// The challenge details are kept so Do2StepVerification can show them;
							// for example RetryCount "1" with RetryLimit "5" leaves noMoreRetry
							// false.
							noMoreRetry = retryTimes >= retryLimit;
						}
					}
					else if (taskCompletion.Result.ServiceOperationResult == ServiceOperationResult.ConnectionError)
					{
						// auto detect failed
						if (SelectedNASEntry.NASEntryProperties.DetectPortAutomatically)
						{
							// A connection error with automatic detection flips between two ports.
							// Region 0 tries 8080 then 5000 (443 then 5001 for secure sign-in);
							// region 1 tries 5000 then 8080 (5001 then 443). Only the first step
							// sets a retry; the second just flips the port back. For example, in
							// region 0 a failure on 8080 moves to 5000 and retries, a failure on
							// 5000 sets 8080 and returns false.
							if (!SelectedNASEntry.NASEntryProperties.SecureSignIn && SelectedNASEntry.NASEntryProperties.InternetPortUser != null)
							{
								if (DRAVANIXUserSettings.Default.SelectedRegion == 0)
								{
									// auto detect 8080, if 8080 failed, change to 5000
									if (SelectedNASEntry.NASEntryProperties.InternetPortUser == 8080)
									{
										SelectedNASEntry.NASEntryProperties.InternetPort =
											SelectedNASEntry.NASEntryProperties.InternetPortUser = 5000;

										SelectedNASEntry.NASEntryProperties.LANPort =
											SelectedNASEntry.NASEntryProperties.LANPortUser = 5000;
										bNeedRedirect = true;
									}
									// auto detect 5000, if 5000 failed, change to 8080
									else if (SelectedNASEntry.NASEntryProperties.InternetPortUser == 5000)
									{
										SelectedNASEntry.NASEntryProperties.InternetPort =
											SelectedNASEntry.NASEntryProperties.InternetPortUser = 8080;
										SelectedNASEntry.NASEntryProperties.LANPort =
											SelectedNASEntry.NASEntryProperties.LANPortUser = 8080;

									}
								}
								// international,
								else if (DRAVANIXUserSettings.Default.SelectedRegion == 1)
								{
									// auto detect 5000, if 5000 failed, change to 8080
									if (SelectedNASEntry.NASEntryProperties.InternetPortUser == 5000)
									{
										SelectedNASEntry.NASEntryProperties.InternetPort =
											SelectedNASEntry.NASEntryProperties.InternetPortUser = 8080;

										SelectedNASEntry.NASEntryProperties.LANPort =
											SelectedNASEntry.NASEntryProperties.LANPortUser = 8080;
										bNeedRedirect = true;
									}
									// auto detect 8080, if 8080 failed, change to 5000
									else if (SelectedNASEntry.NASEntryProperties.InternetPortUser == 8080)
									{
										SelectedNASEntry.NASEntryProperties.InternetPort =
											SelectedNASEntry.NASEntryProperties.InternetPortUser = 5000;
										SelectedNASEntry.NASEntryProperties.LANPort =
											SelectedNASEntry.NASEntryProperties.LANPortUser = 5000;
									}
								}
							}
							else if (SelectedNASEntry.NASEntryProperties.SecureSignIn && SelectedNASEntry.NASEntryProperties.InternetSecurePort != null)
							{
								if (DRAVANIXUserSettings.Default.SelectedRegion == 0)
								{
									// auto detect 443, if 443 failed, change to 5001
									if (SelectedNASEntry.NASEntryProperties.InternetSecurePort == 443)
									{
										SelectedNASEntry.NASEntryProperties.InternetSecurePort =
											SelectedNASEntry.NASEntryProperties.InternetPortUser = 5001;

										SelectedNASEntry.NASEntryProperties.LANSecurePort =
											SelectedNASEntry.NASEntryProperties.LANPortUser = 5001;
										bNeedRedirect = true;
									}
									// auto detect 5001, if 5001 failed, change to 443
									else if (SelectedNASEntry.NASEntryProperties.InternetSecurePort == 5001)
									{
										SelectedNASEntry.NASEntryProperties.InternetSecurePort =
											SelectedNASEntry.NASEntryProperties.InternetPortUser = 443;
										SelectedNASEntry.NASEntryProperties.LANSecurePort =
											SelectedNASEntry.NASEntryProperties.LANPortUser = 443;

									}
								}
								// international,
								else if (DRAVANIXUserSettings.Default.SelectedRegion == 1)
								{
									// auto detect 5001, if 5001 failed, change to 443
									if (SelectedNASEntry.NASEntryProperties.InternetSecurePort == 5001)
									{
										SelectedNASEntry.NASEntryProperties.InternetSecurePort =
											SelectedNASEntry.NASEntryProperties.InternetPortUser = 443;

										SelectedNASEntry.NASEntryProperties.LANSecurePort =
											SelectedNASEntry.NASEntryProperties.LANPortUser = 443;
										bNeedRedirect = true;
									}
									// auto detect 443, if 443 failed, change to 5001
									else if (SelectedNASEntry.NASEntryProperties.InternetSecurePort == 443)
									{
										SelectedNASEntry.NASEntryProperties.InternetSecurePort =
											SelectedNASEntry.NASEntryProperties.InternetPortUser = 5001;
										SelectedNASEntry.NASEntryProperties.LANSecurePort =
											SelectedNASEntry.NASEntryProperties.LANPortUser = 5001;
									}
								}
							}
						}
						// result stays true only when a retry follows; the recursive call then
						// decides the outcome.
						if (!bNeedRedirect)
							result = false;
					}
					else
						result = false;
				}
				else
					result = false;
			});
			// This try again until both ports fail
			if (bNeedRedirect)
				return await DoAuthenticateUser(bNeedRedirect);

			// A two-step challenge replaces this result with the one from the verification loop.
			if (need2SV)
				return await Do2StepVerification(lostPhone, securityQuestion, noMoreRetry);

			return new Tuple<bool, string, bool>(result, sessionID, isAdmin);
		}

		/// <summary>
		/// Called between the remote steps of the service setup chain, so a cancelled token stops
		/// the chain before the next call or prompt.
		/// </summary>
		private static void ThrowIfTaskCancelled(CancellationToken token)
		{
			if (token.IsCancellationRequested)
			{
				// Throwing ends the whole chain. EnableDRAVANIXServiceOnNAS rethrows it, and
				// CheckAuthenticationAndGetSettings logs it.
				throw new TaskCanceledException();
			}
		}

		private bool CheckIsTaskCancelled(CancellationToken token)
		{
			if (token.IsCancellationRequested)
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Starts the package install, then polls its status every 5 seconds for at most 20 rounds,
		/// about 100 seconds. COMPLETE with installed and enabled set returns true; FAIL or a
		/// service error stops with false. Setting the counter to 25 ends the loop and leaves it at
		/// 26, so the check after the loop catches only the timeout. Any exception yields false.
		/// </summary>
		private async Task<bool> InstallDRAVANIXServiceQPKG()
		{
			bool installCompleted = false;

			try
			{
				ProgressText = Strings.Dashboard_AttemptingInstallDRAVANIXService;

				var installResult = await dashboardManager.InstallServiceOnNAS(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), DRAVANIXServicePackageName);
				if (installResult.IsInstalled)
				{
					int statusCheckIterationCount = 0;
					while (statusCheckIterationCount < 20)
					{
						var dravanixStatus = await dashboardManager.GetIsServiceInstalledOnNAS(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), DRAVANIXServicePackageName);
						if (dravanixStatus.IsInstalled && dravanixStatus.IsEnabled && dravanixStatus.Status.ToUpper() == "COMPLETE")
						{
							installCompleted = true;
							ProgressText = string.Format(Strings.Installation_Progress_Complete, DRAVANIXServicePackageName);
							statusCheckIterationCount = 25;
						}
						else if (dravanixStatus.Status.ToUpper() == "FAIL")
						{
							ProgressText = string.Format(Strings.Installation_Progress_Fail, DRAVANIXServicePackageName);
							statusCheckIterationCount = 25;
						}
						else if (dravanixStatus.Status.ToUpper() == "DOWNLOAD")
						{
							ProgressText = string.Format(Strings.Installation_Progress_Download, DRAVANIXServicePackageName);
						}
						else if (dravanixStatus.Status.ToUpper() == "INSTALL")
						{
							ProgressText = string.Format(Strings.Installation_Progress_Installing, DRAVANIXServicePackageName);
						}
						else if (dravanixStatus.IsServiceError)
						{
							ProgressText = string.Format(Strings.Installation_Progress_Fail, DRAVANIXServicePackageName);
							statusCheckIterationCount = 25;

						}
						await Task.Delay(5000);
						statusCheckIterationCount++;
					}
					if (statusCheckIterationCount == 20)
					{
						ProgressText = string.Format(Strings.Installation_Progress_Fail, DRAVANIXServicePackageName);
					}
				}
			}
			catch(Exception)
			{

			}
			return installCompleted;
		}

		/// <summary>
		/// Enables the service package on the NAS and reports the outcome in a message box; it
		/// returns true only when the package reports enabled with no service error. Cancellation
		/// is checked before and after the remote call and rethrown, and any other exception
		/// returns false.
		/// </summary>
		private async Task<bool> EnableDRAVANIXServiceOnNAS(CancellationToken token)
		{
			try
			{
				if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.L2TP_IPSecClient)
					ProgressText = string.Format(Strings.Dashboard_EnablingDRAVANIXServiceQPKG, "L2TP");
				else if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.PPTPClient)
					ProgressText = string.Format(Strings.Dashboard_EnablingDRAVANIXServiceQPKG, "PPTP");
				else if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.QBelt_Client)
					ProgressText = string.Format(Strings.Dashboard_EnablingDRAVANIXServiceQPKG, "QBelt");
				else if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.OpenVPN_Client)
					ProgressText = string.Format(Strings.Dashboard_EnablingDRAVANIXServiceQPKG, "OpenVPN");

				ThrowIfTaskCancelled(token);
				var result = await dashboardManager.EnableServiceOnNAS(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), DRAVANIXServicePackageName, token);

				ThrowIfTaskCancelled(token);
				if (result.IsEnabled)
				{
					await ShowMessageBoxOnUIThread(Strings.Dashboard_EnablingDRAVANIXService_Success);
				}
				else if (result.IsServiceError)
				{
					await ShowMessageBoxOnUIThread(Strings.Service_Fail);
				}
				else if (!result.IsEnabled)
				{
					await ShowMessageBoxOnUIThread(Strings.Dashboard_EnablingDRAVANIXService_Fail);
				}
				ProgressText = string.Empty;
				return (!result.IsServiceError) && result.IsEnabled;
				
			}
			catch (TaskCanceledException)
			{
				throw;
			}
			catch (Exception exc)
			{
				ProgressText = string.Empty;
				Logger.LogError("Error while enabling DRAVANIX service", exc);
				return false;
			}
		}

		/// <summary>
		/// Maps each client protocol to its server counterpart for the NAS calls. Any other value,
		/// including OpenVPNClient, gives 0.
		/// </summary>
		private int ConvertToVPNServerType(long clientType)
		{
			int serverType = 0;
			if (clientType == (long)NASAPIConfigType.QBelt_Client)
				serverType = (int)NASAPIConfigType.QBeltServer;
			else if (clientType == (long)NASAPIConfigType.PPTPClient)
				serverType = (int)NASAPIConfigType.PPTPServer;
			else if (clientType == (long)NASAPIConfigType.L2TP_IPSecClient)
				serverType = (int)NASAPIConfigType.L2TP_IPSecServer;
			else if (clientType == (long)NASAPIConfigType.OpenVPN_Client)
				serverType = (int)NASAPIConfigType.OpenVPNServer;

			return serverType;
		}

		/// <summary>
		/// Checks whether the signed-in account has VPN privilege on the NAS. If it does not, the
		/// user is asked, and on yes the privilege is updated and canConnect is set to true without
		/// reading a result from the update call.
		/// </summary>
		private async Task<bool> CheckDRAVANIXServicePrivilegeAndEnabled(CancellationToken token)
		{
			string account = SelectedNASEntry.NASEntryProperties.UserName;
			var canConnect = await dashboardManager.CheckVPNPrivilege(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), account, ConvertToVPNServerType(SelectedNASEntry.NASEntryProperties.VPNType.Value));

			if (!canConnect)
			{
				ThrowIfTaskCancelled(token);
				var confirmationResult = await ShowMessageBoxOnUIThread(string.Format(Strings.NAS_Setup_Ask_Privileges), MessageBoxTypeOptions.YesNoConfirmation);
				if (confirmationResult)
				{

					ThrowIfTaskCancelled(token);
					ProgressText = Strings.NAS_Setup_Update_Privileges;
					await dashboardManager.UpdateVPNPrivilege(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), account);
					canConnect = true;
				}
			}
			return canConnect;
		}

		/// <summary>
		/// Gets the service package and VPN server ready. Not installed: an admin is offered an
		/// install, while a non-admin gets a warning and skipAuthCheck. Installed but too old for
		/// QBelt: stop. Installed but disabled: an admin is offered enabling. It then checks the
		/// VPN server and enables it if needed, returning whether the server ends up enabled.
		/// </summary>
		private async Task<bool> CheckDRAVANIXServiceInstalledAndEnabled(bool isAdmin, CancellationToken token)
		{
			bool confirmationResult = false;
			bool isinstallSuccessful = false;
			bool isVPNServerEnabled = false;
			bool isVersionSupport = false;
			bool askEnableQbelt = true;

			var dravanixStatus = await dashboardManager.GetIsServiceInstalledOnNAS(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), DRAVANIXServicePackageName);
			if ((dravanixStatus.IsInstalled) && !string.IsNullOrEmpty(dravanixStatus.Version))
			{
				// The major version is the first character of Version; for example "2.1.0" gives
				// 2, which is supported, and "1.9" gives 1, which is not.
				int nMajorVersion = Int32.Parse(dravanixStatus.Version.Substring(0, 1));
				if (nMajorVersion >= 2)
					isVersionSupport = true;
			}
			if (!dravanixStatus.IsInstalled)
			{
				if (isAdmin)
				{
					ThrowIfTaskCancelled(token);
					confirmationResult = await ShowMessageBoxOnUIThread(string.Format(Strings.NASSetup_DRAVANIX_NotInstalled_Admin, SelectedVPNProtocol.EnumDescription), MessageBoxTypeOptions.InstallConfirmation);
					if (confirmationResult)
					{
						ThrowIfTaskCancelled(token);
						isinstallSuccessful = await InstallDRAVANIXServiceQPKG();
						//no need ask enabel qbelt, because it has been enabled when install by zenratec
						askEnableQbelt = false;
						if (isinstallSuccessful)
						{
							dravanixStatus = await dashboardManager.GetIsServiceInstalledOnNAS(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), DRAVANIXServicePackageName);
							if ((dravanixStatus.IsInstalled) && !string.IsNullOrEmpty(dravanixStatus.Version))
							{
								int nMajorVersion = Int32.Parse(dravanixStatus.Version.Substring(0, 1));
								if (nMajorVersion >= 2)
									isVersionSupport = true;
							}
						}
					}
				}
				else
				{
					WarningMessage = Strings.NASSetup_QVPNQPKG_NotEnabled;
					skipAuthCheck = true;
					return false;
				}
			}
			//not dravanix  version not support
			if (dravanixStatus.IsInstalled&&!isVersionSupport&&SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.QBelt_Client)
			{
				await ShowMessageBoxOnUIThread(Strings.Dashboard_DRAVANIX_Version_Unsupport_Change_NAS, MessageBoxTypeOptions.GenericMessage);
				return false;
			}

			if (dravanixStatus.IsInstalled && dravanixStatus.IsEnabled)
			{
				isinstallSuccessful = true;
			}
			else if (dravanixStatus.IsInstalled && isVersionSupport && !dravanixStatus.IsEnabled)
			{
				if (isAdmin)
				{
					ThrowIfTaskCancelled(token);
					confirmationResult = await ShowMessageBoxOnUIThread(string.Format(Strings.NASSetup_QVPNQPKG_NotEnabled_Admin, SelectedVPNProtocol.EnumDescription), MessageBoxTypeOptions.EnableConfirmation);
					if (confirmationResult)
					{
						ThrowIfTaskCancelled(token);
						isinstallSuccessful = await EnableDRAVANIXServiceOnNAS(token);
						askEnableQbelt = false;

					}
				}
				else
				{
					WarningMessage = Strings.NASSetup_QVPNQPKG_NotEnabled;
					skipAuthCheck = true;
					return false;
				}
			}
			else if (dravanixStatus.IsServiceError)
			{
				await ShowMessageBoxOnUIThread(string.Format(Strings.Dashboard_ServiceErrorCheckingDRAVANIXStatus, DRAVANIXServicePackageName));
				isinstallSuccessful = false;
			}
			if (isinstallSuccessful)
			{
				ThrowIfTaskCancelled(token);
				int nVPNServerType = ConvertToVPNServerType(SelectedNASEntry.NASEntryProperties.VPNType.Value);
				isVPNServerEnabled = await dashboardManager.CheckVPNServerEnabled(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), nVPNServerType);
				if (!isVPNServerEnabled)
				{
					// When the package was just installed or enabled, askEnableQbelt is false and
					// confirmationResult is forced true, so the server is enabled without another
					// prompt.
					if (askEnableQbelt)
					{
						if (isAdmin)
						{
							ThrowIfTaskCancelled(token);
							confirmationResult = await ShowMessageBoxOnUIThread(string.Format(Strings.NASSetup_DRAVANIX_NotEnabled_Admin, SelectedVPNProtocol.EnumDescription), MessageBoxTypeOptions.EnableConfirmation);
						}
						else
						{
							WarningMessage = string.Format(Strings.NASSetup_VPNServer_NotEnabled, SelectedVPNProtocol.EnumDescription);
							skipAuthCheck = true;
							return false;
						}
					}
					else
						confirmationResult = true;
					if (confirmationResult)
					{

						ThrowIfTaskCancelled(token);
						if(SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.L2TP_IPSecClient)
							ProgressText = string.Format(Strings.Dashboard_EnablingVPNServer, "L2TP");
						else if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.PPTPClient)
							ProgressText = string.Format(Strings.Dashboard_EnablingVPNServer, "PPTP");
						else if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.QBelt_Client)
							ProgressText = string.Format(Strings.Dashboard_EnablingVPNServer, "QBelt");
						else if (SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.OpenVPN_Client)
							ProgressText = string.Format(Strings.Dashboard_EnablingVPNServer, "OpenVPN");

						isVPNServerEnabled = await dashboardManager.EnableVPNServer(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), nVPNServerType);
					}
				}

			}

			if (isinstallSuccessful)
			{
				return isVPNServerEnabled;
			}
			else
			{
				// Any path where the package did not end up ready, including a declined install,
				// shows the generic creation error here.
				await ShowMessageBoxOnUIThread(Strings.Dashboard_ErrorCreatingVPN);
			}

			return false;
		}

		/// <summary>
		/// Copies the NAS server's settings into the entry: port and pre-shared key for QBelt,
		/// encryption and authentication for OpenVPN_Client, authentication and pre-shared key for
		/// L2TP. It returns false when a copied value draws non-empty text from the entry's string
		/// indexer, so the save is not run; a zero type or null settings also give false.
		/// </summary>
		private async Task<bool> GetVPNServiceSettings(CancellationToken token)
		{
			long clientType = SelectedNASEntry.NASEntryProperties.VPNType.Value;
			int serverType = ConvertToVPNServerType(clientType);
			

			if (clientType != 0)
			{
				var settings = await dashboardManager.GetVPNServiceSettings(currentSid, GenericHelper.GetNASUriWithPortNumber(SelectedNASEntry, false), serverType);

				if (settings != null)
				{
					if (clientType == (long)NASAPIConfigType.QBelt_Client)
					{
						selectedNASEntry.VPNPort = settings.VPNPort;
						selectedNASEntry.NASEntryProperties.PreSharedKey = settings.PSK;
						if (!string.IsNullOrEmpty(selectedNASEntry.NASEntryProperties["PreSharedKey"]))
							return false;
						if (!string.IsNullOrEmpty(selectedNASEntry["VPNPort"]))
							return false;

					}
					else if (clientType == (long)NASAPIConfigType.OpenVPN_Client)
					{
						selectedNASEntry.NASEntryProperties.Encryption = settings.EncryptIndex;
						// The server's auth index is translated through
						// NASEntryModel.AuthenticationTypeMapping before being stored as a number.
						selectedNASEntry.NASEntryProperties.Authentication = (long)NASEntryModel.AuthenticationTypeMapping[settings.AuthIndex];
					}
					else if (clientType == (long)NASAPIConfigType.L2TP_IPSecClient)
					{
						selectedNASEntry.NASEntryProperties.Authentication = (long)NASEntryModel.AuthenticationTypeMapping[settings.AuthIndex];
						selectedNASEntry.NASEntryProperties.PreSharedKey = settings.PSK;
						if (!string.IsNullOrEmpty(selectedNASEntry.NASEntryProperties["PreSharedKey"]))
							return false;
					}
					else if (clientType == (long)NASAPIConfigType.PPTPClient)
					{
						// Nothing for PPTP for now
					}
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Runs the server check that must succeed before a new profile is saved, and returns true
		/// only when the settings were fetched. Every failure path that sets a warning also sets
		/// skipAuthCheck, so the next press saves directly with the values the user enters.
		/// Exceptions, including cancellation, are logged and return false, and the loading state
		/// is left for the caller to clear.
		/// </summary>
		private async Task<bool> CheckAuthenticationAndGetSettings()
		{
			IsLoading = true;
			ProgressText = Strings.NASSetup_Saving;

			string passwordEncoded = string.Empty;

			// The password is encoded into the entry before login because DoAuthenticateUser reads
			// the credentials from the entry.
			passwordEncoded = ExtensionMethods.Base64Encode(Password);

			SelectedNASEntry.NASEntryProperties.Password = passwordEncoded;
			SelectedNASEntry.NASEntryProperties.StaySignedIn = StaySignedIn;

			try
			{
				Tuple<bool, string, bool> authResult = await DoAuthenticateUser(false);
				if (authResult.Item1)
				{
					if (string.IsNullOrEmpty(authResult.Item2))
					{
						if (Mode == NASSetupPageMode.SaveDiscovered)
						{
							await ShowMessageBoxOnUIThread(Strings.Create_Profile_AuthFail);
						}
						else
						{
							await ShowMessageBoxOnUIThread(Strings.Dashboard_ErrorCreatingVPN);
						}
						WarningMessage = Strings.NASSetup_DRAVANIX_fill_to_Add;
						skipAuthCheck = true;
					}
					else
					{
						// A new token source is stored in the static field for each check, and its
						// token is passed down through the whole service chain.
						cancellationTokenQTH = new CancellationTokenSource();

						CancellationToken token = cancellationTokenQTH.Token;

						currentSid = authResult.Item2;
						bool isAdmin = authResult.Item3;

						//do check dravanix and privilege first
						bool isServiceReady = await CheckDRAVANIXServiceInstalledAndEnabled(isAdmin, token);
						if (isServiceReady)
						{
							// Only an admin session goes on to the privilege check and settings
							// fetch; a non-admin whose service is already ready still gets the
							// fill-in warning.
							if (isAdmin)
							{
								// Check account has perssion
								var canConnect = await CheckDRAVANIXServicePrivilegeAndEnabled(token);

								if (canConnect)
								{
									return await GetVPNServiceSettings(token);
								}
								else
								{
									WarningMessage = Strings.NASSetup_DRAVANIX_fill_to_Add;
									skipAuthCheck = true;
								}
							}
							else
							{
								WarningMessage = Strings.NASSetup_DRAVANIX_fill_to_Add;
								skipAuthCheck = true;
							}
						}
					}
				}
				else
				{
					WarningMessage = Strings.Create_Profile_NAS_not_Reachable;
					skipAuthCheck = true;
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Createing Profile: auth and enable vpn error:{0}", ex.Message);
			}
			return false;
		}

		/// <summary>
		/// A new profile that has not yet skipped the check goes through
		/// CheckAuthenticationAndGetSettings first; edit mode, or a profile that already failed the
		/// check once, saves straight away. Exceptions from the save are logged here because this
		/// handler is async void.
		/// </summary>
		private async void SaveSelectedNASEntryCommandExecute()
		{
			if (!IsEditMode && !skipAuthCheck)
			{
				if (SelectedVPNProtocol.EnumValue == NASAPIConfigType.OpenVPNClient.ToString() && string.IsNullOrEmpty(DRAVANIXUserSettings.Default.OpenVPNConfigPath))
				{
					if (!ShellViewModel.CheckOpenVPNPath())
					{
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
						{
							var dialogService = Container.Resolve<IDialogService>();
							dialogService.ShowConfirmationBoxAsDialog(Strings.NASSup_No_OpenVPN, "https://openvpn.net/community-downloads/", MessageBoxTypeOptions.GenericMessage, (x) =>
							{

							});

						}));
						return;
					}
				}

				SelectedNASEntry.NASEntryType = (long)GetNASEntryTypeBasedOnMode();

				//do login and check privileges
				bool canSave = await CheckAuthenticationAndGetSettings();
				if (canSave)
				{
					try
					{
						await DoSaveNasEntry();
					}
					catch (Exception ex)
					{
						Logger.LogError("Error while enabling DRAVANIX service", ex);
					}
				}
				else
				{
					// After a failed check that set skipAuthCheck, the extra fields are shown so
					// the user can fill in what the server could not supply.
					if (skipAuthCheck)
					{
						ShowAdditionalSettings();
					}
					IsLoading = false;
					ProgressText = string.Empty;
				}
			}
			else
			{
				try
				{
					await DoSaveNasEntry();
				}
				catch (Exception ex)
				{
					Logger.LogError("Error while saving NAS profile", ex);
				}
			}
		}

		private async Task FetchAndSaveCountryWhenNASAddedManually()
		{
			Tuple<string, string, double, double> countryAPIResponse = new Tuple<string, string, double, double>(string.Empty, string.Empty, 0, 0);

			if (Regex.Match(SelectedNASEntry.IPAddress, PRIVATEIP_REGEX).Success)
			{
				countryAPIResponse = await savedNASManager.GetCountryForNASIPAddress(string.Empty, true);
			}
			else
			{
				countryAPIResponse = await savedNASManager.GetCountryForNASIPAddress(SelectedNASEntry.IPAddress, false);
			}

			SelectedNASEntry.Country = countryAPIResponse.Item1;
			SelectedNASEntry.CountryCode = countryAPIResponse.Item2;

			SelectedNASEntry.Latitude = (decimal)countryAPIResponse.Item3;
			SelectedNASEntry.Longitude = (decimal)countryAPIResponse.Item4;
		}

		private async Task GetLatencyValueForNAS(NASEntryModel nasEntry)
		{
			// The helper averages up to 3 tries. Positive infinity means no reply, in which case
			// Latency is cleared to null.
			double pingResult = await GenericHelper.PingTimeAverage(nasEntry.IPAddress, reTryTimes: 3);
			if (pingResult != double.PositiveInfinity)
			{
				nasEntry.Latency = (decimal)pingResult;
			}
			else
			{
				nasEntry.Latency = null;
			}
		}

		/// <summary>
		/// Rebuilds the encryption list: None only when hasEncrypt is false, Medium and High when
		/// it is true. It then selects the last item added, which through SelectedEncrypt writes
		/// that level into the entry.
		/// </summary>
		protected void UpdateEncrypts(bool hasEncrypt)
		{

			VpnEncrypts.Clear();
			if (VpnEncrypts.Count == 0)
			{
				NASEnumDisplayEntity lastAdded = null;
				foreach (var enumValue in EnumsHelper.GetEnumAndDescriptionValues(typeof(EncryptionLevel)))
				{
					if (hasEncrypt)
					{
						if (enumValue.Key != EncryptionLevel.Medium.ToString() && enumValue.Key != EncryptionLevel.High.ToString())
						{
							continue;
						}
					}
					else
					{
						if (enumValue.Key != EncryptionLevel.None.ToString())
						{
							continue;
						}
					}

					NASEnumDisplayEntity vpnEncrypt = new NASEnumDisplayEntity
					{
						EnumDescription = enumValue.Value,
						EnumValue = enumValue.Key
					};

					VpnEncrypts.Add(vpnEncrypt);

					lastAdded = vpnEncrypt;
				}
				SelectedEncrypt = lastAdded;
			}
			RaisePropertyChanged("VpnEncrypts");
		}

		private void ShowAlreadyExistsMessageBox()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				var dialogService = Container.Resolve<IDialogService>();
				dialogService.ShowConfirmationBoxAsDialog(Strings.Duplicate_NAS_Message, MessageBoxTypeOptions.GenericMessage, null);
			}));
		}

		/// <summary>
		/// Maps the page mode to the stored entry type; a mode not listed keeps Default.
		/// </summary>
		private NASEntryTypeEnum GetNASEntryTypeBasedOnMode()
		{
			NASEntryTypeEnum entryTypeToReturn = NASEntryTypeEnum.Default;

			switch (Mode)
			{
				case NASSetupPageMode.SaveDiscovered:
				case NASSetupPageMode.EditDiscovered:
					entryTypeToReturn = NASEntryTypeEnum.Discovered;
					break;

				case NASSetupPageMode.AddManually:
				case NASSetupPageMode.EditAddedManually:
					entryTypeToReturn = NASEntryTypeEnum.AddedManually;
					break;

				case NASSetupPageMode.EditImportedFromQID:
					entryTypeToReturn = NASEntryTypeEnum.ImportedFromQID;
					break;
			}

			return entryTypeToReturn;
		}

		/// <summary>
		/// Rebuilds the encryption dictionary from the stored Authentication number: 0 gives None
		/// only, 4 gives Medium and High, and any other or missing value gives an empty set.
		/// Outside navigation, the stored encryption is cleared so the user has to choose again.
		/// </summary>
		private void AuthenticationChangedCommandExecute()
		{
			if (!isNavigatedFrom)
			{
				Dictionary<string, string> encryptionTypeEnumDuplicateDictionary = new Dictionary<string, string>();

				if (!isNavigating)
				{
					SelectedNASEntry.NASEntryProperties.Encryption = null;
				}
				if (SelectedNASEntry.NASEntryProperties.Authentication.HasValue)
				{
					if (SelectedNASEntry.NASEntryProperties.Authentication.Value == 0)
					{
						encryptionTypeEnumDuplicateDictionary.Add(EncryptionLevel.None.ToString(), EncryptionLevel.None.GetDescription());
					}
					else if (SelectedNASEntry.NASEntryProperties.Authentication.Value == 4)
					{
						encryptionTypeEnumDuplicateDictionary.Add(EncryptionLevel.Medium.ToString(), EncryptionLevel.Medium.GetDescription());
						encryptionTypeEnumDuplicateDictionary.Add(EncryptionLevel.High.ToString(), EncryptionLevel.High.GetDescription());
					}
				}
				// Assigning null first makes SetProperty see a change even if an equal dictionary
				// were passed, and the explicit raise covers the same case.
				EncryptionTypeEnumDictionary = null;
				EncryptionTypeEnumDictionary = encryptionTypeEnumDuplicateDictionary;
				RaisePropertyChanged("EncryptionTypeEnumDictionary");
			}
		}

		/// <summary>
		/// Derives the displayed ports. For a user change with automatic detection, it shows the
		/// stored secure or plain ports when they are above 0, or else region defaults (region 0:
		/// 443 or 8080, other regions: 5001 or 5000). It then fills the entry's user ports only
		/// where they are null or 0.
		/// </summary>
		private void SetLANAndInternetPortValues()
		{
			NASEntryPropertiesModel entryPropertyModel = SelectedNASEntry.NASEntryProperties;

			if (!isNavigating)
			{
				if (entryPropertyModel.DetectPortAutomatically)
				{
					if (entryPropertyModel.SecureSignIn)
					{
						LANPortUser = (entryPropertyModel.LANSecurePort != null && entryPropertyModel.LANSecurePort > 0) ? entryPropertyModel.LANSecurePort : (DRAVANIXUserSettings.Default.SelectedRegion == 0 ? 443 : 5001);
						InternetPortUser = (entryPropertyModel.InternetSecurePort != null && entryPropertyModel.InternetSecurePort > 0) ? entryPropertyModel.InternetSecurePort : (DRAVANIXUserSettings.Default.SelectedRegion == 0 ? 443 : 5001);
					}
					else
					{
						LANPortUser = (entryPropertyModel.LANPort != null && entryPropertyModel.LANPort > 0) ? entryPropertyModel.LANPort : (DRAVANIXUserSettings.Default.SelectedRegion == 0 ? 8080 : 5000);
						InternetPortUser = (entryPropertyModel.InternetPort != null && entryPropertyModel.InternetPort > 0) ? entryPropertyModel.InternetPort : (DRAVANIXUserSettings.Default.SelectedRegion == 0 ? 8080 : 5000);
					}
				}
				//in case NAS server not return this data
				if (entryPropertyModel.LANPortUser == null || entryPropertyModel.LANPortUser == 0)
					entryPropertyModel.LANPortUser = LANPortUser;
				if (entryPropertyModel.InternetPortUser == null || entryPropertyModel.InternetPortUser == 0)
					entryPropertyModel.InternetPortUser = InternetPortUser;
			}
			else
			{
				// While loading, manual ports show the entry's user ports, and automatic ports
				// show the plain ports, except for AddManually.
				if (!entryPropertyModel.DetectPortAutomatically)
				{
					LANPortUser = entryPropertyModel.LANPortUser;
					InternetPortUser = entryPropertyModel.InternetPortUser;
				}
				else
				{
					// AddManually writes region defaults into every stored port. The later
					// assignment wins, so the displayed and user ports end up on the plain value;
					// for region 1 that gives secure ports 5001, and plain and user ports 5000.
					if (Mode == NASSetupPageMode.AddManually)
					{
						if (DRAVANIXUserSettings.Default.SelectedRegion == 0)
						{
							entryPropertyModel.LANSecurePort = LANPortUser = 443;
							entryPropertyModel.InternetSecurePort = InternetPortUser = 443;

							entryPropertyModel.LANPort = LANPortUser = 8080;
							entryPropertyModel.InternetPort = InternetPortUser = 8080;

						}
						else
						{
							entryPropertyModel.LANSecurePort = LANPortUser = 5001;
							entryPropertyModel.InternetSecurePort = InternetPortUser = 5001;

							entryPropertyModel.LANPort = LANPortUser = 5000;
							entryPropertyModel.InternetPort = InternetPortUser = 5000;
						}

						entryPropertyModel.LANPortUser = LANPortUser;
						entryPropertyModel.InternetPortUser = InternetPortUser;
					}
					else
					{
						LANPortUser = entryPropertyModel.LANPort;
						InternetPortUser = entryPropertyModel.InternetPort;
					}
				}
			}
		}
		#endregion

		public string Error
		{
			// Only field-level errors from the indexer are reported; the object-level error is
			// always null.
			get { return null; }
		}

		/// <summary>
		/// Only Password and OpenVPNFilePath are checked. Each result is also recorded or removed
		/// in the base error list, so the check at save time sees it. A file path is required only
		/// in edit mode or after a skipped check, for OpenVPNClient with auto config off. The
		/// empty-password text is reused for that message.
		/// </summary>
		public string this[string columnName]
		{
			get
			{

				string result = string.Empty;

				switch (columnName)
				{
					case "Password":
						if ((StaySignedIn == true) && (string.IsNullOrWhiteSpace(Password)))
						{
							result = Strings.Password_Empty;
						}
						break;
						case "OpenVPNFilePath":
						if ((IsEditMode) || (skipAuthCheck))
						{
							if ((SelectedNASEntry.NASEntryProperties.VPNType == (long)NASAPIConfigType.OpenVPNClient) && !AutoOpenVPNConfig && string.IsNullOrWhiteSpace(OpenVPNFilePath))
							{
								result = Strings.Password_Empty;
							}
						}
						break;

					default:
						break;
				}
				if (result != string.Empty)
				{
					AddOrUpdateValidationErrors(columnName, result);
				}
				else if (result == string.Empty)
				{
					RemoveValidationErrorIfExist(columnName);
				}
				return result;
			}
		}

		public bool IsEditable
		{
			get { return isEditable; }
			set { SetProperty(ref isEditable, value); }
		}

		public ICommand PasswodKeyDownCommand { get; private set; }
		public ICommand PasswodMouseDownCommand { get; private set; }

		/// <summary>
		/// The first key press in a locked password field discards the loaded password and unlocks
		/// editing, so the stored password gets replaced rather than edited.
		/// </summary>
		private void ExecutePasswodKeyDownCommand()
		{
			if (!IsEditable)
			{
				Password = String.Empty;
				IsEditable = true;
			}
		}

		/// <summary>
		/// A click behaves like the key handler, so either way of entering a locked field clears
		/// it.
		/// </summary>
		private void ExecutePasswodMouseDownCommand()
		{
			if (!IsEditable)
			{
				Password = String.Empty;
				IsEditable = true;
			}
		}

		public bool IsPasswordBoxVisible
		{
			get { return isPasswordBoxVisible; }
			set { SetProperty(ref isPasswordBoxVisible, value); }
		}
		public bool IsPasswordTextBoxVisible
		{
			get { return isPasswordTextBoxVisible; }
			set { SetProperty(ref isPasswordTextBoxVisible, value); }
		}

		public bool StaySignedIn
		{
			get { return staySignedIn; }
			set
			{
				SetProperty(ref staySignedIn, value);
				// Raising Password makes the view re-run the indexer's Password check, which
				// depends on this flag.
				RaisePropertyChanged("Password");
				PasswordBoxErrorText = StaySignedIn && string.IsNullOrWhiteSpace(Password) ? Strings.Password_Empty : null;
			}
		}

		#region Two Steps APIs
		private bool connectImmediatelySelected;
		/// <summary>
		/// Forced on when editing the connection protocol; after a successful save, DoSaveNasEntry
		/// then navigates to the dashboard with the entry to connect.
		/// </summary>
		public bool ConnectImmediatelySelected
		{
			get { return connectImmediatelySelected; }
			set { SetProperty(ref connectImmediatelySelected, value); }
		}

		#endregion

		#region variables
		private readonly ISavedNASEntryManager savedNASManager;
		private readonly IDashboardManager dashboardManager;
		private bool isEditable;
		private bool isPasswordBoxVisible = false;
		private bool isPasswordTextBoxVisible = false;
		private bool staySignedIn;

		/// <summary>
		/// Set after a failed server check or config-file step. It makes the next save skip the
		/// check, keeps the extra fields visible and switches on the file-path check; OnNavigatedTo
		/// clears it.
		/// </summary>
		private bool skipAuthCheck = false;
		/// <summary>
		/// Session id from the last successful login. SaveOpenVPNPConfigFile reuses it for the
		/// download, and each navigation clears it.
		/// </summary>
		string currentSid;
		string oldEntryName;
		string openVPNFilePath;
		bool autoOpenVPNConfig;

		/// <summary>
		/// Static, so it is shared by all instances; every server check replaces it with a new
		/// source.
		/// </summary>
		private static CancellationTokenSource cancellationTokenQTH;
		/// <summary>
		/// Package name passed to the install, enable and status calls and used in their progress
		/// texts.
		/// </summary>
		private readonly string DRAVANIXServicePackageName = "DRAVANIX";

		#endregion
	}
}
