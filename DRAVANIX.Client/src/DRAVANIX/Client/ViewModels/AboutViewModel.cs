/*
 * Backs the About screen with its version text, a localized web link, the feedback log path and
 * two commands. OnNavigatedTo picks the selected tab from an optional menu-type parameter and, for
 * the feedback entry, triggers log merging through the LogsPath setter. Reading LogsPath merges
 * the logs again and stores the raw path in aboutLogsPath. SubmitCommandExecute later copies that
 * stored path, so Submit does nothing until the path has been read or set.
 */
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Reflection;
using System.Windows.Input;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core;
using DRAVANIX.Client.Constants;
using DRAVANIX.Core.Common;

namespace DRAVANIX.Client.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        #region Members

        AboutMenuItemType aboutEnumType;
        int selectedAboutIndex;
        string aboutLogsPath;
        const string FEEDBACK_EMAIL = "FeedbackEmail";
        const string FEEDBACK_USERNAME = "FeedbackUsername";
        const string FEEDBACK_PASSWORD = "FeedbackPassword";
        const string AboutZENRATECWebURL = "https://www.zenratec.com/{0}/about/con_show.php?op=showone&cid=2";

        #endregion

        #region Public Members

        public string AboutZENRATECUri
        {
            get
            {
                // Inserts the localized About_Uri resource into the {0} slot of the address
                // template, so the link follows the UI language.
                return string.Format(AboutZENRATECWebURL, Strings.About_Uri);
            }
        }

        public DelegateCommand CancelCommand { get; private set; }

        public ICommand SubmitCommand { get; private set; }

        public AboutMenuItemType AboutEnumType
        {
            get { return aboutEnumType; }
            set
            {
                SetProperty<AboutMenuItemType>(ref aboutEnumType, value);
            }
        }

        public string AssemblyVersion { get; set; }

        public int SelectedAboutIndex
        {
            get
            {
                return selectedAboutIndex;
            }
            set
            {
                SetProperty<int>(ref selectedAboutIndex, value);
            }
        }

        /// <summary>
        /// Each read calls MergeAllFilesForFeedback anew and overwrites aboutLogsPath with the raw
        /// path; only the returned text is formatted through About_LogsPath. The setter stores the
        /// value and raises the change, so a bound view reads the getter and merges once more.
        /// </summary>
        public string LogsPath
        {
            get
            {
                aboutLogsPath = DRAVANIXLogManager.MergeAllFilesForFeedback();
                return string.Format(Strings.About_LogsPath, aboutLogsPath);
            }
            set
            {
                aboutLogsPath = value;
                RaisePropertyChanged("LogsPath");
            }
        }

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Constructor of AboutViewModel
        /// </summary>
        public AboutViewModel()
        {
            this.CancelCommand = new DelegateCommand(this.CancelCommandExecute);
            SubmitCommand = new DelegateCommand(this.SubmitCommandExecute);

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            this.AssemblyVersion = string.Format("{0}.{1}.{2}.{3:0000}", version.Major, version.Minor, version.Build, version.Revision);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The command executed when Cancel button is clicked
        /// </summary>
        private void CancelCommandExecute()
        {
            // Leaves the About view by publishing a request to pop the view stack.
            EventAggregator.GetEvent<PopViewStackEvent>().Publish(true);
        }

        /// <summary>
        /// Gets called whenever we navigate to this view.
        /// </summary>
        /// <param name="navigationContext"></param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Tab index 1 is the default when no menu type is passed; the reset event and
            // UpdateViewStack run on every navigation, before the parameter is read.
            SelectedAboutIndex = 1;
            EventAggregator.GetEvent<ResetSelectedIndexEvent>().Publish();
            UpdateViewStack(string.Empty);

            NavigationParameters navigationParams = navigationContext.Parameters;
            if (navigationParams.Any(p => p.Key == "AboutMenuTypeParam"))
            {
                this.AboutEnumType = (AboutMenuItemType)navigationParams["AboutMenuTypeParam"];
                // Tab indexes sit one above the enum values, so a menu type with value 0 selects
                // tab 1, the same as the default.
                this.SelectedAboutIndex = (int)AboutEnumType + 1;
                if (this.AboutEnumType == AboutMenuItemType.Feedback)
                    this.LogsPath = DRAVANIXLogManager.MergeAllFilesForFeedback();
            }
        }
        
        private async void SubmitCommandExecute()
        {
            // Copies the raw merged path, not the formatted text, and does nothing when no path
            // has been stored yet.
            if (!string.IsNullOrEmpty(aboutLogsPath))
            {
                Clipboard.SetText(aboutLogsPath);
                await ShowMessageBoxOnUIThread(Strings.About_PathCopiedToClipboard, MessageBoxTypeOptions.GenericMessage, null);
            }
        }

        #endregion

    }
}
