/*
 * Drives a six-slide tutorial whose selected slide index is kept between 0 and 5 by the next and
 * previous commands. Every change to the index re-raises the derived button visibilities and
 * skip-button text, so the view refreshes them. An event from elsewhere can reset the index to 0.
 * The skip command shows a statement window, clears the first-run flag in user settings, navigates
 * the main region to the NAS selection view and sends a tutorial-visibility event with false.
 */
using Prism.Commands;
using Prism.Regions;
using Unity;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Properties;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Client.ViewModels;
using DRAVANIX.Client.Views;
using DRAVANIX.Core;
using System;
using System.Windows;

namespace DRAVANIX.Client.ViewModels
{
    public class TutorialViewModel : ViewModelBase
    {
        /// <summary>
        /// Show popup box or not
        /// </summary>
        public bool ShowRegionPopup
        {
            get { return showPopup; }
            set
            {
                SetProperty(ref showPopup, value);
            }
        }

        /// <summary>
        /// Selected index of tutorial slides
        /// </summary>
        public int SelectedTutorialIndex
        {
            get { return selectedTutorialIndex; }
            set
            {
                SetProperty(ref selectedTutorialIndex, value);

                // These three properties have no setters and are computed from the index, so
                // without these notifications the bound buttons would keep the values from the
                // previous slide.
                RaisePropertyChanged("TutorialSkipButtonContent");
                RaisePropertyChanged("ShowNextSlideButton");
                RaisePropertyChanged("ShowPreviousSlideButton");
            }
        }

        public System.Windows.Visibility ShowPreviousSlideButton
        {
            get
            {
                // Hidden, unlike Collapsed, keeps the button's layout space, so the other buttons
                // do not shift on the first slide.
                return SelectedTutorialIndex > 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public System.Windows.Visibility ShowNextSlideButton
        {
            get
            {
                // The last slide index is 5. At index 4 this is Visible, and at index 5 it is
                // Hidden.
                return SelectedTutorialIndex < 5 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Tutorial back button command
        /// </summary>
        public DelegateCommand PreviousTutorialSlideCommand { get; private set; }

        /// <summary>
        /// Tutorial next button command
        /// </summary>
        public DelegateCommand NextTutorialSlideCommand { get; private set; }

        /// <summary>
        /// Tutorial skip button command
        /// </summary>
        public DelegateCommand SkipTutorialCommand { get; private set; }

        /// <summary>
        /// Content of the tutorial skip button
        /// </summary>
        public string TutorialSkipButtonContent
        {
            get
            {
                // On the last slide the button reads start instead of skip, but it runs the same
                // SkipTutorialCommand either way.
                return SelectedTutorialIndex == 5 ? Strings.start: Strings.skip;
            }
        }

        private int selectedTutorialIndex = 0;
        private bool showPopup = false;

        public TutorialViewModel()
        {
            PreviousTutorialSlideCommand = new DelegateCommand(PreviousTutorialSlideCommandExecute);
            NextTutorialSlideCommand = new DelegateCommand(NextTutorialSlideCommandExecute);
            SkipTutorialCommand = new DelegateCommand(SkipTutorialCommandExecute);
            // Lets another part of the program rewind the tutorial to its first slide.
            EventAggregator.GetEvent<ResetSelectedIndexEvent>().Subscribe(OnResetSelectedIndex);
        }

        private void OnResetSelectedIndex()
        {
            SelectedTutorialIndex = 0;
        }

        void SkipTutorialCommandExecute()
        {
            // The settings write and the navigation below run only after ShowDialog returns.
            CNStatement cnStatementWindow = new CNStatement();
            cnStatementWindow.DataContext = Container.Resolve<CNStatementViewModel>();
            cnStatementWindow.ShowDialog();

            // Save writes the cleared flag to the user settings store, so the change outlasts this
            // session.
            DRAVANIXUserSettings.Default.InitializedFirstTime = false;
            DRAVANIXUserSettings.Default.Save();
            NavigationParameters navProps = new NavigationParameters();
            // The navigation parameters carry NavigateToDiscoverDevices set to true for the target
            // view to read.
            navProps.Add(Constants.NavigationParamKeys.NavigateToDiscoverDevices, true);
            // This is published before RequestNavigate, with the SelectNASView name as both tuple
            // items.
            EventAggregator.GetEvent<ViewNavigatedEvent>().Publish(new Tuple<string, string>(ViewNames.SelectNASView, ViewNames.SelectNASView));
            RegionManager.RequestNavigate(RegionNames.MainRegion, new Uri(ViewNames.SelectNASView, UriKind.Relative), navProps);

            SendTutorialVisibleEvent(false);
        }

        void NextTutorialSlideCommandExecute()
        {
            // The index stops at 5. From 5 it stays 5, and from 3 it becomes 4. The setter still
            // runs in both cases and re-raises the notifications.
            SelectedTutorialIndex = SelectedTutorialIndex == 5 ? SelectedTutorialIndex : SelectedTutorialIndex + 1; 
        }

        void PreviousTutorialSlideCommandExecute()
        {
            // The index stops at 0, so it never goes negative.
            SelectedTutorialIndex = SelectedTutorialIndex == 0 ? SelectedTutorialIndex : SelectedTutorialIndex - 1;
        }
    }
}
