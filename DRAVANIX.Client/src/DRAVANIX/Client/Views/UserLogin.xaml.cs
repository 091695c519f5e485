using System.Windows.Controls;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for UserLogin.xaml
    /// </summary>
    public partial class UserLogin
    {
        public UserLogin()
        {
            // Builds the layout; ParentGrid exists only after this call.
            InitializeComponent();
        }
    }
}
