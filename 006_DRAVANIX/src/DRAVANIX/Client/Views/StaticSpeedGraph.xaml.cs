namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for StaticSpeedGraph.xaml
    /// </summary>
    public partial class StaticSpeedGraph
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="StaticSpeedGraph"/> class.
        /// </summary>
        public StaticSpeedGraph()
        {
            // Builds the layout; the download and upload paths exist only after this call.
            InitializeComponent();
        }
        #endregion
    }
}
