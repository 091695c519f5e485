/*
 * Bindable credentials and connection settings for one entry, validated per column through the
 * indexer. The VPN type codes 256, 512, 1024 and 4096 drive most rules: setting VPNType resets
 * dependent fields for tier-2 entries and re-raises PreSharedKey. The port rules read
 * IsAssociatedNASTier2, IsTier2NASQNAP and DetectPortAutomatically, so the setters of the last two
 * re-raise the port names to re-run those rules.
 */
using DRAVANIX.Client.Model.Base;
using DRAVANIX.Client.Shared.Resources;
using System;
using System.Linq;
using System.Security;

namespace DRAVANIX.Client.Model
{
    public class NASEntryPropertiesModel : ModelBase
    {
        #region Member Variables
        private string userName;
        private long? vpnType;

        /// <summary>
        /// Client VPN codes. NASEntryModel compares this VPNType against its enum values, which
        /// equal these constants.
        /// </summary>
        private const long PPTP_VALUE = 256;
        private const long L2TP_VALUE = 512;
        private const long OPENVPN_VALUE = 1024;
        private const long QBELT_VALUE = 4096;
        private bool detectPortAutomatically;
        private long? lanPortUser;
        private long? internetPortUser;
        private bool isTier2NASInEditMode;
        private bool isTier2NASQNAP;
        private long? vpnPortUser;
        private bool secureSignIn;
        #endregion
        #region Properties
        public long ID { get; set; }
        public string UserName {
            get { return userName; }
            set {
                SetProperty(ref userName, value);
            }
        }
        public string Password { get; set; }
        public string Qtoken { get; set; }
        public long? IsUserOverriden { get; set; }
        public long? CreatedAt { get; set; }
        public decimal? UpdatedAt { get; set; }
        public long? VPNType {
            get
            {
                return vpnType;
            }
            set
            {
                // The reset runs on every assignment, even when the same value is set again.
                this.vpnType = value;
                UpdateNASValuesWhenVPNTypeChanged(value);
            }
        }
        public string VPNTypeString {
            get
            {
                // 512 gives "L2TP" and 4096 gives "QBelt"; null or any other code gives an empty
                // string.
                if (!vpnType.HasValue)
                    return string.Empty;

                switch (vpnType.Value)
                {
                    case PPTP_VALUE:
                        return "PPTP";
                    case L2TP_VALUE:
                        return "L2TP";
                    case OPENVPN_VALUE:
                        return "OpenVPN";
                    case QBELT_VALUE:
                        return "QBelt";
                    default:
                        return string.Empty;
                }
            }
        } // OpenVPN(1024), PPTP(256), L2TP(512)

        public long? Authentication { get; set; }
        public long? Encryption { get; set; }

        public string PreSharedKey { get; set; }

        public long AssociatedNAS { get; set; }
        public long? LANPort { get; set; }
        public long? LANSecurePort { get; set; }
        public long? InternetPort { get; set; }
        public long? InternetSecurePort { get; set; }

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
        public long? VPNPortUser
        {
            get { return vpnPortUser; }
            set { SetProperty(ref vpnPortUser, value); }
        }
        public bool DetectPortAutomatically
        {
            get
            {
                return detectPortAutomatically;
            }
            set
            {
                SetProperty(ref detectPortAutomatically, value);
                // Switching auto-detection off fills missing or zero ports with 443 when
                // SecureSignIn is set, and with 8080 otherwise. For example, SecureSignIn true
                // with LANPortUser null gives 443, while an existing 5000 is kept.
                if (!DetectPortAutomatically)
                {
                    if (!InternetPortUser.HasValue ||
                        (InternetPortUser.HasValue && InternetPortUser.Value == 0))
                        InternetPortUser =  SecureSignIn ? 443 : 8080;

                    if (!LANPortUser.HasValue ||
                        (LANPortUser.HasValue && LANPortUser.Value == 0))
                        LANPortUser = SecureSignIn ? 443 : 8080;
                }


                // Raised even when the ports are unchanged, because both port rules read
                // DetectPortAutomatically.
                RaisePropertyChanged("LANPortUser");
                RaisePropertyChanged("InternetPortUser");
            }
        }

        public bool SecureSignIn
        {
            get
            {
                return secureSignIn;
            }
            set
            {
                // Affects only the defaults chosen when auto-detection is later switched off;
                // ports that are already filled are not changed.
                SetProperty(ref secureSignIn, value);
            }
        } // signed in to NAS via SSL or not        
        public bool StaySignedIn { get; set; }
        #endregion

        //If association NAS is Tier 2
        public bool IsAssociatedNASTier2 { get; set; }        
        public bool IsTier2NASQNAP
        {
            get
            {
                return isTier2NASQNAP;
            }
            set
            {
                SetProperty(ref isTier2NASQNAP, value);
                // IsValidInternetPort reads this flag, so InternetPortUser is raised to re-run its
                // rule.
                RaisePropertyChanged("InternetPortUser");
            }
        }

        public bool IsTier2NASInEditMode
        {
            get { return isTier2NASInEditMode; }
            set
            {
                SetProperty(ref isTier2NASInEditMode, value);
                // Raises InternetPortUser so its validation runs again when edit mode changes.
                RaisePropertyChanged("InternetPortUser");
            }
        }

        public SecureString SecurePassword { get; set; }

        public NASEntryPropertiesModel()
        {
            // Assigned through the setters, which also raise InternetPortUser.
            IsAssociatedNASTier2 = false;
            IsTier2NASInEditMode = false;
            IsTier2NASQNAP = false;
        }
        #region Error Property



        public override string Error
        {
            get { return string.Empty; }
        }

        public override string this[string columnName]
        {
            get
            {
                var validationMessage = string.Empty;
                switch (columnName)
                {
                    case "UserName":
                        // Whitespace-only names count as empty; otherwise IsUsernameIncorrect
                        // looks for the characters that the message lists.
                        if (string.IsNullOrWhiteSpace(UserName))
                            validationMessage = Strings.Username_Empty;
                        else if (IsUsernameIncorrect())
                        {
                            validationMessage = "Username cannot contain `*=+[]|;:'\",<>/?% characters";
                        }
                        break;
                    case "Password":
                        // A password is required only for tier-2 associated entries.
                        if (IsAssociatedNASTier2 && string.IsNullOrEmpty(Password))
                            validationMessage = Strings.Password_Empty;
                        break;
                    case "PreSharedKey":
                        // A key is required for L2TP (512) and QBelt (4096) only; other or null
                        // types accept an empty key.
                        if ((VPNType == L2TP_VALUE ||
                            VPNType == QBELT_VALUE) &&
                            string.IsNullOrWhiteSpace(PreSharedKey))
                            validationMessage = Strings.PresharedKey_Empty;
                        break;
                    case "LANPortUser":
                        // Port 0 counts as missing; with auto-detection on, no port is required.
                        if (!DetectPortAutomatically && (LANPortUser == null || LANPortUser == 0))
                            validationMessage = Strings.LanPort_Empty;
                break;

                    case "InternetPortUser":
                        if (!IsValidInternetPort())
                            validationMessage = Strings.InternetPort_Empty;
                break;
                    case "VPNPortUser":
                if(!IsValidDRAVANIXPort())                
                    validationMessage = Strings.VPNPort_Empty;
                break;
                }
                // Non-empty messages are stored, and empty ones remove the stored error for the
                // column.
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

      

        /// <summary>
        /// Only QBelt needs a VPN port: tier-2 entries always need one, other entries only when
        /// auto-detection is off. For example, VPNType 4096, not tier-2, auto-detection on and
        /// VPNPortUser null is valid; with auto-detection off it is not.
        /// </summary>
        private bool IsValidDRAVANIXPort()
        {
            bool returnResult = true;

            if (VPNType != null && (VPNType == QBELT_VALUE))
            {
                if ((IsAssociatedNASTier2 && (!VPNPortUser.HasValue || (VPNPortUser.HasValue && VPNPortUser.Value == 0))) ||
                (!IsAssociatedNASTier2 && !DetectPortAutomatically && (!VPNPortUser.HasValue ||
                (VPNPortUser.HasValue && VPNPortUser.Value == 0))))
                    returnResult = false;
            }

            return returnResult;
        }

        private bool IsValidInternetPort()
        {
            bool returnResult = true;

            // A null or 0 port fails when the entry is tier-2 with IsTier2NASQNAP set, or not
            // tier-2 with auto-detection off; a tier-2 entry without IsTier2NASQNAP always passes.
            if (IsAssociatedNASTier2 && IsTier2NASQNAP && (!InternetPortUser.HasValue || (InternetPortUser.HasValue && InternetPortUser.Value == 0)) ||
            (!IsAssociatedNASTier2 && !DetectPortAutomatically && (!InternetPortUser.HasValue ||
            (InternetPortUser.HasValue && InternetPortUser.Value == 0))))
                returnResult = false;

            return returnResult;
        }

        private bool IsUsernameIncorrect()
        {
            var matchStatus = false;
            if (!string.IsNullOrEmpty(UserName))
            {
                // UserName.Contains is passed as a method group, so one forbidden character
                // anywhere fails, e.g. "ad;min".
                matchStatus = new string[] { "`", "*", "=", "+", "[", "]", "|", ";", ":", "'", ",","<",">", "/","?","%","\""}.Any(UserName.Contains);
            }
            return matchStatus;
        }
        /// <summary>
        /// Acts only on tier-2 entries. PPTP and OpenVPN clear PreSharedKey and VPNPortUser. L2TP
        /// keeps the key it requires but clears Encryption and VPNPortUser. QBelt keeps all values
        /// and re-raises VPNPortUser, whose rule applies only to QBelt. Other codes change nothing.
        /// </summary>
        private void UpdateNASValuesWhenVPNTypeChanged(long? newVPNType)
        {
            if (IsAssociatedNASTier2)
            {
                switch (newVPNType)
                {
                    case PPTP_VALUE:
                        // PreSharedKey is an auto-property, so its change is raised by hand.
                        PreSharedKey = string.Empty;  
                        RaisePropertyChanged("PreSharedKey");
                        VPNPortUser = null;
                    // Raised explicitly so the VPNPortUser rule runs again for the new type, even
                    // if the port was already null.
                    RaisePropertyChanged("VPNPortUser");
                        break;
                    case L2TP_VALUE:
                        Encryption = null;
                        VPNPortUser = null;
                        RaisePropertyChanged("VPNPortUser");
                        break;
                    case OPENVPN_VALUE:
                        PreSharedKey = string.Empty; 
                        RaisePropertyChanged("PreSharedKey");
                        VPNPortUser = null;
                        RaisePropertyChanged("VPNPortUser");
                        break;
                    case QBELT_VALUE:
                        RaisePropertyChanged("VPNPortUser");
                        break;
                }
            }
            // Raised for every type and for non-tier-2 entries too, because the key requirement
            // depends on VPNType.
            RaisePropertyChanged("PreSharedKey");
        }
        #endregion
    }
}
