/*
 * Code-behind for the two-step verification view; its only logic moves keyboard focus to the
 * txtUserEntry box when a button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for TwoStepVerification.xaml
    /// </summary>
    public partial class TwoStepVerification
    {
        #region Constructor
        public TwoStepVerification()
        {
            InitializeComponent();
        }
        #endregion

        #region Event handlers
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            txtUserEntry.Focus();
        }
        #endregion
    }
}
