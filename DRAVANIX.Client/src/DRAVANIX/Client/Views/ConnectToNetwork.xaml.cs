namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for ConnectToNetwork.xaml
    /// </summary>
    public partial class ConnectToNetwork
    {
        public ConnectToNetwork()
        {
            InitializeComponent();
        }
    }
}
