using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DRAVANIX.Client.ViewModels;
using System.Reflection;
using DRAVANIX.Core;
using System.Text.RegularExpressions;
using System.Net;
using DRAVANIX.Client.Shared.Resources;
using System.Windows.Media;
using DRAVANIX.Client.Model;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for NASSetup.xaml
    /// </summary>
    public partial class NASSetup : UserControl
    {
        /// <summary>
        /// Set by Down/Tab and cleared by any other key, so MouseLeave keeps the highlight while
        /// the suggestion is chosen from the keyboard.
        /// </summary>
        private bool isBorderSelected { get; set; }
        public NASSetup()
        {
            InitializeComponent();
            // The plain TextBox and the PasswordBox share one grid cell, so only one of them may
            // be visible at a time; the password starts masked.
            this.ShowPasswordTextBox.Visibility = Visibility.Hidden;
            this.PasswordBoxCtrl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs before the text reaches the box, so marking it handled drops any typed character
        /// that is not a digit.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
            
        }
        /// <summary>
        /// Typing checks alone would let pasted letters through, so a paste is cancelled unless it
        /// is a string made only of digits, and any non-text data is also refused.
        /// </summary>
        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        /// <summary>
        /// An empty string has no disallowed match and counts as allowed.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Highlights the Auto suggestion box background when Down or Tab key is pressed
        /// Stores text in the textbox when Enter key is pressed
        /// Clears the background when some other key is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IPAddress_Textbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsDown && (e.Key == Key.Down || e.Key == Key.Tab))
            {
                isBorderSelected = true;
                this.AutoSuggestionBorder.Background = SystemColors.HighlightBrush;
            }
            else if (e.Key == Key.Return)
            {
                // Enter copies the suggestion into the box; the DataContext must be a
                // NASEntryModel or the flag update throws.
                isBorderSelected = false;
                var tb = sender as TextBox;
                tb.Text = this.AutoSuggestTextBlock.Text;
                NASEntryModel model = tb.DataContext as NASEntryModel;
                model.IsDomainNameEnteredInIPAddress = false;
            }
            else
            {
                isBorderSelected = false;
                AutoSuggestionBorder.Background = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// Copies the auto suggested text to IPAddress textbox on mouse click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoSuggestionBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same copy as pressing Enter, and the domain-name flag is cleared here too.
            this.IPAddressTextbox.Text = this.AutoSuggestTextBlock.Text;
            NASEntryModel model = IPAddressTextbox.DataContext as NASEntryModel;
            model.IsDomainNameEnteredInIPAddress = false;
        }

        /// <summary>
        /// Highlights the Auto suggest box when mouse hovers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoSuggestionBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            this.AutoSuggestionBorder.Background = SystemColors.HighlightBrush;
        }

        /// <summary>
        /// Clears Auto suggest highlight when mouse moves out of border
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoSuggestionBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            // Keeps the highlight while the border is keyboard-selected, so the suggestion stays
            // marked after the mouse leaves.
            if (!isBorderSelected)
                AutoSuggestionBorder.Background = System.Windows.Media.Brushes.White;
        }

        private void IPAddressTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The flag is cleared whenever focus leaves the address box, whether or not a
            // suggestion was taken.
            NASEntryModel model = IPAddressTextbox.DataContext as NASEntryModel;
            model.IsDomainNameEnteredInIPAddress = false;
        }

        /// <summary>
        /// Used to set the selection inside a password box
        /// </summary>
        /// <param name="passwordBox"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // PasswordBox has no public Select, so the non-public instance method is looked up by
            // name; if it is not found, GetMethod returns null and Invoke throws.
            passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(passwordBox, new object[] { start, length });
        }

        /// <summary>
        /// Shows / Hides password using visibilty swap
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Preview handling lets the button act before it takes focus, so focus can be handed
            // back to whichever field becomes visible.
            if (this.ShowPasswordTextBox.Visibility == Visibility.Visible)
            {
                this.ShowPasswordTextBox.Visibility = Visibility.Hidden;
                this.PasswordBoxCtrl.Visibility = Visibility.Visible;
                // Placing the caret at the end with a zero-length selection means further typing
                // appends to the password rather than replacing it.
                var ind = this.PasswordBoxCtrl.Password.Length;
                SetSelection(this.PasswordBoxCtrl, ind, 0);
                this.PasswordBoxCtrl.Focus();
            }
            else if (this.PasswordBoxCtrl.Visibility == Visibility.Visible)
            {
                this.ShowPasswordTextBox.Visibility = Visibility.Visible;
                this.PasswordBoxCtrl.Visibility = Visibility.Hidden;
                var ind = this.ShowPasswordTextBox.Text.Length;
                ShowPasswordTextBox.CaretIndex = ind;
                ShowPasswordTextBox.Focus();
            }
        }

        // A stored password is shown read-only: the first key or click (the show button's too)
        // clears it, so it is never revealed and a new one is typed whole.
        private void PasswordGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ((NASSetupViewModel)DataContext).PasswodKeyDownCommand.Execute(null);
        }

        private void PasswordGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((NASSetupViewModel)DataContext).PasswodMouseDownCommand.Execute(null);
        }

        /// <summary>
        /// Browse button click handler to open ovpn file selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BrowseOVPNFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "OpenVPN files (*.ovpn)|*.ovpn";

            // Opens in the user's Documents folder; the path is stored only when the dialog
            // returns true.
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // This cast throws if the control's DataContext is not a NASSetupViewModel.
                var context = (NASSetupViewModel)DataContext;
                context.OpenVPNFilePath = dlg.FileName;
            }
        }
    }
}
