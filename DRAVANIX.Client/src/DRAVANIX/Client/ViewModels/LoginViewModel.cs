namespace DRAVANIX.Client.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using CefSharp;

    using DRAVANIX.Client.Base;
    using DRAVANIX.Client.EventAggregator;
    using DRAVANIX.Client.Helpers;
    using DRAVANIX.Client.Manager.Contracts;
    using DRAVANIX.Client.Model;
    using DRAVANIX.Client.Shared.Resources;
    using DRAVANIX.Core.Cache;
    using DRAVANIX.Core.Logger;

    using Prism.Regions;
    using Prism.Mvvm;
    using System.Collections.Generic;
    using DRAVANIX.Client.Services;
    using System.Windows.Navigation;

    using Microsoft.Win32;

    using DRAVANIX.Client.Constants;

    /// <summary>
    /// View model for login view
    /// </summary>
    [DRAVANIX.Client.Extensions.View(Name = ViewNames.LoginView, Region = RegionNames.MainRegion)]
    public class LoginViewModel : ViewModelBase, IRegionMemberLifetime, IDialogViewModel
    {
        /// <summary>
        /// Cache
        /// </summary>
        private ICache cache;

        /// <summary>
        /// SavedNASManager
        /// </summary>
        private ISavedNASEntryManager savedNASManager;

        /// <summary>
        /// Whether able to close the popup
        /// </summary>
        private bool canClose;

        /// <summary>
        /// Event handler used to close the dialog
        /// </summary>
        public event EventHandler Close;

        /// <summary>
        /// Gets or sets the QIDModel model containing all the details
        /// </summary>
        public QIDModel SaveResult { get; set; }

        /// <summary>
        /// When true, the sign-in is treated as a token refresh and the search for an older session
        /// of the same account is skipped.
        /// </summary>
        public bool isRefreshToken = false;

        /// <summary>
        /// Gets a value indicating whether to close the previous view and keep active
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                // Returning false lets the region drop this view once it is navigated away from.
                return false;
            }
        }
        public bool StopNavigateToSelectNASView { get; set; }

        /// <summary>
        /// Initializes a new instance of the LoginViewModel class
        /// </summary>
        /// <param name="cache">Cache dependency</param>
        /// <param name="savedNASManager">savedNASManager dependency</param>
        /// <param name="logger">Logger dependency</param>
        public LoginViewModel(ICache cache, ISavedNASEntryManager savedNASManager, ILogger logger)
            : base(logger, null)
        {
            this.cache = cache;
            this.savedNASManager = savedNASManager;
            this.canClose = false;
        }

        /// <summary>
        /// Browser Loaded Execute
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Args</param>
        public void BrowserLoadedExecute(object sender, RoutedEventArgs e)
        {
            this.IsLoading = true;

            // Generating oauth uri
            var url = OAuthHelper.GetAuthenticationUri();

            // no cookie persistence
            UnSafeNativeMethods.SuppressCookiePersistence();

            WebBrowser webControl = sender as WebBrowser;
            webControl.Navigate(url);
        }

        /// <summary>
        /// Browser Navigated Execute
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Args</param>
        public void BrowserNavigatedExecute(object sender, EventArgs e)
        {
            // While a redirect is being handled, the finally block of the navigating handler
            // clears the loading state, so it is left alone here.
            if (!this.canClose)
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Browser Navigating Execute
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Args</param>
        public async void BrowserNavigatingExecute(object sender, NavigatingCancelEventArgs e)
        {
            // The previous result is cleared on every navigation so a stale profile is never left
            // in SaveResult.
            this.SaveResult = null;
            this.canClose = false;
            this.IsLoading = true;

            WebBrowser webBrowserOAuth = sender as WebBrowser;

            try
            {
                if (GenericHelper.IsConnectedToNetwork())
                {
                    // Only a navigation whose authority appears in the redirect URI is treated as
                    // the sign-in result; every other page loads normally in the browser.
                    if (!string.IsNullOrWhiteSpace(e.Uri.Authority) && OAuthHelper.RedirectURI.Contains(e.Uri.Authority))
                    {
                        this.canClose = true;
                        // Cancelling keeps the browser from loading the redirect address. Setting
                        // canClose first makes the finally block close the dialog even when a
                        // later step fails.
                        e.Cancel = true;

                        Uri redirectUri = e.Uri;
                        // Both tokens are read from the URI fragment with its leading '#' removed,
                        // not from the query string.
                        string token = OAuthHelper.GetTokenFromRedirectUri(redirectUri.Fragment.TrimStart('#'));
                        string refreshToken = OAuthHelper.GetRefreshTokenFromRedirectUri(redirectUri.Fragment.TrimStart('#'));

                        // An empty user id means the token did not verify; nothing is saved and
                        // the dialog still closes because canClose is already set.
                        string userId = await this.VerifyToken(token);
                        if (!string.IsNullOrEmpty(userId))
                        {
                            //get given name and family name
                            Tuple<string, string> userInfo = await this.GetUserInfoFromZENRATECCloud(token);

                            // The duplicate check runs only on a first sign-in, not when the flag
                            // marks a token refresh.
                            if (!this.isRefreshToken)
                            {
                                //check if there is any duplicate qid has been logged in, if so, log off and delete
                                List<QIDModel> loginQids = this.savedNASManager.GetAllLoggedInQIDs();
                                foreach (var qid in loginQids)
                                {
                                    // Only the first saved profile with the same account id is
                                    // signed out, because the loop stops after it.
                                    if (qid.ZENRATECCloudID == userId)
                                    {
                                        //logout stale qid from Server
                                        var logOutAPIResult = await this.savedNASManager.LogoutQID(qid.AccessToken);
                                        // The message is shown after the sign-out call returns,
                                        // whatever that call's result is.
                                        await this.ShowMessageBoxOnUIThread(Strings.Duplicate_QID_Message,
                                            Constants.MessageBoxTypeOptions.GenericMessage, null);

                                        break;
                                    }
                                }
                            }

                            // Saving profile to database
                            this.SaveResult = 
                                this.savedNASManager.SaveZENRATECCloudProfileToDB(new QIDModel { ZENRATECCloudID = userId, AccessToken = token, RefreshToken = refreshToken, FirstName = userInfo.Item1, LastName = userInfo.Item2 });

                            // A null result from the save skips logging and navigation, but the
                            // dialog still closes.
                            if (this.SaveResult != null)
                            {
                                this.Logger.LogInfo("Login QID: {0}", this.SaveResult.ZENRATECCloudID);
                                // Callers set StopNavigateToSelectNASView to keep the profile
                                // saved without moving on to the import view.
                                if (!StopNavigateToSelectNASView)
                                    this.NavigateToImportNAS(this.SaveResult);
                            }
                        }
                    }
                }
                else
                {
                    await this.ShowMessageBoxOnUIThread(Strings.SelectNAS_NetworkWarning_SignIn,
                         Constants.MessageBoxTypeOptions.GenericMessage, null);
                    // Set only after the warning is dismissed, so the dialog stays open while the
                    // message is showing.
                    this.canClose = true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // canClose stays false for ordinary page navigations, so the browser and dialog
                // are kept for those. Once it is true, any exception above is swallowed and the
                // dialog closes anyway.
                if (this.canClose)
                {
                    webBrowserOAuth.Dispose();
                    // Raised with no null check, so a subscriber to Close is expected before any
                    // redirect arrives.
                    this.Close(this, null);
                    this.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Navigated from each navegation
        /// </summary>
        /// <param name="navigationContext">NavigationContext instance</param>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
        }

        /// <summary>
        /// Navigate to import NAS
        /// </summary>
        /// <param name="saveResult">QIDModel model containing all details</param>
        private void NavigateToImportNAS(QIDModel saveResult)
        {
            NavigationParameters param = new NavigationParameters();
            param.Add(NavigationParamKeys.LoggedInQIDModel, saveResult);

            // The published pair names the import view as the target and the select-NAS view
            // alongside it.
            this.EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.ImportNASView, ViewNames.SelectNASView));
            this.RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.ImportNASView, UriKind.Relative), this.NavigationCompleted, param);
        }

        private async System.Threading.Tasks.Task<string> VerifyToken(string token)
        {
            var uriTokenVerification = OAuthHelper.GetTokenInfoUri(token);
            return await this.savedNASManager.GetZENRATECCloudTokenInfo(uriTokenVerification.AbsoluteUri);
        }

        private async System.Threading.Tasks.Task<Tuple<string, string>> GetUserInfoFromZENRATECCloud(string token)
        {
            var uriTokenVerification = OAuthHelper.GetAccountInfoUri(token);
            return await this.savedNASManager.GetZENRATECCloudAccountInfo(uriTokenVerification.AbsoluteUri);
        }
    }
}
