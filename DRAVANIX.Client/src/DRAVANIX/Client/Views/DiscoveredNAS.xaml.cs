namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for DiscoveredNAS.xaml
    /// </summary>
    public partial class DiscoveredNAS
    {
        public DiscoveredNAS()
        {
            InitializeComponent();
        }
    }
}
