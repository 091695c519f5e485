/*
 * Draws tool strip item text with an ellipsis and vertical centering inside a fixed box. The box
 * is 280 pixels wide, 110 high for items tagged Connected and 30 high otherwise, shifted down by
 * VerticalPadding.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DRAVANIX.Client.Helpers
{
    public class ToolStripCustomRenderer : ToolStripProfessionalRenderer
    {
        public int VerticalPadding { get; set; }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (null == e)
            {
                return;
            }
            // The flags are added to the existing format; EndEllipsis ends text wider than 280
            // with "...".
            e.TextFormat = e.TextFormat | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter;
            Rectangle textRectangle = e.TextRectangle;

            // A null Tag compares unequal and gets the 30-pixel height; a non-string Tag makes the
            // cast throw.
            if ((string)e.Item.Tag == Constants.TaskBarIconContextMenuEnum.Connected.ToString())
            {
                textRectangle.Height = 110;
            }
            else
            {
                textRectangle.Height = 30;
            }
            textRectangle.Width = 280;
            // A negative VerticalPadding moves the text up.
            textRectangle.Offset(0, VerticalPadding);

            e.TextRectangle = textRectangle;
            base.OnRenderItemText(e);
        }
    }
}
