/*
 * Tooltip view for LiveCharts charts whose constructor makes it its own DataContext, so its XAML
 * binds straight to Data and SelectionMode.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.ComponentModel;
using System.Windows.Controls;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for ToolTip.xaml
    /// </summary>
    public partial class ToolTip : UserControl
    {
        #region Private variables
        private TooltipData _data;
        #endregion

        #region Public properties
        public TooltipData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // Raising PropertyChanged after every assignment, even of the same value,
                // refreshes bindings on Data.
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Nullable, so no selection mode is set until a caller assigns one.
        /// </summary>
        public TooltipSelectionMode? SelectionMode { get; set; }
        #endregion

        #region Constructor
        public ToolTip()
        {
            InitializeComponent();
            DataContext = this;
        }
        #endregion

        #region Event handlers
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
