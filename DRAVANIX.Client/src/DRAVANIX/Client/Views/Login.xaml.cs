/*
 * Creates the login page's web browser when the view loads, puts it in WebBrowserHostGrid and
 * routes its Loaded, Navigating and Navigated events to the LoginViewModel held in DataContext;
 * the close button closes the window that directly contains the view.
 */
using Prism.Regions;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : IRegionMemberLifetime
    {
        // The web browser control has to be created dynamically.  It won't work any other way, since this is a user control.
        private System.Windows.Controls.WebBrowser webBrowser; 

        #region Constructor
        public Login()
        {
            InitializeComponent();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Returning false lets Prism discard this view when the region navigates away, so each
        /// visit builds a new browser.
        /// </summary>
        public bool KeepAlive { get { return false; } }
        #endregion


        #region Private methods
        private void LoginView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            webBrowser = new System.Windows.Controls.WebBrowser();
            webBrowser.Name = "LoginWebBrowser";
            this.WebBrowserHostGrid.Children.Add(webBrowser);

            // The cast throws unless DataContext is already a LoginViewModel when Loaded fires.
            var viewModelAsLoginViewModel = (ViewModels.LoginViewModel)this.DataContext;
            webBrowser.Loaded += viewModelAsLoginViewModel.BrowserLoadedExecute;
            webBrowser.Navigating += viewModelAsLoginViewModel.BrowserNavigatingExecute;
            webBrowser.Navigated += viewModelAsLoginViewModel.BrowserNavigatedExecute;
        }

        private void LoginViewClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var window = this.Parent as System.Windows.Window;
            window.Close();
        }
        #endregion
    }
}
