/*
 * Runs a package installation on a NAS from a dialog and reports progress in MessageToUser. When
 * the view loads, UserControlLoadedCommandExecute asks the dashboard manager to install
 * PackageName and, if the request is accepted, starts CheckInstallStatus without awaiting it. That
 * loop polls the install status every five seconds and rewrites the message through the UI
 * dispatcher. It ends through InstallStatusCheckCompleted, which sets UserResponse and hides the
 * progress bar. SessionID, HostAddress and PackageName must be set before the load command runs,
 * since every manager call reads them.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Prism.Commands;
using Prism.Mvvm;

using DRAVANIX.Client.Base;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Client.Manager.Contracts;

namespace DRAVANIX.Client.ViewModels
{
    /// <summary>
    /// ViewModel class for Installation Progress Box
    /// </summary>
    public class InstallationProgressBoxViewModel : BindableBase, IDialogViewModel
    {
        #region Private Members

        IDashboardManager dashboardManager;        
        bool isProgressBarVisible;
        public string messageToUser;

        #endregion

        #region Public Members        

        public string MessageToUser
        {
            get { return messageToUser; }
            set
            {
                SetProperty<string>(ref messageToUser, value);
            }
        }

        public bool IsInstallationSuccess { get; set; }

        public string SessionID { get; set; }

        public string HostAddress { get; set; }

        public event EventHandler Close;
        public bool? UserResponse { get; set; }
        public DelegateCommand OnCancelCommand { get; private set; }
        public DelegateCommand UserControlLoadedCommand { get; private set; }
        public bool StopNavigateToSelectNASView { get; set; }

        public bool IsProgressBarVisible
        {
            get
            {
                return isProgressBarVisible;
            }
            set
            {
                SetProperty<bool>(ref isProgressBarVisible, value);
            }
        }

        public string PackageName { get; set; }
        
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Constructor of the InstallationProgressBoxViewModel
        /// </summary>
        public InstallationProgressBoxViewModel(IDashboardManager dashboardManager)
        {
            this.dashboardManager = dashboardManager;
            IsInstallationSuccess = false;
            OnCancelCommand = new DelegateCommand(OnCancelCommandExecute);
            UserControlLoadedCommand = new DelegateCommand(UserControlLoadedCommandExecute);
            // PackageName is still null at this point, so the package name formats as empty text
            // until a later status message replaces it.
            this.MessageToUser = string.Format(Strings.Installation_Progress_Download, PackageName);
        }

        #endregion

        #region Private Methods        

        /// <summary>
        /// Cancel Command execute method
        /// </summary>
        private void OnCancelCommandExecute()
        {
            UserResponse = false;
            this.Close(this, null);
        }

        /// <summary>
        /// Polls up to 20 times at five-second intervals, about 100 seconds in all. Terminal states
        /// set the counter to 25; the delay and increment still follow, leaving 26, which ends the
        /// loop and skips the timeout branch that fires only at exactly 20.
        /// </summary>
        async void CheckInstallStatus()
        {            
            try
            {
            int statusCheckIterationCount = 0;
            while (statusCheckIterationCount < 20)
            {
                var dravanixStatus = await dashboardManager.GetIsServiceInstalledOnNAS(SessionID, HostAddress, PackageName);                    
                // Success needs all three: installed, enabled and a COMPLETE status; statuses are
                // compared case-insensitively via ToUpper. A status matching none of the branches,
                // with no service error, leaves the message unchanged and polls again.
                if (dravanixStatus.IsInstalled && dravanixStatus.IsEnabled && dravanixStatus.Status.ToUpper() == "COMPLETE")
                {
                    IsInstallationSuccess = true;
                    await SetUserMessage(string.Format(Strings.Installation_Progress_Complete, PackageName));
                    statusCheckIterationCount = 25;
                    InstallStatusCheckCompleted(true);                        
                }
                else if (dravanixStatus.Status.ToUpper() == "FAIL")
                {
                    await SetUserMessage(string.Format(Strings.Installation_Progress_Fail, PackageName));                        
                    statusCheckIterationCount = 25;
                    InstallStatusCheckCompleted(false);                        
                }
                else if (dravanixStatus.Status.ToUpper() == "DOWNLOAD")
                {
                    await SetUserMessage(string.Format(Strings.Installation_Progress_Download, PackageName));                    
                }
                else if (dravanixStatus.Status.ToUpper() == "INSTALL")
                {
                    await SetUserMessage(string.Format(Strings.Installation_Progress_Installing, PackageName));                    
                }
                else if (dravanixStatus.IsServiceError)
                {
                    await SetUserMessage(string.Format(Strings.Installation_Progress_Fail, PackageName));                        
                    statusCheckIterationCount = 25;
                    InstallStatusCheckCompleted(false);                        
                }

                await PutTaskDelay();
                
                statusCheckIterationCount = statusCheckIterationCount + 1;
            }

            // Reached only when all 20 polls passed without a terminal state, so the long wait is
            // reported as a failure.
            if (statusCheckIterationCount == 20)
            {
                await SetUserMessage(string.Format(Strings.Installation_Progress_Fail, PackageName));                    
                InstallStatusCheckCompleted(false);                    
            }
            }
            catch (Exception)
            {
                // Any exception from the manager, or a null Status, ends polling as a failure
                // without changing the message.
                InstallStatusCheckCompleted(false);
            }
        }

        async Task PutTaskDelay()
        {
            await Task.Delay(5000);
        }

        async Task SetUserMessage(string message)
        {
            // MessageToUser is bound to the view, so the assignment is marshalled onto the WPF
            // dispatcher; awaiting the operation waits until it has run.
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                MessageToUser = message;
            }));
        }

        /// <summary>
        /// Records the outcome for the dialog's caller and stops the progress bar; it does not
        /// raise Close.
        /// </summary>
        void InstallStatusCheckCompleted(bool installResult)
        {
            this.UserResponse = installResult;
            IsProgressBarVisible = false;
        }

        private async void UserControlLoadedCommandExecute()
        {
            IsProgressBarVisible = true;

            try
            {
                var installResult = await dashboardManager.InstallServiceOnNAS(SessionID, HostAddress, PackageName);

                if (installResult.IsInstalled)
                {
                    // CheckInstallStatus is async void and not awaited, so this method returns
                    // while polling continues; its errors are caught inside it.
                    CheckInstallStatus();
                }
                else if (installResult.IsServiceError || !installResult.IsInstalled)
                {
                    await SetUserMessage(string.Format(Strings.Installation_Progress_Fail, PackageName));
                    IsProgressBarVisible = false;
                }
            }
            catch (Exception)
            {
                // A failed install request hides the progress bar but leaves MessageToUser and
                // UserResponse as they were.
                IsProgressBarVisible = false;
            }                
        }

        #endregion
    }
}
