namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for InstallationProgressBox.xaml
    /// </summary>
    public partial class InstallationProgressBox
    {
        public InstallationProgressBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The installation starts once the box is shown.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ((ViewModels.InstallationProgressBoxViewModel)DataContext).UserControlLoadedCommand.Execute();
        }
    }
}
