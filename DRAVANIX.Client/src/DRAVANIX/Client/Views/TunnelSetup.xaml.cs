/*
 * Code-behind for the tunnel setup form, working alongside a TunnelSetupViewModel taken from
 * DataContext. It confirms choosing the QBelt_Client protocol in add mode, limits port boxes to
 * digits, enables or disables Save from the port fields for ZENRATEC tunnels, switches the
 * password between masked and plain views, and drives the IP address auto-suggestion border.
 * Several handlers write directly to view-model properties or run its password commands.
 */
using Prism.Regions;
using DRAVANIX.Client.Base;
using DRAVANIX.Client.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.ViewModels;

namespace DRAVANIX.Client.Views
{
	/// <summary>
	/// Interaction logic for TunnelSetup.xaml
	/// </summary>
	public partial class TunnelSetup
	{
		bool isBorderSelected {get; set;}
		/// <summary>
		/// Index of the last accepted protocol selection, used to revert when QBelt_Client is
		/// declined; -1 means nothing accepted yet.
		/// </summary>
		int nLastSelectedIndex = -1;

		public TunnelSetup()
		{
			InitializeComponent();
			ComboboxVPNProtocolType.SelectionChanged += OnVPNTypeSelectionChanged;
		}

		private void OnVPNTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TunnelSetupViewModel viewModel = (TunnelSetupViewModel)this.DataContext; 
			// Only in add mode is a QBelt_Client choice confirmed; a null selection, such as after
			// reverting to index -1, is ignored.
			if (viewModel.IsViewInAddMode && ComboboxVPNProtocolType.SelectedItem != null)
			{
				NASEnumDisplayEntity selectedVPNType = (NASEnumDisplayEntity)ComboboxVPNProtocolType.SelectedItem;
				if(selectedVPNType.EnumValue == "QBelt_Client")
				{
					IDialogService dialogService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>();
					bool useQbelt = false;
					// The callback sets useQbelt only when the user gave an answer; with no answer
					// the flag stays false and the selection reverts.
					dialogService.ShowConfirmationBoxAsDialog(DRAVANIX.Client.Shared.Resources.Strings.QBelt_Add_Tunnel_Confirm_Message, Constants.MessageBoxTypeOptions.QBeltAddConfirmation, (callback) =>
					{
								if (callback != null)
								{
									var result = callback as ConfirmationBoxViewModel;
									if (result.UserResponse.HasValue)
									{
										useQbelt = result.UserResponse.Value;
									}
								}
							});
					// Reverting raises SelectionChanged again with the earlier item, which is not
					// QBelt_Client, so that nested call just records its index.
					if(!useQbelt) ComboboxVPNProtocolType.SelectedIndex = nLastSelectedIndex;
				}
				nLastSelectedIndex = ComboboxVPNProtocolType.SelectedIndex;
			}
		}
		private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
		    // Rejecting the event blocks any typed character that is not a digit.
		    e.Handled = !IsTextAllowed(e.Text);
		}

		private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
		{
		    // Pasted text must also be all digits; non-text data is cancelled outright.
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

		private static bool IsTextAllowed(string text)
		{
		    // Matches any run of non-digits, so "8080" is allowed, "80a" is not, and an empty
		    // string is allowed because nothing matches.
		    Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
		    return !regex.IsMatch(text);
		}
		private void BrowseOVPNFile_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog ovpnFileDialog = new OpenFileDialog();
            ovpnFileDialog.Filter = "OpenVPN files (*.ovpn)|*.ovpn";
			ovpnFileDialog.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			// Only a confirmed dialog updates the path; cancelling leaves the view model's
			// existing value.
			if (ovpnFileDialog.ShowDialog() == true)
			{				
				TunnelSetupViewModel viewModel = (TunnelSetupViewModel)this.DataContext;
				viewModel.NonQNAPOVPNFilePath = ovpnFileDialog.FileName;
			}
		}
		
		private void SetSelection(System.Windows.Controls.PasswordBox passwordBox, int start, int length)
		{
			// PasswordBox exposes no public selection API, so its non-public Select method is
			// called by reflection; start = length with length 0 puts the caret at the end.
			passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance| BindingFlags.NonPublic).Invoke(passwordBox,
				new object[] { start, length });
		}


		private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			 // Toggles between the masked box and the plain text box, moving focus and the caret
			 // to the end of whichever becomes visible.
			 if (this.ShowPasswordTextBox.Visibility == Visibility.Visible)
			 {
				 ShowPasswordTextBox.Visibility = Visibility.Hidden;
				 PasswordBoxCtrl.Visibility = Visibility.Visible;
				 var length = PasswordBoxCtrl.Password.Length;
				 SetSelection(PasswordBoxCtrl, length, 0);
				 PasswordBoxCtrl.Focus();
				 
			 }
			 else
			 {
				 if (PasswordBoxCtrl.Visibility == Visibility.Visible)
				 {
					 ShowPasswordTextBox.Visibility = Visibility.Visible;
					 PasswordBoxCtrl.Visibility = Visibility.Hidden;
					 var length = ShowPasswordTextBox.Text.Length;
					 ShowPasswordTextBox.CaretIndex = length;
					 ShowPasswordTextBox.Focus();
				 }
			 }
		}
		// A stored password is shown read-only: the first key or click (the show button's too)
		// clears it, so it is never revealed and a new one is typed whole.
		private void Password_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			((TunnelSetupViewModel)this.DataContext).PasswordKeyDownCommand.Execute(null);
		}

		/// <summary>
		/// Same clearing behaviour as the key-down handler, for a mouse press on the password
		/// field.
		/// </summary>
		private void Password_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			((TunnelSetupViewModel)this.DataContext).PasswordMouseDownCommand.Execute(null);
		}
		private void VyprVPN_ListView_TargetUpdated(object sender, DataTransferEventArgs e)
		{
			ScrollToTop();
		}
		public void ScrollToTop()
		{
			// Reaches the ListView's ScrollViewer through its template: the first visual child,
			// when it is a Decorator, is taken to wrap the ScrollViewer.
			var childCount = VisualTreeHelper.GetChildrenCount(vyprVPNListView);
			if (childCount > 0)
			{
				var border = VisualTreeHelper.GetChild(vyprVPNListView, 0);
				if (border is Decorator)
				{
					var decorator = border as Decorator;
					var scrollViewer = decorator.Child as ScrollViewer;
					scrollViewer.ScrollToTop();
					scrollViewer.ScrollToLeftEnd();
				}
			}
		}

		/// <summary>
		/// For ZENRATEC tunnels Save needs an internet port, plus a DRAVANIX port when QBelt_Client is
		/// chosen; every other case leaves Save enabled.
		/// </summary>
		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Example: QBelt_Client selected, internet port "8080" and DRAVANIX port empty sets
			// the validation flag and disables Save; filling the DRAVANIX port clears the flag and
			// enables Save.
			if (((TunnelSetupViewModel)(this.DataContext)).IsZENRATECTunnel)
			{
				TunnelSetupViewModel viewModel = (TunnelSetupViewModel)this.DataContext;
				if (ComboboxVPNProtocolType.SelectedItem != null)
				{
					if (txtInternetPort.Text == string.Empty)
					{
						viewModel.IsValidationUnSuccessful = true;
						buttonSave.IsEnabled = false;
					}
					else
					{
						NASEnumDisplayEntity selectedVPNType = viewModel.SelectedVPNType;
						if (selectedVPNType.EnumValue == "QBelt_Client")
						{
							if (txtDRAVANIXPort.Text == string.Empty)
							{
								viewModel.IsValidationUnSuccessful = true;
								buttonSave.IsEnabled = false;
							}
							else
							{
								viewModel.IsValidationUnSuccessful = false;
								buttonSave.IsEnabled = true;
							}
						}
						else
						{
							viewModel.IsValidationUnSuccessful = false;
							buttonSave.IsEnabled = true;
						}
					}
				}
				else
				{
					// With no protocol selected, Save is enabled and the validation flag is left
					// as it was.
					buttonSave.IsEnabled = true;
				}
			}
			else
			{
				buttonSave.IsEnabled = true;
			}
		}
		

		private void IPAddress_Textbox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// While isBorderSelected is false, typing in the IP box resets the suggestion
			// highlight to white.
			if (isBorderSelected != true)
			{
				AutoSuggestionBorder.Background = Brushes.White;
			}
		}

		private void AutoSuggestionBorder_MouseEnter(object sender, MouseEventArgs e)
		{
			AutoSuggestionBorder.Background = SystemColors.HighlightBrush;
		}

		private void AutoSuggestionBorder_MouseLeave(object sender, MouseEventArgs e)
		{
			if (isBorderSelected != true)
			{
				AutoSuggestionBorder.Background = Brushes.White;
			}

		}

		private void AutoSuggestionBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Picking the suggestion copies its text into the IP box and clears the entry's
			// domain-name flag.
			IPAddressTextbox.Text = AutoSuggestTextBlock.Text;
			(IPAddressTextbox.DataContext as NASEntryModel).IsDomainNameEnteredInIPAddress = false;

		}

		/// <summary>
		/// Leaving any text box wired to this handler also clears the domain-name flag on the IP
		/// box's entry.
		/// </summary>
		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			(IPAddressTextbox.DataContext as NASEntryModel).IsDomainNameEnteredInIPAddress = false;
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			 // Save starts enabled on load, before any text change has run the port checks.
			 buttonSave.IsEnabled = true;
		}
	}
}
