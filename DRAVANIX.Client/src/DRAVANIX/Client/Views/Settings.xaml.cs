/*
 * Filters typed characters in the settings form, asks before leaving the DNS tab with unsaved
 * connection changes, and opens a help page in the user's interface language. The
 * wasDNSTabLastSelected flag links successive clicks on the tab strip: a click on the DNS tab sets
 * it, and it is cleared once a click on another tab is let through. The view model decides whether
 * changes are pending and whether the save failed validation.
 */
using DRAVANIX.Client.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using DRAVANIX.Client.Constants;
using CommonServiceLocator;
using DRAVANIX.Client.Base;
using System.Text.RegularExpressions;
using System.Diagnostics;
using DRAVANIX.Client.Shared.Resources;
using System.Threading;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        /// <summary>
        /// True from a click on the DNS tab until a click on another tab is allowed to proceed.
        /// </summary>
        private bool wasDNSTabLastSelected = false;
        public Settings()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the typed text, so only characters passing the filter reach
            // the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private bool IsTextAllowed(string text)
        {
            // Matches any run of characters other than digits, dot and hyphen: "10.0.0-1" passes,
            // "10a" is rejected, and an empty string passes because nothing matches.
            Regex regex = new Regex("[^0-9.-]+"); //Allow only numbers, dots & hyphens
            return !regex.IsMatch(text);
        }

        private void TextBox_Log_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !NumbericText(e.Text);
        }

        private bool NumbericText(string text)
        {
            // Digits only: "30" passes, "3.0" is rejected.
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        private void TabControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs only when the DNS tab was the last tab clicked and this click's source is a
            // different tab.
            if(wasDNSTabLastSelected && e.Source is TabItem && (e.Source as TabItem).Header.ToString() != Strings.Settings_Header_DNS)
            {
                var viewModel = this.DataContext as SettingsViewModel;
                if (viewModel.IsChangeInConnection)
                {
                    var dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
                    // Stays false unless the callback supplies an answer, so a dialog closed
                    // without a response counts as No.
                    bool userResponse = false;
                    dialogService.ShowConfirmationBoxAsDialog(DRAVANIX.Client.Shared.Resources.Strings.Settings_MessageSettingsNotSaved, MessageBoxTypeOptions.GenericConfirmation, (callback) =>
                    {
                        if (callback != null)
                        {
                            var confirmationBoxViewModel = callback as ConfirmationBoxViewModel;
                            if (confirmationBoxViewModel.UserResponse.HasValue)
                            {
                                userResponse = confirmationBoxViewModel.UserResponse.Value;
                            }
                        }
                    });
                    // Read straight after the dialog call, so userResponse holds the answer only
                    // if the callback ran before that call returned.
                    viewModel.SaveDNSSettingsBasedOnUserResponse(userResponse);
                    if(viewModel.ShowValidationErrorMessage)
                    {
                        // Handling the click keeps the DNS tab selected while validation errors
                        // show; the flag stays set, so the next click on another tab asks again.
                        e.Handled = true;
                    }
                    else
                    {
                        wasDNSTabLastSelected = false;
                    }
                }
                else
                {
                    wasDNSTabLastSelected = false;
                }
            }
            // Checked after the guard, so clicking the DNS tab itself always sets the flag
            // regardless of the branch above.
            if (e.Source is TabItem && (e.Source as TabItem).Header.ToString() == Strings.Settings_Header_DNS)
            {
                wasDNSTabLastSelected = true;
            }
        }

        // A new region choice clears the last "saved" message.
        private void RegionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((SettingsViewModel)DataContext).RegionChangeMessageCommand.Execute(null);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            String language = Thread.CurrentThread.CurrentUICulture.Name;
            // The current UI culture name, such as en-US, becomes the lang query value.
            String url = String.Format("https://www.vendor.example/go/how-to/faq/article/why-do-mobile-apps-and-utilities-need-to-confirm-my-current-location?lang={0}",language);
            Process.Start(new ProcessStartInfo(url));
            // Marks the navigation as dealt with, since the page was already opened above.
            e.Handled = true;
        }
    }
}
