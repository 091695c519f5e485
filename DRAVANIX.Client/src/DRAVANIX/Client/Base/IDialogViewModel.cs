using System;

namespace DRAVANIX.Client.Base
{
    /// <summary>
    /// Configures ViewModel as Dialog with certain properties
    /// </summary>
    public interface IDialogViewModel
    {
        #region Events

        /// <summary>
        /// Event for ViewModel to notify View that the dialog should close.
        /// </summary>
        event EventHandler Close;

        #endregion Events

        #region Public Properties
        /// <summary>
        /// Gets or sets a value indicating whether navigation to the select NAS view is stopped.
        /// </summary>
        /// <value>
        /// <c>true</c> to stop navigating to the select NAS view; otherwise, <c>false</c>.
        /// </value>
        bool StopNavigateToSelectNASView { get; set; }
        #endregion Public Properties
    }
}
