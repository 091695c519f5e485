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
            // The history chart has its own view model, which the graph's events fill.
            ScrollableGraph.DataContext = CommonServiceLocator.ServiceLocator.Current.GetInstance<ViewModels.ScrollableViewModel>();
        }
        #endregion
    }
}
