/*
 * Holds the fixed string keys shared across the client: a region name, names of views to navigate
 * to, keys for stored cache entries and keys for values passed during navigation, plus two
 * language strings. Several values differ from their field names, for example LoginView holds
 * Login and SettingsIsConnectedParam holds IsConnectedParam. Code that stores or reads by these
 * keys should go through the fields rather than retyping the literals.
 */
namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// This structure holds the various region names in the application
    /// </summary>
    public struct RegionNames
    {
        /// <summary>
        /// A const, so the view attributes can name it.
        /// </summary>
        public const string MainRegion = "MainRegion";
    }

    /// <summary>
    /// This structure holds the various view names in the application
    /// </summary>
    public struct ViewNames
    {
        /// <summary>
        /// Only LoginView is const here, so only it can appear in an attribute argument or a switch
        /// case; the other view names are static fields read at run time and can be reassigned.
        /// </summary>
        public const string LoginView = "Login";
        /// <summary>
        /// The value is SelectNAS; the View suffix of the field name is not part of the string.
        /// </summary>
        public static string SelectNASView = "SelectNAS";
        public static string ImportNASView = "ImportNAS";
        public static string DiscoveredNASView = "DiscoveredNAS";
        public static string NASSetupView = "NASSetup";
        /// <summary>
        /// Dashboard, TunnelSetup and LiveSpeedGraph have no View suffix on the field, but their
        /// values follow the same bare-name pattern.
        /// </summary>
        public static string Dashboard = "Dashboard";
        public static string TutorialView = "Tutorial";
        public static string ConnectToNetworkView = "ConnectToNetwork";
        public static string SelectTier2TunnelTypeView = "SelectTier2TunnelType";
        public static string TunnelSetup = "TunnelSetup";
        public static string ConnectDiscoveredNASView = "ConnectDiscoveredNAS";
        public static string LiveSpeedGraph = "LiveSpeedGraph";
        public static string ConnectionLogView = "ConnectionLog";
        public static string AboutView = "About";
        public static string SettingsView = "Settings";
        public static string StaticSpeedGraphView = "StaticSpeedGraph";
    }
    
    /// <summary>
    /// This decides the storage keys in the VPN Client
    /// </summary>
    public struct CacheEntryKeys
    {
        /// <summary>
        /// Each cache key's value is identical to its field name.
        /// </summary>
        public static string UserCountryInfo = "UserCountryInfo";
        public static string LoggedInUsersDictionary = "LoggedInUsersDictionary";
        public static string AccessToken = "AccessToken";
        public static string RefreshToken = "RefreshToken";
        /// <summary>
        /// Session IDs get one key per tier and a separate key for each Surrounding variant, four
        /// in all; giving two of them the same value would make one entry overwrite the other.
        /// </summary>
        public static string SessionIDTier1 = "SessionIDTier1";
        public static string SessionIDTier1Surrounding = "SessionIDTier1Surrounding";
        public static string SessionIDTier2 = "SessionIDTier2";
        public static string SessionIDTier2Surrounding = "SessionIDTier2Surrounding";
        public static string IsAdminTier1 = "IsAdminTier1";
        public static string IsTier2UserAdmin = "IsTier2UserAdmin";
        public static string Tier2Applications = "Tier2Applications";
        public static string SurroundingNASList = "SurroundingNASList";
        public static string UpdateVersionDownloadURLs = "UpdateVersionDownloadURLs";
    }

    /// <summary>
    /// This decides the Navigation Param Keys in the application
    /// </summary>
    public struct NavigationParamKeys
    {
        /// <summary>
        /// The sending and receiving views must use the same key for a navigation value to arrive.
        /// </summary>
        public static string NASDeviceList = "NASDeviceList";
        public static string ImportNASDeviceList = "ImportNASDeviceList";
        public static string DiscoveredDeviceList = "DiscoveredDeviceList";
        public static string SelectedNASEntry = "SelectedNASEntry";
        public static string ConnectedTier1SurroundingNAS = "ConnectedTier1SurroundingNAS";
        public static string ConnectedTier2SurroundingNAS = "ConnectedTier2SurroundingNAS";
        public static string NASSetupPageMode = "NASSetupPageMode";
        public static string LoggedInQIDModel = "LoggedInQIDModel";
        public static string NASEntryToConnect = "NASEntryToConnect";
        public static string RedirectGateway = "RedirectGateway";
        public static string NavigateToDiscoverDevices = "NavigateToDiscoverDevices";
        public static string SelectedTabZENRATECCloud = "SelectedTabZENRATECCloud";
        public static string SelectedTabSaved = "SelectedTabSaved";
        public static string IsBackButtonNavigate = "IsBackButtonNavigate";
        public static string IsEditConnectionProtocol = "IsEditConnectionProtocol";
        public static string IsEditConnectionSuccessful = "IsEditConnectionSuccessful";
        public static string ConnectImmediatelySelected = "ConnectImmediatelySelected";
        /// <summary>
        /// From here to the end of the struct the keys are const, unlike the static fields above,
        /// so only these can be used in switch cases or attributes.
        /// </summary>
        public const string Tier1NASEntry = "Tier1NASEntry";
        public const string IsNewTunnelAdded = "IsNewTunnelAdded";
        public const string Tunnel2Type = "Tunnel2Type";
        public const string TunnelSetupViewMode = "TunnelSetupViewMode";
        public const string SelectedTunnel = "SelectedTunnel";
        public const string IsConnectToNASInTier1Network = "IsConnectToNASInTier1Network";
        public const string IsConnectToNASInTier2Network = "IsConnectToNASInTier2Network";
        public const string ConnectedTier2Tunnel = "ConnectedTier2Tunnel";
        /// <summary>
        /// This is to pass the Network Speed to the Static Graph View Model
        /// </summary>
        public const string NetworkSpeed = "NetworkSpeed";
        public const string VyprVPNServers = "VyprVPNServers";
        public const string ListOfTier2Apps = "ListOfTier2Apps";
        public const string DisconnectNASDashboard = "DisconnectNASDashboard";
        public const string NASNameParam = "NASNameParam";
        public const string NASIconParam = "NASIconParam";
        public const string CurrentConnectedInterface = "CurrentConnectedInterface";
        public const string ListNASForConnectionLogParam = "ListNASForConnectionLogParam";
        /// <summary>
        /// The stored string is IsConnectedParam, not the field name, so a receiver matches only by
        /// reading it through this field.
        /// </summary>
        public const string SettingsIsConnectedParam = "IsConnectedParam";
        /// <summary>
        /// AboutMenuType and SettingsMenuType hold values ending in Param although their field
        /// names do not.
        /// </summary>
        public const string AboutMenuType = "AboutMenuTypeParam";
        public const string SettingsMenuType = "SettingsMenuTypeParam";
        public const string ConnectAutomatically = "ConnectAutomatically";
        public const string UserNameVypr = "UserNameVypr";
        public const string PasswordVypr = "PasswordVypr";
    }

    /// <summary>
    /// This structure contains the Language constants used in the application
    /// </summary>
    public class LanguageConstants
    {
        /// <summary>
        /// Two-letter language code for English.
        /// </summary>
        public const string English_Prefix = "en";
        public const string Language_Discover = "discover";
    }
}
