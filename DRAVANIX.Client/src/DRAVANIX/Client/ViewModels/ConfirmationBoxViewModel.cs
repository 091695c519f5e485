using System;

using Prism.Commands;
using Prism.Mvvm;

using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Core.Common;
using Strings = DRAVANIX.Client.Shared.Resources.Strings;

namespace DRAVANIX.Client.ViewModels
{
    /// <summary>
    /// ViewModel class for Confirmation Box
    /// </summary>
    public class ConfirmationBoxViewModel : BindableBase, IDialogViewModel
    {
        #region Private Members

        MessageBoxTypeOptions messageBoxTypeOption;
        string overriddenTitle;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised by both the OK and Cancel commands after UserResponse is set. A listener must be
        /// attached before either command runs.
        /// </summary>
        public event EventHandler Close;

        #endregion

        #region Public Members

        /// <summary>
        /// Gets or sets the user response
        /// true  - Yes
        /// false - No
        /// Null - Other operations
        /// </summary>
        public bool? UserResponse { get; set; }

        /// <summary>
        /// Gets or sets a title that overrides the one derived from the message box type.
        /// </summary>
        public string OverriddenTitle
        {
            get { return overriddenTitle; }
            set
            {
                // MessageType is computed from this value, so it has to be re-raised as well.
                // Otherwise a bound title would keep showing the old text.
                SetProperty<string>(ref overriddenTitle, value);
                RaisePropertyChanged("MessageType");
            }
        }

        /// <summary>
        ///  Gets a string representing the type of message box.
        /// </summary>
        public string MessageType // Convert DRAVANIX.Client.Constants.MessageBoxTypeOptions to a formatted string
        {
            get
            {
                // A null, empty or whitespace override falls back to the title derived from
                // MessageBoxTypeOption. Any other value wins over that title.
                return string.IsNullOrWhiteSpace(OverriddenTitle) ? GetDefaultTitle() : OverriddenTitle;
            }
        }

        /// <summary>
        /// Display a formatted message for the specified message box type.
        /// </summary>
        private string GetDefaultTitle()
        {
            string returnValue = string.Empty;
            switch (MessageBoxTypeOption)
            {
                // This type takes its title from the string resources. Every other type uses its
                // enum description.
                case MessageBoxTypeOptions.ErrorVyprVPNTunnelCreation:
                    returnValue = Strings.ErrorVyprVPNTunnelCreation;
                    break;
                default:
                    returnValue = MessageBoxTypeOption.GetDescription();
                    break;
            }
            return returnValue;
        }


        /// <summary>
        /// Gets or sets the message to user
        /// </summary>
        public string MessageToUser { get; set; }

        /// <summary>
        /// Gets or sets the message link
        /// </summary>
        public string MessageLink { get; set; }

        /// <summary>
        /// Gets or sets the message box type option.
        /// </summary>
        public MessageBoxTypeOptions MessageBoxTypeOption
        {
            get
            {
                return messageBoxTypeOption;
            }
            set
            {
                SetProperty<MessageBoxTypeOptions>(ref messageBoxTypeOption, value);
                // MessageType depends on this value too, so it is re-raised whenever the type
                // changes.
                RaisePropertyChanged("MessageType");
            }
        }

        /// <summary>
        /// The command fired when OK button is clicked
        /// </summary>
        public DelegateCommand OnOkCommand { get; private set; }

        /// <summary>
        /// The command fired when Cancel button is clicked
        /// </summary>
        public DelegateCommand OnCancelCommand { get; private set; }

        /// <summary>
        /// Gets or sets the optional flag indicating whether or not to stop UI navigation from proceed to SelectNASView, called from the NavigateToNASContext() and ContinueNavigateToNASContext() methods.
        /// </summary>
        public bool StopNavigateToSelectNASView { get; set; }

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Constructor of the ConfirmationBoxViewModel
        /// </summary>
        public ConfirmationBoxViewModel()
        {
            OnOkCommand = new DelegateCommand(OnOkCommandExecute);
            OnCancelCommand = new DelegateCommand(OnCancelCommandExecute);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cancel Command execute method
        /// </summary>
        private void OnCancelCommandExecute()
        {
            // False means No. UserResponse stays null if the dialog closes without either command.
            UserResponse = false;
            this.Close(this, null);
        }

        /// <summary>
        /// ok Command execute method
        /// </summary>
        private void OnOkCommandExecute()
        {
            // True means Yes. The value is set before Close so that handlers can read it.
            UserResponse = true;
            this.Close(this, null);
        }

        #endregion
    }
}
