using System.Windows.Controls;
using System.Windows.Input;

namespace DRAVANIX.Client.Views
{
    public partial class SelectSharedFolders
    {
        #region Constructor
        public SelectSharedFolders()
        {
            InitializeComponent();
        }
        #endregion

        #region Event handlers
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // There's some bug in WPF that looks like it interrupts the normal scrolling, so this is a workaround.
            var scroll = (ScrollViewer)sender;
            // Delta is positive when the wheel rolls up, so the offset shrinks. With offset 300
            // and a 120 notch, the view moves to 180.
            scroll.ScrollToVerticalOffset(scroll.VerticalOffset - e.Delta);
            // Marked handled so the ScrollViewer's own wheel handling does not scroll a second
            // time.
            e.Handled = true;
        }
        #endregion
    }
}
