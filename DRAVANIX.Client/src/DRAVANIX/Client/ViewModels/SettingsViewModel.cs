/*
 * Backs a settings screen with connection, DNS, region and log pages. The constructor and
 * OnNavigatedTo copy DRAVANIXUserSettings.Default into bindable properties, and the data-bound
 * setters update those properties. Per-page save commands copy the values back and call Save, and
 * each cancel command may prompt, revert and then publish PopViewStackEvent to close the page. Two
 * checks gate the save commands: IsDNSValidationFailed checks the manual DNS address, and the
 * IDataErrorInfo indexer checks KeepLogsForDays. The class also loads the logged-in QIDs and their
 * NAS profiles from ISavedNASEntryManager. The QIDs must load first, and the sign-in and logout
 * commands reload these lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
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
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Model.Settings;
using DRAVANIX.Client.Services;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.Common;

namespace DRAVANIX.Client.ViewModels
{
    /// <summary>
    /// View model for the settings screen. Edits are held in its own properties and are written to
    /// DRAVANIXUserSettings only by the save commands. IsChangeInConnection tracks whether there are
    /// unsaved edits on the connection, DNS and log pages.
    /// </summary>
    public class SettingsViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// Text of the last save or delete result. Its setter hides the validation banner whenever
        /// the new text is not blank.
        /// </summary>
        private string confirmationMessage;
        private bool isManualDNSSelected;
        /// <summary>
        /// Backing field of SelectManualDNS. That setter copies the value into IsManualDNSSelected,
        /// but setting IsDefaultDNSSelected to true clears only isManualDNSSelected, so the two
        /// fields can differ.
        /// </summary>
        private bool selectManualDNS;
        private bool isDNSValidationFailed;
        private string manualDNSAddress;
        private const string IPADDRESSREGEX = @"((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)";
        /// <summary>
        /// Stored maximum log size captured in OnNavigatedTo. After a save it is compared with the
        /// newly stored size to decide whether to trim files. It is in KB, since the trimming code
        /// multiplies it by 1024.
        /// </summary>
        private int maximumLogFileSize;
        /// <summary>
        /// Folder name passed to DRAVANIXLogManager.GetFilesFromOfDirectory when trimming or
        /// clearing log files.
        /// </summary>
        private const string LogFolderName = "DebugLog";
        private ObservableCollection<NASEntryModel> nasEntriesZENRATECCloud;
        private bool isGroupEnabled;
        /// <summary>
        /// Default collection view of NASEntriesZENRATECCloud. It is replaced each time that
        /// collection is replaced.
        /// </summary>
        private ICollectionView view;
        private ObservableCollection<QIDModel> zenratecCloudIds;
        private string selectedConnectionRetryTime;
        private bool doRetryWhenNoResponseFromTunnel;
        private bool doRetryWhenDisconnected;
        private bool doConnectWhenInternetConnection;
        private bool doConnectWhenAppStarts;
        private bool doConnectWhenSystemStarts;
        private bool doSaveConnectionLogs;
        private bool enableAutoCheckForUpdates;
        /// <summary>
        /// Set by LogAndSaveConnectionSettings only when the stored auto-update flag actually
        /// changed. ExecuteSaveConnectionSettingsCommand reads it afterwards to decide whether to
        /// publish UpdateAutoVersionCheckingRequest.
        /// </summary>
        private bool isAutoCheckForUpdatesOptionChanged;
        private bool isDebugLogEnabled;
        private int selectedMaximumLogFileSize;
        /// <summary>
        /// Resolved from Container in the constructor, after the first property assignments. It
        /// supplies the QIDs and NAS profiles and performs QID logout.
        /// </summary>
        private ISavedNASEntryManager savedNASManager;
        /// <summary>
        /// Created lazily by the getter of AllNASEntriesZENRATECCloud, so a read of that property
        /// never returns null.
        /// </summary>
        private List<NASEntryModel> allNASEntriesZENRATECCloud;
        private int selectedTabIndex;
        private bool showValidationErrorMessage;
        private int selectedRegion;
        /// <summary>
        /// Set to true by the SelectedRegion setter on any real change, including the load in the
        /// constructor. Nothing in this class sets it back to false.
        /// </summary>
        private bool isRegionChanged;
        private bool isVPNNotConnected;
        private bool isDefaultDNSSelected;
        /// <summary>
        /// Held as text so the box can keep input that does not parse. The indexer validates it
        /// against the range 7 to 365.
        /// </summary>
        private string keepLogsForDays;
        #endregion

        #region Properties
        /// <summary>
        /// Retry choices, filled in the constructor with "5", "10", "30" and "60".
        /// </summary>
        public List<string> ConnectionRetryTime { get; set; }
        public List<string> LogFilterDays { get; set; }
        /// <summary>
        /// Maps each LogFileSizes enum value to its description, as built by EnumsHelper in the
        /// constructor.
        /// </summary>
        public Dictionary<int, string> LogSizes { get; set; }
        public List<string> Regions { get; set; }

        public string ConfirmationMessage
        {
            get { return this.confirmationMessage; }
            set
            {
                this.SetProperty(ref this.confirmationMessage, value, "ConfirmationMessage");
                // Only a non-blank message hides the banner. The single space set by
                // ExecuteClearAllLogsCommand counts as blank, so it leaves
                // ShowValidationErrorMessage as it was.
                if (!string.IsNullOrWhiteSpace(ConfirmationMessage))
                {
                    ShowValidationErrorMessage = false;
                }
            }
        }

        public bool ShowValidationErrorMessage
        {
            get
            {
                return this.showValidationErrorMessage;
            }

            set
            {
                this.SetProperty(ref this.showValidationErrorMessage, value, "ShowValidationErrorMessage");
            }
        }

        public bool IsDNSValidationFailed
        {
            get
            {
                var fail = IsManualDNSSelected && (string.IsNullOrEmpty(ManualDNSAddress) || (!Regex.Match(ManualDNSAddress, "^" + IPADDRESSREGEX + @"\z").Success));
                if (!fail)
                {
                    try
                    {
                        if (IsManualDNSSelected && ManualDNSAddress.Split('.').Count() == 4 && int.Parse(ManualDNSAddress.Split('.')[0]) > 0 && int.Parse(ManualDNSAddress.Split('.')[0]) < 224)
                        {
                            this.ShowValidationErrorMessage = false;
                        }
                        else if (IsManualDNSSelected)
                        {
                            // Manual DNS is chosen but the first-part check did not pass. When
                            // manual DNS is not chosen, neither branch runs and fail stays false.
                            fail = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from splitting or parsing the address counts as a
                        // validation failure.
                        fail = true;
                    }
                }

                return fail;
            }
        }

        public bool SelectManualDNS
        {
            get
            {
                return this.selectManualDNS;
            }

            set
            {
                // The guard means an equal value changes nothing. Values loaded by the constructor
                // can still set IsChangeInConnection, and OnNavigatedTo clears it again.
                if (!(this.selectManualDNS == value))
                {
                    this.SetProperty(ref this.selectManualDNS, value, "SelectManualDNS");
                    // The IsManualDNSSelected setter sets IsChangeInConnection whether or not its
                    // value changes.
                    this.IsManualDNSSelected = value;
                    this.IsChangeInConnection = true;
                    // The address field and the validation state both depend on the manual flag,
                    // so bindings are told to read them again.
                    this.RaisePropertyChanged("ManualDNSAddress");
                    this.RaisePropertyChanged("IsDNSValidationFailed");
                }
            }
        }

        /// <summary>
        /// This setter has no equality guard. Setting it to true clears the manual flag, the
        /// address and the message; setting it to false changes only this flag.
        /// </summary>
        public bool IsDefaultDNSSelected
        {
            get { return this.isDefaultDNSSelected; }
            set
            {
                SetProperty(ref this.isDefaultDNSSelected, value, "IsDefaultDNSSelected");
                this.RaisePropertyChanged("IsDNSValidationFailed");
                if (value)
                {
                    this.IsManualDNSSelected = false;
                    // Clearing the address sets IsChangeInConnection if an address was present.
                    // Callers that restore stored values therefore set the address after this
                    // flag.
                    this.ManualDNSAddress = string.Empty;
                    this.ConfirmationMessage = string.Empty;
                }
                
            }
        }

        public bool IsManualDNSSelected
        {
            get { return this.isManualDNSSelected; }
            // Any assignment marks IsChangeInConnection, even of an equal value. Code that reverts
            // through this setter clears the flag afterwards where it needs the page to look
            // unchanged.
            set
            {
                this.SetProperty(ref this.isManualDNSSelected, value, "IsManualDNSSelected");
                this.RaisePropertyChanged("ManualDNSAddress");
                this.IsChangeInConnection = true;
            }
        }

        public string ManualDNSAddress
        {
            get { return this.manualDNSAddress; }
            set
            {
                // Read before SetProperty so it compares against the old address. Validation is
                // re-announced on every assignment, but only a real change sets
                // IsChangeInConnection.
                var isAddressChanged = this.ManualDNSAddress != value;
                this.SetProperty(ref this.manualDNSAddress, value, "ManualDNSAddress");
                this.RaisePropertyChanged("IsDNSValidationFailed");

                if (isAddressChanged)
                {
                    this.IsChangeInConnection = true;
                }
            }
        }

        public int SelectedRegion
        {
            get
            {
                return selectedRegion;
            }
            set
            {
                if (!(this.selectedRegion == value))
                {
                    this.SetProperty(ref this.selectedRegion, value, "SelectedRegion");
                    // Also copies the value to the static NASEntryModel.SelectedRegion, which
                    // every NASEntryModel shares.
                    NASEntryModel.SelectedRegion = value;
                    this.isRegionChanged = true;
                }
            }
        }

        #region IDataErrorInfo

        /// <summary>
        /// There is no object-level error; validation is reported per property through the indexer
        /// below.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }
        /// <summary>
        /// Set in OnNavigatedTo from the "IsConnectedParam" navigation parameter.
        /// </summary>
        public bool IsVPNNotConnected
        {
            get { return isVPNNotConnected; }
            set { SetProperty(ref isVPNNotConnected, value, "IsVPNNotConnected"); }
        }
        /// <summary>
        /// WPF calls this indexer for each bound property that validates through IDataErrorInfo.
        /// Only "KeepLogsForDays" is checked: "30" passes, while "5", "400" and "abc" fail. Any
        /// other name returns empty.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                switch (columnName)
                {
                    case "KeepLogsForDays":
                        int days;
                        if (!int.TryParse(KeepLogsForDays, out days) || days < 7 || days > 365)
                        {
                            result = Strings.Settings_KeepLogsForDaysValidation;
                        }
                        break;
                }

                // Records the error under the property name, or removes one recorded before, using
                // the base-class helpers.
                if (result != string.Empty)
                    AddOrUpdateValidationErrors(columnName, result);
                else if (result == string.Empty)
                    RemoveValidationErrorIfExist(columnName);

                return result;
            }
        }
        #endregion IDataErrorInfo

        /// <summary>
        /// Each new collection needs its own default view, so the setter rebuilds View and applies
        /// the grouping again.
        /// </summary>
        public ObservableCollection<NASEntryModel> NASEntriesZENRATECCloud
        {
            get { return nasEntriesZENRATECCloud; }
            set
            {
                SetProperty(ref this.nasEntriesZENRATECCloud, value, "NASEntriesZENRATECCloud");
                // GetDefaultView returns the one default view WPF keeps for this collection
                // instance.
                View = CollectionViewSource.GetDefaultView(this.NASEntriesZENRATECCloud);
                SetGroupProperty();
            }
        }

        /// <summary>
        /// Exposes the default view of NASEntriesZENRATECCloud, which the NASEntriesZENRATECCloud
        /// setter replaces together with the collection.
        /// </summary>
        public ICollectionView View
        {
            get
            {
                return this.view;
            }

            set
            {
                this.view = this.View;
                SetProperty(ref this.view, value, "View");
            }
        }

        /// <summary>
        /// Changing this flag does not regroup by itself. SetGroupProperty reads it the next time
        /// NASEntriesZENRATECCloud is replaced.
        /// </summary>
        public bool IsGroupEnabled
        {
            get { return this.isGroupEnabled; }
            set { SetProperty(ref this.isGroupEnabled, value, "IsGroupEnabled"); }
        }

        public string SelectedConnectionRetryTime
        {
            get
            {
                return selectedConnectionRetryTime;
            }

            set
            {
                if (this.SelectedConnectionRetryTime != value)
                {
                    SetProperty(ref this.selectedConnectionRetryTime, value, "SelectedConnectionRetryTime");
                    this.IsChangeInConnection = true;
                }
            }
        }

        /// <summary>
        /// As with the other connection and log settings below, assigning an equal value neither
        /// raises a notification nor sets IsChangeInConnection.
        /// </summary>
        public bool DoRetryWhenNoResponseFromTunnel
        {
            get { return this.doRetryWhenNoResponseFromTunnel; }
            set
            {
                if (!(this.DoRetryWhenNoResponseFromTunnel == value))
                {
                    SetProperty(ref this.doRetryWhenNoResponseFromTunnel, value, "DoRetryWhenNoResponseFromTunnel");
                    this.IsChangeInConnection = true;
                }
            }
        }

        public bool DoRetryWhenDisconnected
        {
            get { return this.doRetryWhenDisconnected; }
            set
            {
                if (!(this.DoRetryWhenDisconnected == value))
                {
                    SetProperty(ref this.doRetryWhenDisconnected, value, "DoRetryWhenDisconnected");
                    this.IsChangeInConnection = true;
                }
            }
        }

        public bool DoConnectWhenInternetConnection
        {
            get { return this.doConnectWhenInternetConnection; }
            set
            {
                if (!(this.DoConnectWhenInternetConnection == value))
                {
                    SetProperty(ref this.doConnectWhenInternetConnection, value, "DoConnectWhenInternetConnection");
                    this.IsChangeInConnection = true;
                }
            }
        }

        public bool DoConnectWhenAppStarts
        {
            get { return this.doConnectWhenAppStarts; }
            set
            {
                if (!(this.DoConnectWhenAppStarts == value))
                {
                    SetProperty(ref this.doConnectWhenAppStarts, value, "DoConnectWhenAppStarts");
                    this.IsChangeInConnection = true;
                }
            }
        }

        public bool DoConnectWhenSystemStarts
        {
            get { return this.doConnectWhenSystemStarts; }
            set
            {
                if (!(this.DoConnectWhenSystemStarts == value))
                {
                    SetProperty(ref this.doConnectWhenSystemStarts, value, "DoConnectWhenSystemStarts");
                    this.IsChangeInConnection = true;
                }
            }
        }

        public bool DoSaveConnectionLogs
        {
            get { return this.doSaveConnectionLogs; }
            set
            {
                if (!(this.DoSaveConnectionLogs == value))
                {
                    SetProperty(ref this.doSaveConnectionLogs, value, "DoSaveConnectionLogs");
                    this.IsChangeInConnection = true;
                }
            }
        }

        /// <summary>
        /// Unlike the other connection flags, toggling this one does not set IsChangeInConnection.
        /// A change to it alone makes the connection cancel command close the page without a
        /// prompt.
        /// </summary>
        public bool EnableAutoCheckForUpdates
        {
            get { return this.enableAutoCheckForUpdates; }
            set
            {
                if (!(this.EnableAutoCheckForUpdates == value))
                {
                    SetProperty(ref this.enableAutoCheckForUpdates, value, "EnableAutoCheckForUpdates");
                }
            }
        }

        /// <summary>
        /// A plain property with no change notification, shared by the connection, DNS and log
        /// pages. A change on one page makes the cancel prompt appear on another. Leaving the DNS
        /// tab while the flag is set reverts the DNS fields and clears it, even when the edit was
        /// made elsewhere.
        /// </summary>
        public bool IsChangeInConnection
        {
            get;
            set;
        }

        public bool IsDebugLogEnabled
        {
            get { return this.isDebugLogEnabled; }
            set
            {
                if (!(this.IsDebugLogEnabled == value))
                {
                    SetProperty(ref this.isDebugLogEnabled, value, "IsDebugLogEnabled");
                    this.IsChangeInConnection = true;
                }
            }
        }

        /// <summary>
        /// Size limit chosen on the log page. It is compared with the captured maximumLogFileSize
        /// after a save.
        /// </summary>
        public int SelectedMaximumLogFileSize
        {
            get { return this.selectedMaximumLogFileSize; }
            set
            {
                if (!(this.SelectedMaximumLogFileSize == value))
                {
                    SetProperty(ref this.selectedMaximumLogFileSize, value, "SelectedMaximumLogFileSize");
                    this.IsChangeInConnection = true;
                }
            }
        }

        public string KeepLogsForDays
        {
            get
            {
                return keepLogsForDays;
            }

            set
            {
                if (this.KeepLogsForDays != value)
                {
                    SetProperty(ref keepLogsForDays, value, "KeepLogsForDays");
                    this.IsChangeInConnection = true;
                }
            }
        }

        public List<NASEntryModel> AllNASEntriesZENRATECCloud
        {
            get
            {
                // Replaces a null list with an empty one, so every read returns a list.
                if (this.allNASEntriesZENRATECCloud == null)
                {
                    this.allNASEntriesZENRATECCloud = new List<NASEntryModel>();
                }

                return this.allNASEntriesZENRATECCloud;
            }

            set { SetProperty(ref allNASEntriesZENRATECCloud, value, "AllNASEntriesZENRATECCloud"); this.RaisePropertyChanged("IsAnyNASAvailable"); }
        }

        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }
            set
            {
                // Clears the messages and runs the tab-change handler before storing the new
                // index. The handler therefore sees the tab being left: leaving the DNS tab with
                // pending changes reverts the DNS fields.
                if (!(this.selectedTabIndex == value))
                {
                    this.ConfirmationMessage = string.Empty;
                    this.ShowValidationErrorMessage = false;
                    ExecuteTabControlSelectionChangedCommand();
                    this.SetProperty(ref this.selectedTabIndex, value, "SelectedTabIndex");
                }
            }
        }
        public ICommand ResetConfirmationMessageCommand { get; private set; }
        public ICommand RegionChangeMessageCommand { get; private set; }
        public ICommand ClearAllLogsCommand { get; private set; }

        public LogFileSizeModel LogFileSizeModel { get; set; }

        public ICommand ResetSettingsCommand { get; private set; }

        public ICommand SaveSettingsCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ObservableCollection<QIDModel> ZENRATECCloudIds
        {
            get { return zenratecCloudIds; }
            set { SetProperty(ref this.zenratecCloudIds, value, "ZENRATECCloudIds"); }
        }

        public ICommand SaveConnectionSettingsCommand { get; private set; }

        public ICommand CancelConnectionSettingsCommand { get; private set; }

        public ICommand SaveRegionCommand { get; private set; }

        public ICommand CancelRegionCommand { get; private set; }
        public ICommand SaveDnsCommand { get; private set; }

        public ICommand CancelDnsCommand { get; private set; }
        public ICommand SaveLogCommand { get; private set; }

        public ICommand CancelLogCommand { get; private set; }

        public DelegateCommand SignInFromNewAccountCommand { get; set; }
        public ICommand LogoutQIDCommand { get; set; }
        #endregion

        /// <summary>
        /// The setters run during construction with their usual side effects, so loaded values can
        /// set IsChangeInConnection and isRegionChanged. NASEntriesZENRATECCloud is assigned first
        /// so that View exists before anything else uses it.
        /// </summary>
        public SettingsViewModel(ILogger logger) : base(logger)
        {
            this.NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>();
            // The right-hand assignment runs first and sets IsManualDNSSelected. Its result then
            // goes through the SelectManualDNS setter, which copies it into IsManualDNSSelected
            // again if it differs.
            this.SelectManualDNS = this.IsManualDNSSelected = DRAVANIXUserSettings.Default.IsManualDNSSelected;
            // Setting IsDefaultDNSSelected to true empties ManualDNSAddress, so the address is
            // loaded on the next line, after this flag.
            this.IsDefaultDNSSelected = !this.SelectManualDNS;
            this.ManualDNSAddress = DRAVANIXUserSettings.Default.ManualDNSAssigned;
            this.SelectedConnectionRetryTime = DRAVANIXUserSettings.Default.SelectedConnectionRetryTime;
            this.DoRetryWhenNoResponseFromTunnel = DRAVANIXUserSettings.Default.DoRetryWhenNoResponseFromTunnel;
            this.DoRetryWhenDisconnected = DRAVANIXUserSettings.Default.DoRetryWhenDisconnected;
            this.DoConnectWhenInternetConnection = DRAVANIXUserSettings.Default.DoConnectWhenInternetConnection;
            this.DoConnectWhenAppStarts = DRAVANIXUserSettings.Default.DoConnectWhenAppStarts;
            this.DoConnectWhenSystemStarts = DRAVANIXUserSettings.Default.DoConnectWhenSystemStarts;
            this.DoSaveConnectionLogs = DRAVANIXUserSettings.Default.DoSaveConnectionLogs;
            this.EnableAutoCheckForUpdates = DRAVANIXUserSettings.Default.EnableAutoCheckForUpdates;
            this.IsDebugLogEnabled = DRAVANIXUserSettings.Default.IsDebugLogEnabled;
            this.SelectedMaximumLogFileSize = DRAVANIXUserSettings.Default.MaximumLogFileSize;
            // Because this goes through the setter, a stored region other than 0 sets
            // isRegionChanged to true right away.
            this.SelectedRegion = DRAVANIXUserSettings.Default.SelectedRegion;
            this.CancelCommand = new DelegateCommand(this.ExecuteCancelCommand);
            this.SaveSettingsCommand = new DelegateCommand(this.ExecuteSaveSettingsCommand);
            this.ResetSettingsCommand = new DelegateCommand(this.ExecuteResetCommand);
            this.ResetConfirmationMessageCommand = new DelegateCommand(this.ExecuteResetConfirmationMessageCommand);
            this.RegionChangeMessageCommand = new DelegateCommand(this.ExecuteRegionChangeMessageCommand);
            this.ClearAllLogsCommand = new DelegateCommand(this.ExecuteClearAllLogsCommand);
            this.CancelConnectionSettingsCommand = new DelegateCommand(this.ExecuteCancelConnectionSettingsCommand);
            this.SaveConnectionSettingsCommand = new DelegateCommand(this.ExecuteSaveConnectionSettingsCommand);
            this.CancelRegionCommand = new DelegateCommand(this.ExecuteCancelRegionCommand);
            this.SaveRegionCommand = new DelegateCommand(this.ExecuteSaveRegionCommand);
            this.CancelDnsCommand = new DelegateCommand(this.ExecuteCancelDnsCommand);
            this.SaveDnsCommand = new DelegateCommand(this.ExecuteSaveDnsCommand);
            CancelLogCommand = new DelegateCommand(ExecuteCancelLogCommand);
            SaveLogCommand = new DelegateCommand(ExecuteSaveLogCommand);
            SignInFromNewAccountCommand = new DelegateCommand(new Action(SignInFromNewAccountCommandExecute));
            LogoutQIDCommand = new DelegateCommand<QIDModel>(LogoutQIDCommandExecute);
            
            // Resolved from the base Container, which the QID and NAS loading in OnNavigatedTo and
            // the logout command rely on.
            this.savedNASManager = Container.Resolve<ISavedNASEntryManager>();

            this.ConnectionRetryTime = new List<string> { "5", "10", "30", "60" };

            this.LogSizes = new Dictionary<int, string>();

            // Replaces the empty dictionary created above with the enum's value-to-description
            // pairs.
            this.LogSizes = EnumsHelper.GetEnumValueAndDescriptionValues(typeof(LogFileSizes));
            this.LogFileSizeModel = new LogFileSizeModel();

            Regions = new List<string>
            {
               Strings.Settings_Region_Global,
               Strings.Settings_Region_China   
            };
            // Set directly on the field, so no notification is raised; OnNavigatedTo later assigns
            // it through the property.
            isVPNNotConnected = false;

        }

        /// <summary>
        /// Only clears the message. With no await inside, the method finishes synchronously.
        /// </summary>
        private async void ExecuteRegionChangeMessageCommand()
        {
            this.ConfirmationMessage = string.Empty;
        }

        private async void ExecuteResetConfirmationMessageCommand()
        {
            this.ConfirmationMessage = string.Empty;
        }

        /// <summary>
        /// Asks first. On confirmation, restores the connection flags, the retry time and the
        /// region to their *Initial values through the setters, and forces auto-update on. Nothing
        /// is saved until a save command runs. DNS and log settings are left as they are.
        /// </summary>
        private async void ExecuteResetCommand()
        {
            var response = await ShowMessageBoxOnUIThread(Strings.Settings_ResetConfirmationMessage, MessageBoxTypeOptions.GenericConfirmation);
            if (response)
            {
                this.DoConnectWhenAppStarts = DRAVANIXUserSettings.Default.DoConnectWhenAppStartsInitial;
                this.DoConnectWhenInternetConnection = DRAVANIXUserSettings.Default.DoConnectWhenInternetConnectionInitial;
                this.DoConnectWhenSystemStarts = DRAVANIXUserSettings.Default.DoConnectWhenSystemStartsInitial;
                this.DoRetryWhenDisconnected = DRAVANIXUserSettings.Default.DoRetryWhenDisconnectedInitial;
                this.DoRetryWhenNoResponseFromTunnel = DRAVANIXUserSettings.Default.DoRetryWhenNoResponseFromTunnelInitial;
                this.DoSaveConnectionLogs = DRAVANIXUserSettings.Default.DoSaveConnectionLogsInitial;
                this.SelectedConnectionRetryTime = DRAVANIXUserSettings.Default.SelectedConnectionRetryTimeInitial;
                this.SelectedRegion = DRAVANIXUserSettings.Default.SelectedRegionInitial;
                this.EnableAutoCheckForUpdates = true;
            }
        }

        /// <summary>
        /// Closes the page by publishing PopViewStackEvent, without reverting unsaved edits.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
        }

        /// <summary>
        /// Writes only the days, the region and the manual DNS address, then saves. Afterwards it
        /// compares the stored size limit with the value captured in OnNavigatedTo to decide
        /// whether to trim log files.
        /// </summary>
        private void ExecuteSaveSettingsCommand()
        {

            if (this.IsValidationSuccessful())
            {
                int maxLogDays;
                // Text that does not parse leaves the stored number of days unchanged.
                if (int.TryParse(KeepLogsForDays, out maxLogDays))
                {
                    DRAVANIXUserSettings.Default.KeepLogsForDays = (maxLogDays);
                }
                DRAVANIXUserSettings.Default.SelectedRegion = this.SelectedRegion;
                
                DRAVANIXUserSettings.Default.ManualDNSAssigned = this.ManualDNSAddress;
                
                DRAVANIXUserSettings.Default.Save();
                
                this.ConfirmationMessage = Strings.Settings_Saved_Message;

                var newMaximumLogFileSize = DRAVANIXUserSettings.Default.MaximumLogFileSize;

                if (newMaximumLogFileSize < maximumLogFileSize)
                {
                    var logFilesInDirectory = DRAVANIXLogManager.GetFilesFromOfDirectory(LogFolderName);
                    if (logFilesInDirectory != null && logFilesInDirectory.Any())
                    {
                        // Convert KB to Byte
                        newMaximumLogFileSize = newMaximumLogFileSize * 1024;
                        // The limit is now in bytes. For example, lowering it from 4096 to 1024 KB
                        // passes 1,048,576.
                        DRAVANIXLogManager.DeleteOldLogFile(logFilesInDirectory, newMaximumLogFileSize);
                    }
                }
            }
            else
            {
                // The message is cleared first, and because the empty text leaves the banner
                // alone, the next line's true value is the one that shows.
                ConfirmationMessage = string.Empty;
                ShowValidationErrorMessage = true;
            }
        }

        /// <summary>
        /// Asks first, and on confirmation deletes every file in the log folder. The message then
        /// reports either the deletion or that there was nothing to delete. Declining sets a
        /// single-space message.
        /// </summary>
        private async void ExecuteClearAllLogsCommand()
        {
            var response = await ShowMessageBoxOnUIThread(Strings.Settings_ClearDebugLogsConfirmation, MessageBoxTypeOptions.GenericConfirmation);
            if (response)
            {
                // The info entry is written before any file is deleted.
                LogSettingChanged("Clear all logs");
                var filesInDirectory = DRAVANIXLogManager.GetFilesFromOfDirectory(LogFolderName);
                if (filesInDirectory != null && filesInDirectory.Any())
                {
                    foreach (var logFile in filesInDirectory)
                    {
                        logFile.Delete();
                    }
                    this.ConfirmationMessage = Strings.Settings_LogsDeleted;
                }
                else
                {
                    this.ConfirmationMessage = Strings.Settings_NoLogsToDelete;
                }
            }
            else
            {
                this.ConfirmationMessage = " ";
            }
        }

        /// <summary>
        /// Called when the implementer has been navigated to.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Every visit reloads the page from stored settings, so edits left unsaved on an
            // earlier visit are dropped.
            UpdateViewStack("");

            // The QID list must be loaded before the NAS profiles, because the profile query and
            // the ID lookup both read ZENRATECCloudIds.
            GetAllLoggedInZENRATECIds();
            GetAllNASProfilesForQID();
			
            ConfirmationMessage = string.Empty;
            ShowValidationErrorMessage = false;
            SelectManualDNS = IsManualDNSSelected = DRAVANIXUserSettings.Default.IsManualDNSSelected;
            IsDefaultDNSSelected = !SelectManualDNS;
            ManualDNSAddress = DRAVANIXUserSettings.Default.ManualDNSAssigned;
            KeepLogsForDays = DRAVANIXUserSettings.Default.KeepLogsForDays.ToString();
            maximumLogFileSize = DRAVANIXUserSettings.Default.MaximumLogFileSize;
            // Cleared here because several setters above set IsChangeInConnection while reloading.
            this.IsChangeInConnection = false;
            // Going through the setter runs the tab-change handler for the previously selected tab
            // before the Connection tab becomes current.
            SelectedTabIndex = (int)SettingsMenuItemType.Connection;
            NavigationParameters parameter = navigationContext.Parameters;
            var isConnectedParam = parameter["IsConnectedParam"];
            // A missing parameter counts as not connected: absent gives true, true gives false and
            // false gives true. A value that is present is unboxed as bool.
            IsVPNNotConnected = isConnectedParam == null || !((bool)isConnectedParam);

            var menuTypeValue = parameter["SettingsMenuTypeParam"];

            if (menuTypeValue != null)
            {
                // Unboxed to int, so the parameter must carry an int or an int-based enum value.
                SelectedTabIndex = (int)menuTypeValue;
            }
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the page runs the same handler as switching tabs, so unsaved DNS edits on
            // tab 2 are discarded.
            ExecuteTabControlSelectionChangedCommand();
        }

        /// <summary>
        /// True stores the DNS choice. A manual choice with an empty or invalid address switches to
        /// tab 2 and shows the error instead of saving. False restores the stored DNS fields.
        /// </summary>
        public void SaveDNSSettingsBasedOnUserResponse(bool response)
        {

            if (response)
            {
                if (this.IsDNSValidationFailed)
                {
                    this.SelectedTabIndex = (int)SettingsMenuItemType.DNS;
                    this.RaisePropertyChanged("ManualDNSAddress");
                    ConfirmationMessage = string.Empty;
                    ShowValidationErrorMessage = true;
                }
                else
                {
                    // The stored flag comes from SelectManualDNS. A default choice stores an empty
                    // address.
                    DRAVANIXUserSettings.Default.IsManualDNSSelected = this.SelectManualDNS;
                    if (this.SelectManualDNS) DRAVANIXUserSettings.Default.ManualDNSAssigned = this.ManualDNSAddress; else DRAVANIXUserSettings.Default.ManualDNSAssigned = string.Empty;
                    DRAVANIXUserSettings.Default.Save();
                }
            }
            else
            {
                // Restores the stored values. The address is set last because setting
                // IsDefaultDNSSelected to true empties it.
                this.IsManualDNSSelected = DRAVANIXUserSettings.Default.IsManualDNSSelected;
                this.IsDefaultDNSSelected = !this.IsManualDNSSelected;
                this.SelectManualDNS = DRAVANIXUserSettings.Default.IsManualDNSSelected;
                this.ManualDNSAddress = DRAVANIXUserSettings.Default.ManualDNSAssigned;
            }
        }

        /// <summary>
        /// Called by the SelectedTabIndex setter before the index changes and by OnNavigatedFrom,
        /// so SelectedTabIndex still holds the tab being left. Only the DNS case does anything.
        /// </summary>
        public void ExecuteTabControlSelectionChangedCommand()
        {
            // Any banner from the tab being left is hidden.
            ShowValidationErrorMessage = false;
            switch (SelectedTabIndex)
            {
                case (int)SettingsMenuItemType.Connection: //General settings tab
                    break;
                case (int)SettingsMenuItemType.DNS: // DNS settings tab
                    // Leaving tab 2 with unsaved edits reverts only the DNS fields to their stored
                    // values. The other connection fields keep their edits.
                    if (this.IsChangeInConnection)
                    {
                        this.IsManualDNSSelected = DRAVANIXUserSettings.Default.IsManualDNSSelected;
                        this.IsDefaultDNSSelected = !this.IsManualDNSSelected;
                        this.SelectManualDNS = DRAVANIXUserSettings.Default.IsManualDNSSelected;
                        this.ManualDNSAddress = DRAVANIXUserSettings.Default.ManualDNSAssigned;
                        
                        // Cleared because the setters above mark IsChangeInConnection again while
                        // reverting.
                        this.IsChangeInConnection = false;
                    }
                    break;
                case (int)SettingsMenuItemType.Logs: // Logging settings tab
                    break;
            }
        }

        private void SetGroupProperty()
        {
            // Removes any earlier grouping, then groups by ZENRATECCloudID only when
            // IsGroupEnabled is true. It depends on View having just been set by the
            // NASEntriesZENRATECCloud setter.
            this.View.GroupDescriptions.Clear();
            if (isGroupEnabled)
            {
                this.View.GroupDescriptions.Add(new PropertyGroupDescription("ZENRATECCloudID"));
            }
        }

        /// <summary>
        /// Never prompts. If the region was changed it is restored from settings, and the page
        /// closes in both cases.
        /// </summary>
        private async void ExecuteCancelRegionCommand()
        {
            if (isRegionChanged)
            {

                this.SelectedRegion = DRAVANIXUserSettings.Default.SelectedRegion;
                this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
            }
            else
            {
                this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
            }
        }

        private void ExecuteSaveRegionCommand()
        {
            // Saves only when the region setter recorded a change, and also clears
            // IsChangeInConnection.
            if (this.isRegionChanged)
            {
                DRAVANIXUserSettings.Default.SelectedRegion = this.SelectedRegion;
                DRAVANIXUserSettings.Default.Save();
                this.ConfirmationMessage = Strings.Settings_Saved_Message;
                this.IsChangeInConnection = false;
            }
        }

        /// <summary>
        /// Prompts only when IsChangeInConnection is set. Confirming restores the connection flags,
        /// auto-update and region from settings and closes the page. Declining keeps the edits and
        /// the page stays open.
        /// </summary>
        private async void ExecuteCancelConnectionSettingsCommand()
        {
            if (this.IsChangeInConnection)
            {
                var confirmation = await ShowMessageBoxOnUIThread(Strings.Dashboard_CancelWarningUnsavedSettings, MessageBoxTypeOptions.GenericConfirmation);

                if (confirmation)
                {
                    this.SelectedConnectionRetryTime = DRAVANIXUserSettings.Default.SelectedConnectionRetryTime;
                    this.DoRetryWhenNoResponseFromTunnel = DRAVANIXUserSettings.Default.DoRetryWhenNoResponseFromTunnel;
                    this.DoRetryWhenDisconnected = DRAVANIXUserSettings.Default.DoRetryWhenDisconnected;
                    this.DoConnectWhenInternetConnection = DRAVANIXUserSettings.Default.DoConnectWhenInternetConnection;
                    this.DoConnectWhenAppStarts = DRAVANIXUserSettings.Default.DoConnectWhenAppStarts;
                    this.DoConnectWhenSystemStarts = DRAVANIXUserSettings.Default.DoConnectWhenSystemStarts;
                    this.DoSaveConnectionLogs = DRAVANIXUserSettings.Default.DoSaveConnectionLogs;
                    this.EnableAutoCheckForUpdates = DRAVANIXUserSettings.Default.EnableAutoCheckForUpdates;
                    this.SelectedRegion = DRAVANIXUserSettings.Default.SelectedRegion;
                    this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
                }
            }
            else
            {
                this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
            }
        }

        private void ExecuteSaveConnectionSettingsCommand()
        {
            // LogAndSaveConnectionSettings only copies values, so Save must follow it to persist
            // them.
            if (this.IsValidationSuccessful())
            {
                LogAndSaveConnectionSettings();

                DRAVANIXUserSettings.Default.Save();
                this.ConfirmationMessage = Strings.Settings_Saved_Message;
                this.IsChangeInConnection = false;

                // The two conditions are opposites, so each save either adds the application to
                // startup or removes it, following the stored flag.
                if (DRAVANIXUserSettings.Default.DoConnectWhenSystemStarts)
                {
                    RegistryHelper.AddApplicationToStartup();
                }

                if (!DRAVANIXUserSettings.Default.DoConnectWhenSystemStarts)
                {
                    RegistryHelper.RemoveApplicationFromStartup();
                }

                if(isAutoCheckForUpdatesOptionChanged)
                {
                    // Publishes the new stored auto-update value, and only when
                    // LogAndSaveConnectionSettings saw it change.
                    if(DRAVANIXUserSettings.Default.EnableAutoCheckForUpdates) this.EventAggregator.GetEvent<UpdateAutoVersionCheckingRequest>().Publish(true); else this.EventAggregator.GetEvent<UpdateAutoVersionCheckingRequest>().Publish(false);
                }
            }
            else
            {
                ConfirmationMessage = string.Empty;
                ShowValidationErrorMessage = true;
            }
        }

        /// <summary>
        /// Copies the connection page into DRAVANIXUserSettings.Default without saving. The retry
        /// time is always written and never logged. Each flag is written and logged only when it
        /// differs from the stored value, so an unchanged flag produces no log entry.
        /// </summary>
        private void LogAndSaveConnectionSettings()
        {
            DRAVANIXUserSettings.Default.SelectedConnectionRetryTime = SelectedConnectionRetryTime;
            if(!(DRAVANIXUserSettings.Default.DoRetryWhenNoResponseFromTunnel == this.DoRetryWhenNoResponseFromTunnel))
            {
                DRAVANIXUserSettings.Default.DoRetryWhenNoResponseFromTunnel = DoRetryWhenNoResponseFromTunnel;
                LogSettingChanged(DoRetryWhenNoResponseFromTunnel ? string.Format("Enable the setting [Retry connection when tunnel is no response]\nDuration: {0}", SelectedConnectionRetryTime) : "Disable the setting [Retry connection when tunnel is no response]");
            }
            if(!(DRAVANIXUserSettings.Default.DoRetryWhenDisconnected == this.DoRetryWhenDisconnected))
            {
                DRAVANIXUserSettings.Default.DoRetryWhenDisconnected = DoRetryWhenDisconnected;
                LogSettingChanged(DoRetryWhenDisconnected ? "Enable the setting[Retry connection automatically when disconnected]" : "Disable the setting[Retry connection automatically when disconnected]");
            }
            if(!(DRAVANIXUserSettings.Default.DoConnectWhenInternetConnection == this.DoConnectWhenInternetConnection))
            {
                DRAVANIXUserSettings.Default.DoConnectWhenInternetConnection = DoConnectWhenInternetConnection;
                LogSettingChanged(DoConnectWhenInternetConnection ? "Enable the setting [Retry connection automatically when system starts]" : "Disable the setting [Retry connection automatically when system starts]");
            }
            if(!(DRAVANIXUserSettings.Default.DoConnectWhenAppStarts == this.DoConnectWhenAppStarts))
            {
                DRAVANIXUserSettings.Default.DoConnectWhenAppStarts = DoConnectWhenAppStarts;
                LogSettingChanged(DoConnectWhenAppStarts ? "Enable the setting [Retry connection automatically when app starts]" : "Disable the setting [Retry connection automatically when app starts]");
            }
            if(!(DRAVANIXUserSettings.Default.DoConnectWhenSystemStarts == this.DoConnectWhenSystemStarts))
            {
                DRAVANIXUserSettings.Default.DoConnectWhenSystemStarts = DoConnectWhenSystemStarts;
                LogSettingChanged(DoConnectWhenSystemStarts ? "Enable the setting [Retry connection automatically when system starts]" : "Disable the setting [Retry connection automatically when system starts]");
            }
            if(!(DRAVANIXUserSettings.Default.DoSaveConnectionLogs == this.DoSaveConnectionLogs))
            {
                DRAVANIXUserSettings.Default.DoSaveConnectionLogs = DoSaveConnectionLogs;
                LogSettingChanged(DoSaveConnectionLogs ? "Enable the setting [Don't save connection logs]" : "Disable the setting [Don't save connection logs]");
            }

            // Cleared before the comparison, so the flag reflects only the save in progress.
            isAutoCheckForUpdatesOptionChanged = false;
            if(!(DRAVANIXUserSettings.Default.EnableAutoCheckForUpdates == this.EnableAutoCheckForUpdates))
            {
                DRAVANIXUserSettings.Default.EnableAutoCheckForUpdates = EnableAutoCheckForUpdates;
                LogSettingChanged(EnableAutoCheckForUpdates ? "Enable the setting [Automatically check for updates]" : "Disable the setting [Automatically check for updates]");
                isAutoCheckForUpdatesOptionChanged = true;
            }
            
        }

        /// <summary>
        /// Writes the message as an info entry through the base Logger.
        /// </summary>
        private void LogSettingChanged(string messageToLog)
        {
            Logger.LogInfo(messageToLog);
        }

        private void ExecuteSaveDnsCommand()
        {
            // Both the property validation and the DNS check must pass.
            if (this.IsValidationSuccessful() && (!this.IsDNSValidationFailed))
            {
                DRAVANIXUserSettings.Default.IsManualDNSSelected = this.IsManualDNSSelected;
                // This overwrites the previous line, so the stored flag ends up equal to
                // SelectManualDNS.
                DRAVANIXUserSettings.Default.IsManualDNSSelected = this.SelectManualDNS;
                // With the default choice the stored address is emptied; otherwise the typed
                // address is stored.
                if (IsDefaultDNSSelected)
                {
                    Logger.LogInfo("DNS setting: follow the VPN server");
                    DRAVANIXUserSettings.Default.ManualDNSAssigned = string.Empty;
                }
                else
                {
                    Logger.LogInfo("DNS setting: manually assign");
                    DRAVANIXUserSettings.Default.ManualDNSAssigned = this.ManualDNSAddress;
                }

                DRAVANIXUserSettings.Default.Save();
                this.ConfirmationMessage = Strings.DNS_SettingsSaved;
                this.IsChangeInConnection = false;
            }
            else
            {
                ConfirmationMessage = string.Empty;
                ShowValidationErrorMessage = true;
            }
        }

        private async void ExecuteCancelDnsCommand()
        {
            // With no pending change the page closes without a prompt.
            if (this.IsChangeInConnection)
            {
                var confirmation = await ShowMessageBoxOnUIThread(Strings.Settings_MessageSettingsNotSaved, MessageBoxTypeOptions.GenericConfirmation);
                
                if (confirmation)
                {
                    // Confirming the prompt saves the pending DNS edits when the address is valid,
                    // and otherwise shows the error and keeps the page open. Declining restores the
                    // stored values and closes the page.
                    if (this.IsDNSValidationFailed)
                    {
                        ConfirmationMessage = string.Empty;
                        ShowValidationErrorMessage = true;
                        return;
                    }
                    DRAVANIXUserSettings.Default.IsManualDNSSelected = this.SelectManualDNS;
                    DRAVANIXUserSettings.Default.ManualDNSAssigned = this.ManualDNSAddress;
                    DRAVANIXUserSettings.Default.Save();

                    this.IsChangeInConnection = false;
                    this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
                }
                else
                {
                    this.IsManualDNSSelected = DRAVANIXUserSettings.Default.IsManualDNSSelected;
                    this.IsDefaultDNSSelected = !this.IsManualDNSSelected;
                    this.SelectManualDNS = DRAVANIXUserSettings.Default.IsManualDNSSelected;
                    this.ManualDNSAddress = DRAVANIXUserSettings.Default.ManualDNSAssigned;
                    
                    // Cleared because reverting through the setters above marks
                    // IsChangeInConnection again.
                    this.IsChangeInConnection = false;
                    this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
                }
            }
            else
            {
                this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
            }
        }

        private async void ExecuteCancelLogCommand()
        {
            // Confirming restores the stored log settings and closes the page. Declining keeps the
            // edits and the page stays open.
            if (this.IsChangeInConnection)
            {
                var confirmation = await ShowMessageBoxOnUIThread(Strings.Dashboard_CancelWarningUnsavedSettings, MessageBoxTypeOptions.GenericConfirmation);
                if (confirmation)
                {
                    KeepLogsForDays = DRAVANIXUserSettings.Default.KeepLogsForDays.ToString();
                    IsDebugLogEnabled = DRAVANIXUserSettings.Default.IsDebugLogEnabled;
                    SelectedMaximumLogFileSize = DRAVANIXUserSettings.Default.MaximumLogFileSize;
                    this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
                }
            }
            else
            {
                this.EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
            }
        }

        private void ExecuteSaveLogCommand()
        {
            if (IsValidationSuccessful())
            {
                // The days value is written and logged only when it parses and differs from the
                // stored value.
                int maxLogDays;
                if (int.TryParse(KeepLogsForDays, out maxLogDays))
                {
                    if (!(DRAVANIXUserSettings.Default.KeepLogsForDays == maxLogDays))
                    {
                        LogSettingChanged(string.Format("Set the\u00A0log kept for {0} days", maxLogDays));
                        DRAVANIXUserSettings.Default.KeepLogsForDays = (maxLogDays);
                    }
                }
                if(!(DRAVANIXUserSettings.Default.IsDebugLogEnabled == IsDebugLogEnabled))
                {
                    // Both branches store and log the same change. Enabling stores first and then
                    // logs, while disabling logs first and then stores.
                    if(IsDebugLogEnabled)
                    {
                        DRAVANIXUserSettings.Default.IsDebugLogEnabled = this.IsDebugLogEnabled;
                        LogSettingChanged(IsDebugLogEnabled ? Strings.Log_EnableDebugLog : "Disable debug log");
                    }
                    else
                    {
                        LogSettingChanged(IsDebugLogEnabled ? Strings.Log_EnableDebugLog : "Disable debug log");
                        DRAVANIXUserSettings.Default.IsDebugLogEnabled = this.IsDebugLogEnabled;
                    }

                }
                if(!(DRAVANIXUserSettings.Default.MaximumLogFileSize == SelectedMaximumLogFileSize))
                {
                    DRAVANIXUserSettings.Default.MaximumLogFileSize = this.SelectedMaximumLogFileSize;
                    LogSettingChanged(string.Format("Set the\u00A0maximum log size: {0}", this.SelectedMaximumLogFileSize));
                }

                DRAVANIXUserSettings.Default.Save();
                this.ConfirmationMessage = Strings.Settings_Saved_Message;

                var newMaximumLogFileSize = DRAVANIXUserSettings.Default.MaximumLogFileSize;

                // maximumLogFileSize still holds the value captured in OnNavigatedTo, so each save
                // during one visit compares against that value.
                if (newMaximumLogFileSize < this.maximumLogFileSize)
                {
                    var logFilesInDirectory = DRAVANIXLogManager.GetFilesFromOfDirectory(LogFolderName);
                    if (logFilesInDirectory != null && logFilesInDirectory.Any())
                    {
                        // Convert KB to Byte
                        newMaximumLogFileSize = newMaximumLogFileSize * 1024;
                        // The limit is now in bytes. For example, 2048 KB becomes 2,097,152.
                        DRAVANIXLogManager.DeleteOldLogFile(logFilesInDirectory, newMaximumLogFileSize);
                    }
                }
            }
            else

            {
                ConfirmationMessage = string.Empty;

                ShowValidationErrorMessage = true;
            }
        }

        private void SignInFromNewAccountCommandExecute()
        {
            try
            {
                // Without a network connection the user sees a message instead of the login
                // dialog.
                if (GenericHelper.IsConnectedToNetwork())
                { 
                    IsLoading = true;
                    var dialogService = Container.Resolve<IDialogService>();
                    // When the login dialog calls back, only the QID list is reloaded; NAS
                    // profiles are not.
                    dialogService.ShowLoginViewAsDialog((callBack) =>
                    {
                        GetAllLoggedInZENRATECIds();
                    }, false);
                    // Cleared as soon as ShowLoginViewAsDialog returns.
                    IsLoading = false;
                }
                else
                {
                    ShowNetworkConnectMessageBox(false, Strings.SelectNAS_NetworkWarning_SignIn);
                }
            }
            catch (Exception)
            {
                // Any exception is swallowed, and the loading flag is cleared.
                IsLoading = false;
            }
        }

        private async void LogoutQIDCommandExecute(QIDModel profileToLogout)
        {
            // IsLoading stays true through both the offline and the online path until the last
            // line.
            IsLoading = true;
            if (!GenericHelper.IsConnectedToNetwork())
            {
                await ShowMessageBoxOnUIThread(Strings.NoInternet_ErrorMessage, MessageBoxTypeOptions.GenericMessage);
            }
            else
            {
                bool canLogout = false;
                var dialogService = Container.Resolve<IDialogService>();
                // The user's answer is read right after this call returns, so logout proceeds only
                // if the callback ran by then with a true UserResponse.
                dialogService.ShowConfirmationBoxAsDialog(Strings.QIDLogoutConfirmationWarning, MessageBoxTypeOptions.GenericConfirmation, (callback) =>
                {
                    if (callback != null)
                    {
                        var result = callback as ConfirmationBoxViewModel;
                        if (result.UserResponse.HasValue && result.UserResponse.Value)
                        {
                            canLogout = true;
                        }
                    }
                });

                if (canLogout)
                {
                    // Whether the lists refresh depends only on RemoveQIDAndAssociatedNAS
                    // returning true.
                    var logOutAPIResult = await savedNASManager.LogoutQID(profileToLogout.AccessToken);
                    var result = savedNASManager.RemoveQIDAndAssociatedNAS(profileToLogout.ID);
                    if (result)
                    {
                        Logger.LogInfo(string.Format("Logout QID: {0}", profileToLogout.ZENRATECCloudID));
                        // QIDs reload before NAS profiles because the profile query and the QID
                        // name lookup read ZENRATECCloudIds.
                        GetAllLoggedInZENRATECIds();
                        GetAllNASProfilesForQID();
                        // Publishes NASConnectedEvent with null after a successful logout.
                        EventAggregator.GetEvent<NASConnectedEvent>().Publish(null);
                    }
                }
            }
            IsLoading = false;
        }

        /// <summary>
        /// Gets all logged in zenratec ids.
        /// </summary>
        private void GetAllLoggedInZENRATECIds()
        {
            // get filters from current instance of model
            IEnumerable<long> selectedQIDs = ZENRATECCloudIds == null || !ZENRATECCloudIds.Any() ? new List<long>() : ZENRATECCloudIds.Where(q => q.IncludeInFilter).Select(u => u.ID);

            // refresh the qid model
            ZENRATECCloudIds = new ObservableCollection<QIDModel>();
            // selectedQIDs was built over the old collection before it was replaced, so it still
            // reflects the old filter choices. If QID 7 was ticked and is still logged in, it
            // stays ticked, and newly returned QIDs start unticked.
            var qids = this.savedNASManager.GetAllLoggedInQIDs();
            if (qids != null && qids.Any())
            {
                // Cross check and set the filter option
                qids.ForEach(a => a.IncludeInFilter = selectedQIDs.Contains(a.ID));
                // add to oC
                ZENRATECCloudIds.AddRange(qids);
            }
        }

         private void ShowNetworkConnectMessageBox(bool isDiscover, string customMessage = null)
        {
            // Dispatcher.Invoke runs the dialog on the UI thread and waits for it. When isDiscover
            // is true the fixed discovery message is shown instead of customMessage.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
            () =>
            {
                var dialogService = Container.Resolve<IDialogService>();
                dialogService.ShowConfirmationBoxAsDialog(isDiscover ? Strings.NoInternet_DiscoveryErrorMessage : customMessage, MessageBoxTypeOptions.GenericMessage);
            }));
        }

        /// <summary>
        /// Gets all NAS entries from DB
        /// </summary>
        private void GetAllNASProfilesForQID()
        {
            try
            {
                IsLoading = true;
                // Requests profiles for every logged-in QID, whether or not it is included in the
                // filter.
                AllNASEntriesZENRATECCloud = this.savedNASManager.GetAllNASProfilesForQID(ZENRATECCloudIds.Select(q => q.ID).ToList());
                if (AllNASEntriesZENRATECCloud != null && AllNASEntriesZENRATECCloud.Any())
                {
                    // First throws if a NAS refers to a QID that is not in the list. The catch
                    // below then clears IsLoading and leaves NASEntriesZENRATECCloud unchanged.
                    AllNASEntriesZENRATECCloud.ForEach(nas => nas.ZENRATECCloudID = ZENRATECCloudIds.First(q => q.ID == nas.AssociatedQID).ZENRATECCloudID);
                    // Sorted by Name before being wrapped for the view.
                    AllNASEntriesZENRATECCloud = AllNASEntriesZENRATECCloud.OrderBy(a => a.Name).ToList();
                }
                // A new collection goes through the setter, which rebuilds View and applies the
                // grouping again.
                NASEntriesZENRATECCloud = new ObservableCollection<NASEntryModel>(AllNASEntriesZENRATECCloud ?? new List<NASEntryModel>());
                IsLoading = false;
            }
            catch (Exception)
            {
                // On any exception the loading flag is cleared and NASEntriesZENRATECCloud keeps
                // its previous contents.
                IsLoading = false;
            }
        }
    }
}
