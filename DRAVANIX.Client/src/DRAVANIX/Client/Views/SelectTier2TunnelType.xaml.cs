namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for SelectTier2TunnelType.xaml
    /// </summary>
    public partial class SelectTier2TunnelType
    {
        public SelectTier2TunnelType()
        {
            InitializeComponent();
        }
    }
}
