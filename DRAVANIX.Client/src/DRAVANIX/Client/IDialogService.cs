using DRAVANIX.Core;
using System;
using DRAVANIX.Client.Base;
using System.Collections.ObjectModel;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Model;
namespace DRAVANIX.Client
{
    /// <summary>
    /// <see cref="IDialogService"/> interface
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows the login view as dialog.
        /// </summary>
        /// <param name="callback">The callback.</param>
        void ShowLoginViewAsDialog(Action<IDialogViewModel> callback,bool stopNavigateToSelectNASView=false,bool isLoginForRefreshToken=false);

        /// <summary>
        /// Shows the confirmation box as dialog.
        /// </summary>
        /// <param name="messageToUser">The message to user.</param>
        /// <param name="linkToUser">The link to user.</param>
        /// <param name="messageBoxType">Type of the message box.</param>
        /// <param name="callback">The callback.</param>
        void ShowConfirmationBoxAsDialog(string messageToUser, string linkToUser, MessageBoxTypeOptions messageBoxType, Action<IDialogViewModel> callback, string title = null);

        /// <summary>
        /// Shows the confirmation box as dialog.
        /// </summary>
        /// <param name="messageToUser">The message to user.</param>
        /// <param name="messageBoxType">Type of the message box.</param>
        /// <param name="callback">The callback.</param>
        void ShowConfirmationBoxAsDialog(string messageToUser, MessageBoxTypeOptions messageBoxType = MessageBoxTypeOptions.GenericMessage, Action<IDialogViewModel> callback = null, string title = null);

        /// <summary>
        /// Shows the credentials view as dialog.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="showInvalidCredentialsMessage">if set to <c>true</c> [show invalid credentials message].</param>
        void ShowCredentialsViewAsDialog(Action<IDialogViewModel> callback, NASEntryModel selectedNASEntry, bool showInvalidCredentialsMessage = false, bool isRememberEnable = true, ActionType action = ActionType.Connect, string titleText = "");

        /// <summary>
        /// Shows the protocol selection view.
        /// </summary>
        void ShowProtocolSelectionView(Action<IDialogViewModel> callback);

        /// <summary>
        /// Shows the install progress view.
        /// </summary>
        void ShowInstallProgressView(Action<IDialogViewModel> callback, string hostAddress, string sessionId, string packageName);

        /// <summary>
        /// Shows the 2 step view.
        /// </summary>
        /// <param name="remoteIP">The remote ip.</param>
        void Show2StepView(Action<IDialogViewModel> callback, string remoteIP, string username, string password,int lostphone, string securityQuestion,bool noMoreRetry,bool showRemember,string errorMessage);
    
    
        /// <summary>
        /// Shows the user login view.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="showInvalidCredentials">if set to <c>true</c> [show invalid credentials].</param>
        /// <param name="userLoginMode">The user login mode.</param>
        void ShowUserLoginView(Action<IDialogViewModel> callback, bool showInvalidCredentials = false, UserLoginMode userLoginMode = UserLoginMode.Default);

        /// <summary>
        /// Shows the vypr VPN protocol selection view.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="isEditMode">if set to <c>true</c> [is edit mode].</param>
        /// <param name="protocol">The protocol.</param>
        /// <param name="isAutomaticallyReconnect">if set to <c>true</c> [is automatic reconnect].</param>
        void ShowVyprVPNProtocolSelectionView(Action<IDialogViewModel> callback, bool isEditMode = false, VyprVPNProtocol protocol = VyprVPNProtocol.OpenVPN, bool isAutomaticallyReconnect = false);
        /// <summary>
        /// Shows the shared folder picker over the given collection. Like every method in this
        /// interface it returns void, so whatever the user picks reaches the caller only through
        /// the callback's IDialogViewModel. The callback is the first argument here.
        /// </summary>
        void ShowSharedFolderSelectionView(Action<IDialogViewModel> callback, ObservableCollection<SharedFolderModel> SharedFolders);
        /// <summary>
        /// Shows the update notification. Here the callback is the second argument, after the
        /// version text, so calls cannot be copied unchanged from neighbouring methods. The version
        /// is taken as a plain string, with no parsing at this level. notifyFromAutoChecking has no
        /// default value, so every caller must state whether the notice comes from automatic
        /// checking.
        /// </summary>
        void ShowUpdateNotification(string versionNumber, Action<IDialogViewModel> callback,bool notifyFromAutoChecking);
    }

}
