namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard
    {
        public Dashboard()
        {
            InitializeComponent();
        }
    }
}
