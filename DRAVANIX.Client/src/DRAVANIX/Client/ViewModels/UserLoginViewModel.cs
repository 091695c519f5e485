/*
 * Backs a login dialog with three modes chosen through LoginMode: VyprVPN login, default
 * credentials, or an expired session. Each mode sets the header, error text, button caption and
 * IsModeVyprVPN, and VyprVPN mode also preloads remembered credentials from user settings. Field
 * checks go through IDataErrorInfo: the indexer records or removes a per-field error, and Next
 * continues only when IsValidationSuccessful passes. On success in VyprVPN mode, the remember
 * choice and credentials are saved to settings. Next then sets ShouldContinue and raises Close,
 * while Cancel closes with ShouldContinue false.
 */
using Prism.Commands;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using System;
using System.Windows.Input;
using DRAVANIX.Core.Common;
using DRAVANIX.Client.Constants;
using DRAVANIX.Core;
using System.Windows;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core.Constants;
using System.ComponentModel;

namespace DRAVANIX.Client.ViewModels
{
    public class UserLoginViewModel : ViewModelBase, IDialogViewModel, IDataErrorInfo
    {
        #region Properties

        public ICommand NextCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand PasswordKeyDownCommand { get; set; }
        public ICommand PasswordMouseDownCommand { get; set; }

        bool areCredentialsInvalid = false;

        public bool AreCredentialsInvalid
        {
            get { return areCredentialsInvalid; }
            set
            {
                SetProperty(ref areCredentialsInvalid, value);
            }
        }

        bool isValidationUnSuccessful;

        public bool IsValidationUnSuccessful
        {
            get { return isValidationUnSuccessful; }
            set
            {
                SetProperty(ref isValidationUnSuccessful, value);
            }
        }

        DRAVANIX.Client.Model.UserLoginModel userLogin;
        public DRAVANIX.Client.Model.UserLoginModel UserLogin
        {
            get { return userLogin; }
            set
            {
                SetProperty(ref userLogin, value);
            }
        }

        bool shouldContinue;
        public bool ShouldContinue
        {
            get { return shouldContinue; }
            set
            {
                SetProperty(ref shouldContinue, value);
            }
        }


        string headerString = string.Empty;
        public string HeaderString
        {
            get { return headerString; }
            set
            {
                SetProperty(ref headerString, value);                
            }
        }

        string validationErrorString = string.Empty;
        public string ValidationErrorString
        {
            get { return validationErrorString; }
            set
            {
                SetProperty(ref validationErrorString, value);
            }
        }

        string nextButtonString = string.Empty;
        public string NextButtonString
        {
            get { return nextButtonString; }
            set
            {
                SetProperty(ref nextButtonString, value);
            }
        }


        private UserLoginMode userLoginMode;
        public UserLoginMode LoginMode
        {
            get { return userLoginMode; }
            set
            {
                SetProperty(ref userLoginMode, value);
                // This runs on every set, even when the mode is unchanged, so VyprVPN credentials
                // are reloaded from settings each time. Until LoginMode is set, the header, error
                // and button strings stay empty and IsModeVyprVPN stays false.
                UpdateUIForLoginMode(value);
            }
        }



        bool isModeVyprVPN;
        public bool IsModeVyprVPN
        {
            get { return isModeVyprVPN; }
            set
            {
                SetProperty(ref isModeVyprVPN, value);
            }
        }

        bool isRememberMeChecked;
        public bool IsRememberMeChecked
        {
            get { return isRememberMeChecked; }
            set
            {
                SetProperty(ref isRememberMeChecked, value);
            }
        }

        string username = string.Empty;        
        public string Username
        {
            get { return username; }
            set
            {
                SetProperty(ref username, value);
            }
        }

        string password = string.Empty;
        public string Password
        {
            get { return password; }
            set
            {
                SetProperty(ref password, value);
            }
        }


        public bool StopNavigateToSelectNASView { get; set; }

        #endregion

        #region Events

        public event EventHandler Close;

        #endregion

        #region Constructor

        public UserLoginViewModel()
        {
            // Created here so UserLogin is never null after construction.
            UserLogin = new UserLoginModel();

            //Initialize Command
            NextCommand = new DelegateCommand(NextCommandExecute);
            CancelCommand = new DelegateCommand(CancelCommandExecute);
            PasswordKeyDownCommand = new DelegateCommand(PasswordKeyDownCommandExecute);
            PasswordMouseDownCommand = new DelegateCommand(PasswordKeyDownCommandExecute);
            IsValidationUnSuccessful = false;
        }
        #endregion

        private void PasswordKeyDownCommandExecute()
        {
        }

        private void UpdateUIForLoginMode(UserLoginMode loginMode)
        {

            // Any mode other than these three leaves the previous texts and flags in place.
            switch (loginMode)
            {
                case UserLoginMode.VyprVPNLogin:
                    IsModeVyprVPN = true;
                    HeaderString = Strings.EnterVyprVPNCredentials_Header;
                    ValidationErrorString = Strings.VyprVPN_InvalidVyprVPNCredentials;
                    NextButtonString = Strings.Button_Login;
                    // This runs after IsModeVyprVPN is set, and its Username and Password
                    // assignments feed the same fields the indexer validates.
                    UpdateSettingsForVyprVPNParameters();
                    break;
                case UserLoginMode.Default:
                    IsModeVyprVPN = false;
                    HeaderString = Strings.EnterCredentials_Header;
                    ValidationErrorString = Strings.InvalidCredentials_Message;
                    NextButtonString = Strings.Button_Connect;
                    break;
                case UserLoginMode.SessionExpired:
                    IsModeVyprVPN = false;
                    HeaderString = Strings.Session_Expired_Text;
                    ValidationErrorString = Strings.InvalidCredentials_Message;
                    NextButtonString = Strings.Button_Login;
                    break;
            }
        }

        private void UpdateSettingsForVyprVPNParameters()
        {
            if (DRAVANIXUserSettings.Default.VyprVPNRememberMe == true)
            {
                IsRememberMeChecked = true;
                Username = DRAVANIXUserSettings.Default.VyprVPNUsername;
                // The remembered password is kept Base64-encoded in settings and decoded here;
                // NextCommandExecute does the matching encode on save.
                Password = DRAVANIXUserSettings.Default.VyprVPNPassword.Base64Decode();
            }
            else
            {
                // An unchecked remember option leaves Username and Password as they were rather
                // than clearing them.
                IsRememberMeChecked = false;
            }
        }

        private bool IsValidationSuccess()
        {
            if (IsModeVyprVPN)
            {
                return IsValidationSuccessful();
            }

            return IsValidationSuccessful();
        }
        #region Command Execute Methods
        private void NextCommandExecute()
        {
            // On failure only IsValidationUnSuccessful is set. After the constructor nothing in
            // this class resets it to false, so once shown it stays shown until a caller clears
            // it.
            if (IsValidationSuccess())
            {
                if (IsModeVyprVPN)
                {
                    // The remember choice is saved even when false, and unchecking it also blanks
                    // the saved user name and password, so the next VyprVPN login starts with
                    // empty fields.
                    DRAVANIXUserSettings.Default.VyprVPNRememberMe = IsRememberMeChecked;
                    if (IsRememberMeChecked)
                    {
                        DRAVANIXUserSettings.Default.VyprVPNUsername = Username;
                        DRAVANIXUserSettings.Default.VyprVPNPassword = Password.Base64Encode();
                    }
                    else
                    {
                        DRAVANIXUserSettings.Default.VyprVPNUsername = string.Empty;
                        DRAVANIXUserSettings.Default.VyprVPNPassword = string.Empty;
                    }

                    // Writes all the settings changed above out in one call, after every field has
                    // been updated.
                    DRAVANIXUserSettings.Default.Save();
                }
                ShouldContinue = true;
                Close(this, null);
            }
            else
            {
                IsValidationUnSuccessful = true;
            }
        }

        private void CancelCommandExecute()
        {
            ShouldContinue = false;
            Close(this, null);
        }

        /// <summary>
        /// The object-level error is always empty; errors are reported per field through the
        /// indexer below.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// WPF queries this for bound properties when IDataErrorInfo validation is enabled. Only
        /// Username and Password are checked, and null counts as empty; any other name yields an
        /// empty string and removes its stored error. For example, an empty Password returns
        /// Password_Empty and records it under "Password", and typing one character then removes
        /// that record.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string errorMessage = string.Empty;
                switch (columnName)
                {
                    case "Username":
                        if (string.IsNullOrEmpty(Username))
                            errorMessage = Strings.Username_Empty;
                        break;
                    case "Password":
                        if (string.IsNullOrEmpty(Password))
                            errorMessage = Strings.Password_Empty;
                        break;


                }
                // The else-if always holds when it is reached, so every call either adds or
                // removes an entry. This keeps the stored errors in step with the latest check.
                if (errorMessage != string.Empty)
                {
                    AddOrUpdateValidationErrors(columnName, errorMessage);
                }
                else if (errorMessage == string.Empty)
                {
                    RemoveValidationErrorIfExist(columnName);
                }
                return errorMessage;
            }
        }

        #endregion
    }
}
