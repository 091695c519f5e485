namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for ConnectionLog.xaml
    /// </summary>
    public partial class ConnectionLog
    {
        public ConnectionLog()
        {
            InitializeComponent();
        }

        // The NAS list arrived: the view model selects its first entry and the log mode.
        private void ListNASComboBox_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            ((ViewModels.ConnectionLogViewModel)DataContext).SourceUpdatedCommand.Execute(((System.Windows.Controls.ComboBox)sender).ItemsSource);
        }
    }
}
