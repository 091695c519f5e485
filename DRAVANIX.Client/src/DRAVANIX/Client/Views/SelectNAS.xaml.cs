/*
 * Code-behind for the NAS selection view that opens its popups on button clicks. Two popups are
 * placed by offsets taken from the cursor position relative to this control. The add-NAS popup is
 * anchored below its button and toggles on each click. Closing the filter popup runs the view
 * model's command, which reaches the view model by casting DataContext, so that cast must hold.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DRAVANIX.Client.Manager;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.ViewModels;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for SelectNAS.xaml
    /// </summary>
    public partial class SelectNAS : UserControl
    {
        public SelectNAS()
        {
            InitializeComponent();
        }

        private void ListViewItem_VerticalDotsButton_Click(object sender, RoutedEventArgs e)
        {
            // For a cursor at X=300, Y=100 the offsets become 160 and 81, placing the popup left
            // of the cursor and slightly above it.
            var relativeMousePos = System.Windows.Input.Mouse.GetPosition(this);
            PopupNASOperations.IsOpen = true;
            PopupNASOperations.HorizontalOffset = relativeMousePos.X - 140;
            PopupNASOperations.VerticalOffset = relativeMousePos.Y - 19;
        }

        private void FilterButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The larger horizontal shift (X=400 gives offset 100) puts the filter popup mostly to
            // the left of the cursor, with Y raised by 10 to clear it.
            var relativeMousePos = System.Windows.Input.Mouse.GetPosition(this);

            PopupFilterAndSort.IsOpen = true;
            PopupFilterAndSort.HorizontalOffset = relativeMousePos.X - 300;
            PopupFilterAndSort.VerticalOffset = relativeMousePos.Y + 10;
        }

        /// <summary>
        /// However the filter popup closes, choices that were not applied are put back.
        /// </summary>
        private void PopupFilterAndSort_Closed(object sender, System.EventArgs e)
        {
            ((SelectNASViewModel)DataContext).FilterPopupClosedCommand.Execute();
        }

        private void AddNasButton_Click(object sender, RoutedEventArgs e)
        {
            // A click while the popup is open closes it, so the same button acts as a toggle.
            if (!PopupAddNASOperations.IsOpen)
            {
                // Placement is anchored to the button, not the mouse, so the popup opens directly
                // below it wherever the click lands.
                PopupAddNASOperations.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                PopupAddNASOperations.PlacementTarget = AddNasButton;
                var buttonPosition = AddNasButton.TransformToAncestor(App.Current.MainWindow).Transform(new Point(0, 0));
                PopupAddNASOperations.IsOpen = true;
            }
            else
                PopupAddNASOperations.IsOpen = false;
        }
    }
}
