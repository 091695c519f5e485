/*
 * Provides shared plumbing for Prism view models. It exposes change-notified loading and progress
 * state and lazily fetches the Unity container, region manager and event aggregator from the
 * service locator on first use. View-model actions become event-aggregator messages for the side
 * menu, back button, tutorial and view stack. Setting IsLoading publishes a side-menu event on
 * every set and clears ProgressText when loading ends. Per-property validation messages live in a
 * dictionary whose emptiness decides IsValidationSuccessful.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Prism.Mvvm;
using Unity;
using Prism.Regions;
using Prism.Events;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.ViewModels;
using DRAVANIX.Client.EventAggregator;
using CommonServiceLocator;
using System.Linq;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Logger;

namespace DRAVANIX.Client.Base
{
    public class ViewModelBase : BindableBase, INavigationAware
    {
        private IUnityContainer container;
        private IRegionManager regionManager;
        private IEventAggregator eventAggregator;
        private bool isLoading;
        private string progressText = string.Empty;
        public ILogger Logger { get; private set; }
        public ICache Cache { get; private set; }

        /// <summary>
        /// Only gates the disable path of the back-button and menu events below; enabling is
        /// published regardless.
        /// </summary>
        public bool IsUserOnDashboard = false;

        private Dictionary<string, string> validationErrors;
        public Dictionary<string, string> ValidationErrors
        {
            // Created on first access, so callers never see a null dictionary.
            get { return validationErrors ?? (validationErrors = new Dictionary<string, string>()); }
        }

        public ViewModelBase()
        {
        }

        /// <summary>
        /// Both arguments are optional; omitted ones leave Logger or Cache null.
        /// </summary>
        public ViewModelBase(ILogger logger = null, ICache cache = null)
        {
            Logger = logger;
            Cache = cache;
        }

        public virtual bool IsLoading
        {
            get { return isLoading; }
            set
            {
                SetProperty(ref isLoading, value);
                // SetProperty only notifies when the value changes, but this event is published on
                // every set, even with an unchanged value.
                SendDisabledSideMenuEvent(value);
                if (!IsLoading)
                {
                    // IsLoading already holds the new value here, so the progress text is cleared
                    // whenever loading is set to false.
                    ProgressText = string.Empty;
                }
            }
        }

        public string ProgressText
        {
            get { return progressText; }
            set { SetProperty(ref progressText, value); }
        }

        public IUnityContainer Container
        {
            // Resolved once through ServiceLocator.Current and cached, which requires the locator
            // to be configured before any of these properties is first read.
            get { return container ?? (container = ServiceLocator.Current.GetInstance<IUnityContainer>()); }
        }

        public IRegionManager RegionManager
        {
            get { return regionManager ?? (regionManager = ServiceLocator.Current.GetInstance<IRegionManager>()); }
        }

        public IEventAggregator EventAggregator
        {
            get { return eventAggregator ?? (eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>()); }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse an existing instance of this view model for any
            // navigation to its view.
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Setting false publishes the side-menu event with false and clears the progress text.
            if (IsLoading)
                IsLoading = false;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public virtual void NavigationCompleted(NavigationResult obj)
        {
        }

        internal void AddOrUpdateValidationErrors(string propertyName, string errorMessage)
        {
            // Overwriting keeps at most one message per property, always the latest.
            if (ValidationErrors.Keys.Contains(propertyName))
                ValidationErrors[propertyName] = errorMessage;
            else
                ValidationErrors.Add(propertyName, errorMessage);
        }

        internal void RemoveValidationErrorIfExist(string propertyName)
        {
            // Removing an absent key is harmless and leaves the dictionary unchanged.
            ValidationErrors.Remove(propertyName);
        }

        internal bool IsValidationSuccessful()
        {
            return ValidationErrors.Count == 0;
        }

        public virtual void UpdateViewStack(string viewModelName = "")
        {
            if (viewModelName == "")
                viewModelName = GetType().Name;

            // For a type named LoginViewModel, Remove cuts from the first "ViewModel" onward and
            // publishes ("Login", true); a name without "ViewModel" publishes nothing.
            int Index = viewModelName.IndexOf("ViewModel");
            if (Index != -1)
            {
                EventAggregator.GetEvent<NavigateToViewEvent>().Publish(new Tuple<string, bool>(viewModelName.Remove(Index), true));
            }
        }

        public async Task<bool> ShowMessageBoxOnUIThread(string messageToUser, Constants.MessageBoxTypeOptions option = Constants.MessageBoxTypeOptions.GenericMessage, string title = null)
        {
            bool userResponse = false;
            // The await resumes only after the dispatched delegate finishes. userResponse
            // therefore reflects the callback only if the dialog service invokes it before
            // ShowConfirmationBoxAsDialog returns; otherwise the default false is returned.
            await
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    IDialogService dialogService = Container.Resolve<IDialogService>();
                    dialogService.ShowConfirmationBoxAsDialog(messageToUser, option, (callback) =>
                   {
                       if (callback != null)
                       {
                           ConfirmationBoxViewModel obj = callback as ConfirmationBoxViewModel;
                           // A null UserResponse leaves the result false.
                           if (obj.UserResponse != null)
                           {
                               userResponse = (bool)obj.UserResponse;
                           }
                       }
                   }, title);
                }));
            return userResponse;
        }

        #region Common Events

        public void SendDisabledSideMenuEvent(bool isLoading)
        {
            EventAggregator.GetEvent<EnableDisableSideMenuEvent>().Publish(isLoading);
        }

        public void SendTutorialVisibleEvent(bool isVisible)
        {
            EventAggregator.GetEvent<ShowHideTutorialEvent>().Publish(isVisible);
        }

        public void SendDisableBackButtonEvent(bool isEnable)
        {
            // The condition reduces to isEnable || IsUserOnDashboard: enabling is always
            // published, and disabling only while on the dashboard.
            if (isEnable || (!isEnable && IsUserOnDashboard))
            {
                EventAggregator.GetEvent<EnableDisableBackButtonEvent>().Publish(isEnable);
            }
        }

        public void SendDisableDRAVANIXMenuEvent(bool isEnable)
        {
            // Follows the same dashboard rule as the back-button event.
            if (isEnable || (!isEnable && IsUserOnDashboard))
            {
                EventAggregator.GetEvent<EnableDisableDRAVANIXMenuEvent>().Publish(isEnable);
            }
        }

        #endregion

        protected virtual void BackViewCommandExecute()
        {
            // Pops the view stack, announces a move between SelectNASView and NASSetupView, then
            // navigates the main region; derived view models can override this.
            EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);
            EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.SelectNASView, ViewNames.NASSetupView));
            RegionManager.RequestNavigate(RegionNames.MainRegion, new System.Uri(ViewNames.SelectNASView, System.UriKind.Relative));
        }

        protected virtual void BackToDashboardViewCommandExecute()
        {
            EventAggregator.GetEvent<PopViewStackEvent>().Publish(false);
            EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.SelectNASView, ViewNames.NASSetupView));
            // Differs from BackViewCommandExecute only in the region target: the event still names
            // the same two views while the main region goes to the dashboard.
            RegionManager.RequestNavigate(RegionNames.MainRegion, new System.Uri(ViewNames.Dashboard, System.UriKind.Relative));
        }
    }
}
