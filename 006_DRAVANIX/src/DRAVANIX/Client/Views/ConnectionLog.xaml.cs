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
    }
}
