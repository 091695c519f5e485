namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for LiveSpeedGraph.xaml
    /// </summary>
    public partial class LiveSpeedGraph
    {
        #region Constructor
        /// <summary>
        /// Named parts such as chart1, download and upload are null until InitializeComponent has
        /// run.
        /// </summary>
        public LiveSpeedGraph()
        {
            InitializeComponent();
        }
        #endregion
    }
}
