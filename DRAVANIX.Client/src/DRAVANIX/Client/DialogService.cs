/*
 * Builds each dialog's view model from the container, copies the caller's arguments onto it, and
 * passes the view and view model to ShowDialog, which blocks in a modal window until the dialog
 * closes. Because the callback runs synchronously before the Show method returns, callers can
 * capture the view model in a local variable inside the callback and test it on the next line.
 * Nothing is kept between calls: each call resolves its view model from the container and creates
 * a new view.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Unity;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.ViewModels;
using DRAVANIX.Client.Views;
using DRAVANIX.Core.Common;

namespace DRAVANIX.Client
{
    /// <summary>
    /// Shows each dialog view with its view model in a modal window over the main window. A call
    /// returns when the view model raises Close (or the window is closed), after the callback has
    /// run with the view model, so callers read the outcome right after the call.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IUnityContainer container;

        public DialogService(IUnityContainer container)
        {
            this.container = container;
        }

        public void ShowLoginViewAsDialog(Action<IDialogViewModel> callback, bool stopNavigateToSelectNASView = false, bool isLoginForRefreshToken = false)
        {
            var viewModel = container.Resolve<LoginViewModel>();
            viewModel.StopNavigateToSelectNASView = stopNavigateToSelectNASView;
            viewModel.isRefreshToken = isLoginForRefreshToken;
            ShowDialog(new Login(), viewModel, callback);
        }

        public void ShowConfirmationBoxAsDialog(string messageToUser, string linkToUser, MessageBoxTypeOptions messageBoxType, Action<IDialogViewModel> callback, string title = null)
        {
            var viewModel = container.Resolve<ConfirmationBoxViewModel>();
            viewModel.MessageToUser = messageToUser;
            viewModel.MessageLink = linkToUser;
            viewModel.MessageBoxTypeOption = messageBoxType;
            // A null title leaves the view model's own title in place, while an empty string still
            // overrides it.
            if (title != null)
            {
                viewModel.OverriddenTitle = title;
            }

            ShowDialog(new ConfirmationBox(), viewModel, callback);
        }

        public void ShowConfirmationBoxAsDialog(string messageToUser, MessageBoxTypeOptions messageBoxType = MessageBoxTypeOptions.GenericMessage, Action<IDialogViewModel> callback = null, string title = null)
        {
            // Forwards to the overload above with no link (null). The callback defaults to null,
            // which ShowDialog skips.
            ShowConfirmationBoxAsDialog(messageToUser, null, messageBoxType, callback, title);
        }

        public void ShowCredentialsViewAsDialog(Action<IDialogViewModel> callback, NASEntryModel selectedNASEntry, bool showInvalidCredentialsMessage = false, bool isRememberEnable = true, ActionType action = ActionType.Connect, string titleText = "")
        {
            var viewModel = container.Resolve<UserCredentialsViewModel>();
            viewModel.SelectedNASEntry = selectedNASEntry;
            // The invalid-credentials flag is stored in StopNavigateToSelectNASView, the same
            // property ShowLoginViewAsDialog sets from its own stop flag.
            viewModel.StopNavigateToSelectNASView = showInvalidCredentialsMessage;
            viewModel.IsRememberEnabled = isRememberEnable;
            // The button label is the description text of the ActionType, which is Connect by
            // default.
            viewModel.ConnectionButtonText = action.GetDescription();
            viewModel.TitleText = titleText;
            ShowDialog(new UserCredentials(), viewModel, callback);
        }

        public void ShowProtocolSelectionView(Action<IDialogViewModel> callback)
        {
            // This dialog takes no arguments; the caller reads the outcome from
            // SelectedTunnel2Type in the callback.
            ShowDialog(new SelectTier2TunnelType(), container.Resolve<SelectTier2TunnelTypeViewModel>(), callback);
        }

        public void ShowInstallProgressView(Action<IDialogViewModel> callback, string hostAddress, string sessionId, string packageName)
        {
            var viewModel = container.Resolve<InstallationProgressBoxViewModel>();
            viewModel.HostAddress = hostAddress;
            viewModel.SessionID = sessionId;
            viewModel.PackageName = packageName;
            ShowDialog(new InstallationProgressBox(), viewModel, callback);
        }

        public void Show2StepView(Action<IDialogViewModel> callback, string remoteIP, string username, string password, int lostphone, string securityQuestion, bool noMoreRetry, bool showRemember, string errorMessage)
        {
            var viewModel = container.Resolve<TwoStepVerificationViewModel>();
            // The address, user name and password go to SetEmergencyEmailInfo, and lostphone is
            // stored unchanged as AnotherwayType.
            viewModel.SetEmergencyEmailInfo(remoteIP, username, password);
            viewModel.AnotherwayType = lostphone;
            viewModel.SecurityQuestion = securityQuestion;
            viewModel.MaxRetryCountReached = noMoreRetry;
            viewModel.IsRememberEnabled = showRemember;
            viewModel.ErrorMessage = errorMessage;
            ShowDialog(new TwoStepVerification(), viewModel, callback);
        }

        public void ShowUserLoginView(Action<IDialogViewModel> callback, bool showInvalidCredentials = false, UserLoginMode userLoginMode = UserLoginMode.Default)
        {
            var viewModel = container.Resolve<UserLoginViewModel>();
            viewModel.LoginMode = userLoginMode;
            viewModel.AreCredentialsInvalid = showInvalidCredentials;
            ShowDialog(new UserLogin(), viewModel, callback);
        }

        public void ShowVyprVPNProtocolSelectionView(Action<IDialogViewModel> callback, bool isEditMode = false, VyprVPNProtocol protocol = VyprVPNProtocol.OpenVPN, bool isAutomaticallyReconnect = false)
        {
            var viewModel = container.Resolve<SelectVyprVPNProtocolViewModel>();
            viewModel.IsEditMode = isEditMode;
            viewModel.Protocol = protocol;
            viewModel.AutomaticallyReconnect = isAutomaticallyReconnect;
            ShowDialog(new SelectVyprVPNProtocol(), viewModel, callback);
        }

        public void ShowSharedFolderSelectionView(Action<IDialogViewModel> callback, ObservableCollection<SharedFolderModel> SharedFolders)
        {
            var viewModel = container.Resolve<SelectSharedFoldersViewModel>();
            viewModel.SharedFolderCollectionView = SharedFolders;
            ShowDialog(new SelectSharedFolders(), viewModel, callback);
        }

        public void ShowUpdateNotification(string versionNumber, Action<IDialogViewModel> callback, bool notifyFromAutoChecking)
        {
            var viewModel = container.Resolve<UpdateNotificationViewModel>();
            viewModel.VersionNumber = versionNumber;
            viewModel.NotifyByAutoChecking = notifyFromAutoChecking;
            ShowDialog(new UpdateNotification(), viewModel, callback);
        }

        /// <summary>
        /// Hosts the view in a borderless modal window owned by the main window, closes it when the
        /// view model raises Close, then hands the view model to the callback.
        /// </summary>
        private static void ShowDialog(UserControl view, IDialogViewModel viewModel, Action<IDialogViewModel> callback)
        {
            view.DataContext = viewModel;
            // The window has no border or title bar and cannot be resized, so the view itself must
            // provide the way to close. The window sizes itself to the view's content.
            var window = new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // An owner is set only when a main window exists, is not the dialog itself and is
            // already shown, because WPF refuses an owner that has not been shown. Otherwise the
            // dialog is centred on the screen instead of over the main window.
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (owner != null && !ReferenceEquals(owner, window) && owner.IsVisible)
            {
                window.Owner = owner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // This handler closes this particular window. It is removed in the finally block so
            // that a view model that outlives the dialog no longer holds the window or tries to
            // close it again on a later Close.
            EventHandler close = (sender, e) => window.Close();
            viewModel.Close += close;
            try
            {
                // ShowDialog blocks here, running a nested message loop, until the window closes
                // through the view model's Close or any other way.
                window.ShowDialog();
            }
            finally
            {
                viewModel.Close -= close;
            }

            // The callback runs however the window closed, so callers must read the view model's
            // state rather than assume a choice was made. A null callback is skipped.
            callback?.Invoke(viewModel);
        }
    }
}
