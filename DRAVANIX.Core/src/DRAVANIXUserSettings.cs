/*
 * Holds the per-user options as typed properties over ApplicationSettingsBase, each reading and
 * writing the base indexer under its own property name, so that name is the key the provider
 * stores. Every caller shares the single synchronized instance from Default. Until a value has
 * been saved, a read returns the property's DefaultSettingValue text converted to the property
 * type. Eight options are paired with an *Initial property that has the same default. Nothing here
 * persists a change: ApplicationSettingsBase.Save has to be called for values to outlast the
 * process.
 */
using System.Configuration;

namespace DRAVANIX.Core
{
    /// <summary>
    /// The user's options, kept per user by the settings provider; defaults as in
    /// DRAVANIXUserSettings.settings. The *Initial values are the ones a reset restores.
    /// </summary>
    public sealed class DRAVANIXUserSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// SettingsBase.Synchronized wraps the new instance so that reads and writes from several
        /// threads are serialized. The static initializer runs once, so every use of Default goes
        /// through this one wrapper and the values it has loaded.
        /// </summary>
        private static readonly DRAVANIXUserSettings defaultInstance =
            (DRAVANIXUserSettings)Synchronized(new DRAVANIXUserSettings());

        public static DRAVANIXUserSettings Default => defaultInstance;

        /// <summary>
        /// The indexer key is nameof of the property, so renaming a property leaves any earlier
        /// saved value under the old key, and the default applies again.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsDebugLogEnabled { get => (bool)this[nameof(IsDebugLogEnabled)]; set => this[nameof(IsDebugLogEnabled)] = value; }

        /// <summary>In KB, one of the LogFileSizes values.</summary>
        [UserScopedSetting, DefaultSettingValue("1024")]
        public int MaximumLogFileSize { get => (int)this[nameof(MaximumLogFileSize)]; set => this[nameof(MaximumLogFileSize)] = value; }

        /// <summary>
        /// Default of 30. The setter has no range check, so zero or negative values are stored as
        /// given.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")]
        public int KeepLogsForDays { get => (int)this[nameof(KeepLogsForDays)]; set => this[nameof(KeepLogsForDays)] = value; }

        /// <summary>0 global, 1 China.</summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int SelectedRegion { get => (int)this[nameof(SelectedRegion)]; set => this[nameof(SelectedRegion)] = value; }

        /// <summary>
        /// Starts equal to SelectedRegion, since both default to 0. They are separate keys, and
        /// nothing here keeps them in step.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int SelectedRegionInitial { get => (int)this[nameof(SelectedRegionInitial)]; set => this[nameof(SelectedRegionInitial)] = value; }

        /// <summary>
        /// Defaults to True, so a fresh profile reads True until something stores False.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool InitializedFirstTime { get => (bool)this[nameof(InitializedFirstTime)]; set => this[nameof(InitializedFirstTime)] = value; }

        /// <summary>
        /// Column index as a plain int defaulting to 0. No bounds are enforced here.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int MainSortingColumn { get => (int)this[nameof(MainSortingColumn)]; set => this[nameof(MainSortingColumn)] = value; }

        /// <summary>The folder (with its trailing separator) where the .ovpn profiles are written.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string OpenVPNConfigPath { get => (string)this[nameof(OpenVPNConfigPath)]; set => this[nameof(OpenVPNConfigPath)] = value; }

        /// <summary>
        /// This option and its Initial copy both start False. The same pairing with matching
        /// defaults repeats for each option down to SelectedConnectionRetryTime.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DoConnectWhenAppStarts { get => (bool)this[nameof(DoConnectWhenAppStarts)]; set => this[nameof(DoConnectWhenAppStarts)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DoConnectWhenAppStartsInitial { get => (bool)this[nameof(DoConnectWhenAppStartsInitial)]; set => this[nameof(DoConnectWhenAppStartsInitial)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DoConnectWhenInternetConnection { get => (bool)this[nameof(DoConnectWhenInternetConnection)]; set => this[nameof(DoConnectWhenInternetConnection)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DoConnectWhenInternetConnectionInitial { get => (bool)this[nameof(DoConnectWhenInternetConnectionInitial)]; set => this[nameof(DoConnectWhenInternetConnectionInitial)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DoConnectWhenSystemStarts { get => (bool)this[nameof(DoConnectWhenSystemStarts)]; set => this[nameof(DoConnectWhenSystemStarts)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DoConnectWhenSystemStartsInitial { get => (bool)this[nameof(DoConnectWhenSystemStartsInitial)]; set => this[nameof(DoConnectWhenSystemStartsInitial)] = value; }

        /// <summary>
        /// Unlike the connect options above, both retry flags and their copies default to True.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DoRetryWhenDisconnected { get => (bool)this[nameof(DoRetryWhenDisconnected)]; set => this[nameof(DoRetryWhenDisconnected)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DoRetryWhenDisconnectedInitial { get => (bool)this[nameof(DoRetryWhenDisconnectedInitial)]; set => this[nameof(DoRetryWhenDisconnectedInitial)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DoRetryWhenNoResponseFromTunnel { get => (bool)this[nameof(DoRetryWhenNoResponseFromTunnel)]; set => this[nameof(DoRetryWhenNoResponseFromTunnel)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DoRetryWhenNoResponseFromTunnelInitial { get => (bool)this[nameof(DoRetryWhenNoResponseFromTunnelInitial)]; set => this[nameof(DoRetryWhenNoResponseFromTunnelInitial)] = value; }

        /// <summary>
        /// Defaults to True in both the live value and its copy, so logs are kept unless the user
        /// turns this off.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DoSaveConnectionLogs { get => (bool)this[nameof(DoSaveConnectionLogs)]; set => this[nameof(DoSaveConnectionLogs)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DoSaveConnectionLogsInitial { get => (bool)this[nameof(DoSaveConnectionLogsInitial)]; set => this[nameof(DoSaveConnectionLogsInitial)] = value; }

        /// <summary>Minutes a dropped connection is retried for, one of the choices on the settings screen.</summary>
        [UserScopedSetting, DefaultSettingValue("5")]
        public string SelectedConnectionRetryTime { get => (string)this[nameof(SelectedConnectionRetryTime)]; set => this[nameof(SelectedConnectionRetryTime)] = value; }

        /// <summary>
        /// Kept as a string, like SelectedConnectionRetryTime, so any arithmetic on the minutes
        /// needs a parse. Text that is not a number is stored and returned unchanged.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("5")]
        public string SelectedConnectionRetryTimeInitial { get => (string)this[nameof(SelectedConnectionRetryTimeInitial)]; set => this[nameof(SelectedConnectionRetryTimeInitial)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableAutoCheckForUpdates { get => (bool)this[nameof(EnableAutoCheckForUpdates)]; set => this[nameof(EnableAutoCheckForUpdates)] = value; }

        /// <summary>
        /// Manual DNS is off by default, and the assigned text starts empty. They are separate
        /// keys, so the text is kept even while the flag is False.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsManualDNSSelected { get => (bool)this[nameof(IsManualDNSSelected)]; set => this[nameof(IsManualDNSSelected)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ManualDNSAssigned { get => (string)this[nameof(ManualDNSAssigned)]; set => this[nameof(ManualDNSAssigned)] = value; }

        /// <summary>
        /// Account name, password, remember flag and port together make up one saved sign-in. They
        /// start empty, empty, False and 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string VyprVPNUsername { get => (string)this[nameof(VyprVPNUsername)]; set => this[nameof(VyprVPNUsername)] = value; }

        /// <summary>Base64 of the password, as UserLoginViewModel stores it.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string VyprVPNPassword { get => (string)this[nameof(VyprVPNPassword)]; set => this[nameof(VyprVPNPassword)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool VyprVPNRememberMe { get => (bool)this[nameof(VyprVPNRememberMe)]; set => this[nameof(VyprVPNRememberMe)] = value; }

        /// <summary>
        /// Defaults to 0. The setting does not limit the value to the 1 to 65535 port range.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int VyprVPNPort { get => (int)this[nameof(VyprVPNPort)]; set => this[nameof(VyprVPNPort)] = value; }
    }
}
