using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for UserCredentials.xaml
    /// </summary>
    public partial class UserCredentials
    {
        #region Constructor
        public UserCredentials()
        {
            InitializeComponent();
        }
        #endregion

        #region Event handlers
        // Note that we're using the preview variants of these events because they will fire and be handled first
        private void DummyPasswordTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HideDummyPasswordBox();
        }

        private void DummyPasswordTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HideDummyPasswordBox();
        }

        private void DummyPasswordTextbox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            HideDummyPasswordBox();
        }
        #endregion

        #region Private methods
        private void HideDummyPasswordBox()
        {
            // The dummy box sits over passwordBox in the same grid cell. Collapsing it makes the
            // real password box visible and reachable.
            DummyPasswordTextbox.Visibility = Visibility.Collapsed;
            // Any key, mouse press or focus on the dummy box ends here, so input goes to the
            // PasswordBox rather than to the plain TextBox.
            passwordBox.Focus();
        }
        #endregion
    }
}
