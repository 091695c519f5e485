namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for ConnectDiscoveredNAS.xaml
    /// </summary>
    public partial class ConnectDiscoveredNAS
    {
        public ConnectDiscoveredNAS()
        {
            InitializeComponent();
        }
    }
}
