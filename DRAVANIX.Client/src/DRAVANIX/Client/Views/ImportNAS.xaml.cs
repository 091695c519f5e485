/*
 * Code-behind for the NAS import view that opens the select/deselect popup near the mouse cursor
 * when its button is clicked.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using DRAVANIX.Client.Manager;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.ViewModels;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for ImportNAS.xaml
    /// </summary>
    public partial class ImportNAS : UserControl
    {
        public ImportNAS()
        {
            InitializeComponent();
        }

        private void SelectDeselectButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cursor is measured relative to this control; for a cursor at X=200, Y=50 the
            // popup gets offsets 115 and 58, so it sits left of and just below the pointer.
            var relativeMousePos = System.Windows.Input.Mouse.GetPosition(this);
            PopupSelectDeselect.IsOpen = true;
            PopupSelectDeselect.HorizontalOffset = relativeMousePos.X - 85;
            PopupSelectDeselect.VerticalOffset = relativeMousePos.Y + 8;
        }
    }
}
