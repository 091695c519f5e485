/*
 * Bindable model of one saved device entry that validates itself for input forms. Typing into
 * IPAddress runs ShowAutoSuggestIfDomainName, which offers a cloud host name for a bare name, and
 * SelectedSuggestedValue writes the chosen suggestion back. The static SelectedRegion, shared by
 * all instances, picks the postfix. The column indexer checks Name, IPAddress and VPNPort; the
 * VPNPort check reads VPNType from the NASEntryProperties object that the constructor creates.
 * IsVPNEnabled is a bit field, and IsQBeltEnabled and SupportVPNType are derived from it.
 */
using DRAVANIX.Client.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Uri = System.Uri;
namespace DRAVANIX.Client.Model
{
    public class NASEntryModel : Tier2Model
    {
        #region Member Variables      
        private const string PostfixMyZenratecCloud = ".myqnapcloud.com";
        private const string PostfixMyZenratecCloudCN = ".myqnapcloud.cn";
        private const int AuthenticationType_PAP = 0;
        private const int AuthenticationType_MSCHAP2 = 4;
        private bool isAccessTokenInvalid;
        private string country;       
        /// <summary>
        /// A value of 0 makes suggestions end in PostfixMyZenratecCloud; any other value uses
        /// PostfixMyZenratecCloudCN.
        /// </summary>
        public static int SelectedRegion = 0;
        /// <summary>
        /// Matches one dotted quad with each octet from 0 to 255, and is applied only to text that
        /// contains no letters.
        /// </summary>
        private const string ipAddressRegex =
            "((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)";
        private const string domainRegex = @"(?:(https?://))?(?:((www\.)?))?(?<domain>([^[:/])+)";
        private decimal? latency;
        private string ipAddress;
        private string selectedSuggestedValue;
        private bool isDomainNameEnteredInIPAddress;
        private string autoSuggestValue;
        private ObservableCollection<SharedFolderModel> sharedFolders;
        private long isVPNEnabled;

        #endregion
        #region Properties
        /// <summary>
        /// Maps key 1 to AuthenticationType_PAP (0) and key 2 to AuthenticationType_MSCHAP2 (4);
        /// every other key is absent.
        /// </summary>
        public static readonly Dictionary<int, int> AuthenticationTypeMapping = 
            new Dictionary<int, int> { {1, AuthenticationType_PAP},{2, AuthenticationType_MSCHAP2} };

        public long ID { get; set; }
        public long NASEntryType { get; set; }
        public long? AssociatedQID { get; set; }
        public string Name { get; set; }
        public string IPAddress { get
            {
                return ipAddress;
            }
            set
            {
                // Setting the same text again skips both the change notification and the
                // suggestion logic.
                if (ipAddress != value)
                {
                    SetProperty(ref ipAddress, value);
                    ShowAutoSuggestIfDomainName(value);
                }
            }
        }
        public string CloudDeviceId { get; set; }
        public string IPAddressGateway { get; set; }
        public string DNS { get; set; }

        public long? LastConnected { get; set; }

        public long IsVPNEnabled
        {
            get
            {
                return isVPNEnabled;
            }
            set
            {
                // IsQBeltEnabled is read from bit 0x2 of this field, so its change is raised here.
                isVPNEnabled = value;
                RaisePropertyChanged("IsQBeltEnabled");
            }
        } // 0 -> not enabled, else enabled
        public bool IsQBeltEnabled
        {
            get
            {
                return (IsVPNEnabled & 0x2) > 0;
            }
            set
            {
                // Goes through the IsVPNEnabled setter and keeps the other bits: 1 becomes 3 when
                // set, and 3 returns to 1 when cleared.
                if (value)
                    IsVPNEnabled |= 0x2;
                else
                    IsVPNEnabled &= ~0x2;
            }
        } // flag bit 1


        public string SupportVPNType
        {
            get
            {
                // The 0x2 bit takes priority: 3 gives "Qbelt", 1 gives "VPN", and 0 gives an empty
                // string.
                if (IsQBeltEnabled)
                {
                    return "Qbelt";
                }
                else if (IsVPNEnabled > 0)
                {
                    return "VPN";
                }
                else
                {
                    return "";
                }
            }
        }
        public string Country
        {
            get
            {
                return country;
            }
            set
            {
                SetProperty(ref country, value);
            }
        }

        public string CountryCode { get; set; }
        public bool CanImport { get; set; }
        public string ZENRATECCloudID { get; set; }
        public string MACAddress { get; set; }
        public string ModelName { get; set; }
        public string DisplayModelName { get; set; }
        public decimal? Latency
        {
            get { return latency; }
            set { SetProperty(ref latency, value); }
        }

        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }

    

        public DateTime? LastConnectedDateTime
        {
            // LastConnected holds DateTime ticks; null stays null and 0 yields DateTime.MinValue.
            get { if (LastConnected != null) return new DateTime((long)LastConnected);
                 return null; }         
        }

        public bool IsAccessTokenInvalid
        {
            get { return isAccessTokenInvalid;  }
            set { SetProperty(ref isAccessTokenInvalid, value); }
        }

        public bool IsDomainNameEnteredInIPAddress
        {
            get { return isDomainNameEnteredInIPAddress;  }
            set { SetProperty(ref isDomainNameEnteredInIPAddress, value); }
        }

        /// <summary>
        /// Used to store value which will be shown as suggestion in AutoSuggestBox
        /// </summary>
        public string AutoSuggestValue
        {
            get { return autoSuggestValue; }
            set { SetProperty(ref autoSuggestValue, value); }
        }
        

        public long? VPNPort { get; set; }
        public NASEntryPropertiesModel NASEntryProperties { get; set; }
        public string SelectedSuggestedValue
        {
            get { return selectedSuggestedValue; }
            set {
                // Writes the backing field rather than IPAddress, so ShowAutoSuggestIfDomainName
                // does not run on the chosen value. IPAddress is then raised by hand because its
                // setter was bypassed.
                SetProperty(ref selectedSuggestedValue, value);
                IsDomainNameEnteredInIPAddress = false;
                this.ipAddress = value;
                RaisePropertyChanged("IPAddress");
            }
        }
        public bool IsMyQNAPcloudDevice
        {
            // True when the address ends with either postfix constant; the comparison is
            // case-sensitive.
            get
            { return ipAddress.EndsWith(PostfixMyZenratecCloud) ||                 
                     ipAddress.EndsWith(PostfixMyZenratecCloudCN); }
        }
        public bool? IsLAN { get; set; }
        

                
        public ObservableCollection<SharedFolderModel> SharedFolders
        {
            get { return sharedFolders; }
            set { SetProperty(ref sharedFolders, value); }
        }

        public TunnelMetadataModel TunnelMetadata { get; set; }

        public bool IsTunnelCreatedByWebClient { get; set; }
        public string Index { get; set; }
        public bool IsShareable { get; set; }
        public bool CanReconnect { get; set; }
        public bool UseDefaultGateway { get; set; }
        public int MaskLength { get; set; }
        public int TunnelStatus { get; set; }
        public string DnsServer { get; set; }
        
        #endregion
        #region Public Methods

        /// <summary>
        /// Text with letters and a dot clears the suggestion and the flag. Text with letters but no
        /// dot, e.g. "mynas" with SelectedRegion 0, suggests "mynas" plus PostfixMyZenratecCloud
        /// and sets the flag. Text without letters changes nothing, except that emptying the box
        /// clears the flag.
        /// </summary>
        private void ShowAutoSuggestIfDomainName(string value)
        {
            if (IfIPAddressContainsAlphabets(value))
            {
                if (value.Contains("."))
                {
                    AutoSuggestValue = string.Empty;
                    IsDomainNameEnteredInIPAddress = false;
                }
                else
                {
                    AutoSuggestValue = value + (SelectedRegion == 0 ? PostfixMyZenratecCloud : PostfixMyZenratecCloudCN);
                    IsDomainNameEnteredInIPAddress = true;
                }
            }

            if (value == string.Empty && IsDomainNameEnteredInIPAddress)
            {
                IsDomainNameEnteredInIPAddress = false;
            }
        }

        public NASEntryModel()
        {
            // Created here so the VPNPort rule can read NASEntryProperties.VPNType without a null
            // check.
            NASEntryProperties = new NASEntryPropertiesModel();
        }
        #endregion
        #region Error Property



        /// <summary>
        /// There is no object-level error; messages come only from the indexer.
        /// </summary>
        public override string Error => string.Empty;
        public void DoValidation()
        {
            // Raising these names prompts bindings to query the indexer again, so fields the user
            // has not touched are validated too.
            RaisePropertyChanged("Name");
            RaisePropertyChanged("IPAddress");
            RaisePropertyChanged("VPNPort");
        }


        public override string this[string columnName]
        {
            get
            {
                var validationMessage = string.Empty;
                switch (columnName)
                {
                    case "Name":
                        if (string.IsNullOrEmpty(Name))
                            validationMessage = Strings.Name_Empty;
                        break;
                    case "IPAddress":
                        if (string.IsNullOrEmpty(IPAddress))
                            validationMessage = Strings.Domain_Empty;
                        else if (!IsIPAddressValid())
                        {
                            validationMessage = Strings.Domain_Invalid;
                        }
                        break;
                    case "VPNPort":
                        // By operator precedence this reads (QBelt_Client and no port) or (port
                        // 0). VPNType 4096 with a null port fails, 256 with a null port passes,
                        // and any type with port 0 fails.
                        if (NASEntryProperties.VPNType == (long)NASAPIConfigType.QBelt_Client && !VPNPort.HasValue ||
                            (VPNPort.HasValue && VPNPort.Value == 0))
                            validationMessage = Strings.VPNPort_Empty;
                        break;
                }
                // Non-empty messages are stored through AddOrUpdateValidationErrors and empty ones
                // remove the entry, so stored errors follow the latest check; an unknown column
                // name only clears.
                if (validationMessage != string.Empty)
                {
                    AddOrUpdateValidationErrors(columnName, validationMessage);
                }
                else if (validationMessage == string.Empty)
                {
                    RemoveValidationErrorIfExist(columnName);
                }
                return validationMessage;
            }
        }

        private bool IsIPAddressValid()
        {
            bool matchStatus = true;
            // Text without letters must contain a dotted quad somewhere, because the match is not
            // anchored. Text with letters must be a host name that Uri.CheckHostName recognises,
            // so "a b" yields Unknown and fails.
            if (!IfIPAddressContainsAlphabets(IPAddress))
            {
                matchStatus = Regex.Match(IPAddress, ipAddressRegex).Success;
            }
            else
            {
                matchStatus = Uri.CheckHostName(IPAddress) != UriHostNameType.Unknown;
            }
            return matchStatus;
        }

        private bool IfIPAddressContainsAlphabets(string value)
        {
            // Any ASCII letter counts, so an IPv6 literal such as "fe80::1" takes the host-name
            // path.
            return Regex.Match(value, @"[a-zA-Z]").Success;
        }
        #endregion

        /// <summary>
        /// The client values 256, 512, 1024 and 4096 equal the constants in
        /// NASEntryPropertiesModel; AllVPNServer, 7, is 1, 2 and 4 combined.
        /// </summary>
        private enum NASAPIConfigType
        {
            Default = 0,
            PPTPServer = 1,
            L2TP_IPSecServer = 2,
            OpenVPNServer = 4,
            OpenVPNClient = 32,
            AllVPNServer = 7,
            AllVPNClient = 56,
            QBeltServer = 16,
            [Description("PPTP")]
            PPTPClient = 256,
            [Description("L2TP")]
            L2TP_IPSecClient = 512,
            [Description("OpenVPN")]
            OpenVPN_Client = 1024,
            [Description("QBelt")]
            QBelt_Client =  4096,
        }

    }
}
