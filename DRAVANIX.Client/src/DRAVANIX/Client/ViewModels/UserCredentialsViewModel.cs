/*
 * Backs the credentials dialog for a saved NAS entry. Assigning SelectedNASEntry copies its
 * StaySignedIn flag into SaveInDatabase and fills DummyPasswordText with one dot per character of
 * the stored secure password, so the length shows without the text. Save checks the user name and
 * password, writes the remember choice into the entry itself, persists it through
 * ISavedNASEntryManager as an authentication update and then closes. A failed check only sets
 * UserMessage and keeps the dialog open. Cancel closes with IsConnectClicked false.
 */
using Prism.Commands;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Core.Constants;
using System;
using System.Windows;
using DRAVANIX.Client.Services;
using System.Windows.Automation;
using DRAVANIX.Client.Constants;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace DRAVANIX.Client.ViewModels
{
    public class UserCredentialsViewModel : ViewModelBase, IDialogViewModel
    {
        #region Events

        public event EventHandler Close;

        #endregion
        /// <summary>
        /// This is used only on save, to persist the edited entry.
        /// </summary>
        ISavedNASEntryManager savedNASManager;
        #region Properties

        public DelegateCommand CancelCommand
        {
            get;
            set;
        }

        public DelegateCommand SaveCredentialsCommand
        {
            get;
            set;
        }

        public NASEntryModel SelectedNASEntry
        {
            get
            {
                return selectedNASEntry;
            }
            set
            {
                SetProperty(ref selectedNASEntry, value);
                // A null entry is stored, but SaveInDatabase and the dummy text keep the values
                // from the previous entry.
                if (selectedNASEntry != null)
                {
                    SaveInDatabase = selectedNASEntry.NASEntryProperties.StaySignedIn;
                    PopulateDummyPasswordText();                    
                }
            }
        }

        /// <summary>
        /// Depends on SaveInDatabase being set first, as the setter above does. For example, a
        /// five-character password with SaveInDatabase true gives five dots, and SaveInDatabase
        /// false gives an empty string.
        /// </summary>
        void PopulateDummyPasswordText()
        {
            DummyPasswordText = string.Empty;
            if (SaveInDatabase && SelectedNASEntry.NASEntryProperties.SecurePassword != null
                && SelectedNASEntry.NASEntryProperties.SecurePassword.Length > 0)
            {
                for (int i = 0; i < SelectedNASEntry.NASEntryProperties.SecurePassword.Length; i++)
                {
                    DummyPasswordText += "●";
                }
            }
        }

        public bool IsConnectClicked
        {
            get;
            set;
        }


        public bool StopNavigateToSelectNASView
        {
            get
            {
                return stopNavigateToSelectNASView;
            }
            set
            {
                SetProperty(ref stopNavigateToSelectNASView, value);
                // True also shows the invalid-credentials message; false clears it.
                UserMessage = value ? Strings.InvalidCredentials_Message : string.Empty;
            }
        }

        public bool SaveInDatabase
        {
            get
            {
                return saveInDatabase;
            }
            set
            {
                SetProperty(ref saveInDatabase, value);
            }
        }

        public string UserMessage
        {
            get
            {
                return userMessage;
            }
            set
            {
                SetProperty(ref userMessage, value);
            }
        }
        public bool IsRememberEnabled
        {
            get;
            set;
        }
        public string ConnectionButtonText
        {
            get { return connectionButtonText; }
            set
            {
                SetProperty(ref connectionButtonText, value);
            }
        }
        public string TitleText
        {
            get { return titleText; }
            set
            {
                // Null, empty or whitespace input falls back to the default credentials header, so
                // the title is never blank after a set.
                SetProperty(ref titleText, (String.IsNullOrWhiteSpace(value) ? Strings.EnterCredentials_Header : value));
            }
        }
        public string DummyPasswordText
        {
            get { return dummyPasswordText; }
            set
            {
                SetProperty(ref dummyPasswordText, value);
            }
        }


        string userMessage;
        NASEntryModel selectedNASEntry;
        bool stopNavigateToSelectNASView;
        bool saveInDatabase;
        string connectionButtonText;
        string titleText;
        string dummyPasswordText;
        #endregion

        #region Constructor

        public UserCredentialsViewModel(ISavedNASEntryManager savedNASManager)
        {
            this.savedNASManager = savedNASManager;
            //Initialize Command
            CancelCommand = new DelegateCommand(CancelCommandExecute);
            SaveCredentialsCommand = new DelegateCommand(SaveCredentialsCommandExecute);
        }

        #endregion

        #region Command Execute Methods
        private void SaveCredentialsCommandExecute()
        {
            // This is set before validation, so a rejected attempt still leaves IsConnectClicked
            // true. The dialog stays open in that case because Close is not raised.
            IsConnectClicked = true;
            // The checks run in order and stop at the first failure: a blank user name first, then
            // an empty secure password.
            if (String.IsNullOrWhiteSpace(SelectedNASEntry.NASEntryProperties.UserName))
            {
                UserMessage = Strings.Username_Empty;
            }
            else if (SelectedNASEntry.NASEntryProperties.SecurePassword != null && SelectedNASEntry.NASEntryProperties.SecurePassword.Length == 0)
            {
                UserMessage = Strings.Password_Empty;
            }
            else
            {
                // You want to remember?
                if (SaveInDatabase)
                {
                    // Let's update the current instance itself, so that while we continue connecting, we will have the updated state
                    SelectedNASEntry.NASEntryProperties.Password = GenericHelper.EncodeSecurePasswordToBase64(SelectedNASEntry.NASEntryProperties.SecurePassword);
                    SelectedNASEntry.NASEntryProperties.StaySignedIn = true;
                }
                else
                {
                   // When the user does not choose to be remembered, the stored password is
                   // blanked and StaySignedIn is cleared on this same instance before it is
                   // persisted.
                   SelectedNASEntry.NASEntryProperties.Password = string.Empty;
                   SelectedNASEntry.NASEntryProperties.StaySignedIn = false;
                }

                // This runs for both choices, so turning remember off also overwrites what was
                // saved before. Close follows only after this call returns.
                savedNASManager.UpdateNASEntry(SelectedNASEntry, UpdateNASEntryType.Authentication);

                Close(this, null);
            }
        }

        private void CancelCommandExecute()
        {
            IsConnectClicked = false;
            Close(this, null);
        }
        #endregion
    }
}
