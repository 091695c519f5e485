using Prism.Regions;
using System.Windows;
using System.Windows.Controls;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for Tutorial.xaml
    /// </summary>
    public partial class Tutorial : UserControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Tutorial"/> class.
        /// </summary>
        public Tutorial()
        { 
            InitializeComponent(); 
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets a value indicating whether this instance is about screen.
        /// </summary>
        public bool IsAboutScreen
        {
            // Defaults to false when nothing has set or bound it.
            get { return (bool)GetValue(IsAboutScreenProperty); }
            set { SetValue(IsAboutScreenProperty, value); }
        }

        /// <summary>
        /// The is about screen property
        /// </summary>
        public static readonly DependencyProperty IsAboutScreenProperty =
            DependencyProperty.Register("IsAboutScreen", typeof(bool), typeof(Tutorial), new PropertyMetadata(false));
        #endregion
    }
}
