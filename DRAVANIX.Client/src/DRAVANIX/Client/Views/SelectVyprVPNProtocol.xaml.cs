namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for SelectVyprVPNProtocol.xaml
    /// </summary>
    public partial class SelectVyprVPNProtocol
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectVyprVPNProtocol"/> class.
        /// </summary>
        public SelectVyprVPNProtocol()
        {
            InitializeComponent();
        }
        #endregion
    }
}
