namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for UpdateNotification.xaml
    /// </summary>
    public partial class UpdateNotification
    {
        #region Constructor
        public UpdateNotification()
        {
            InitializeComponent();
        }
        #endregion
    }
}
