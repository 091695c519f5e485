namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for ConfirmationBox.xaml
    /// </summary>
    public partial class ConfirmationBox
    {
        public ConfirmationBox()
        {
            InitializeComponent();
        }
    }
}
