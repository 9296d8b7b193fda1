/*
 * A grid button cell whose Enabled flag controls only how it is drawn. While enabled it paints
 * exactly like a normal button cell. While disabled it draws its own background, border, a
 * disabled button and gray caption. Clone copies the flag, so cells made from a template keep it.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BravoNix
{
    /// <summary>
    /// A grid button cell that can be switched off: with Enabled false it paints as a disabled
    /// button with grayed text, and the form reads Enabled to ignore its clicks.
    /// </summary>
    public class DataGridViewDisableButtonCell : DataGridViewButtonCell
    {
        /// <summary>
        /// Defaults to true in the constructor. Changing it does not repaint the cell by itself.
        /// </summary>
        public bool Enabled { get; set; }

        public DataGridViewDisableButtonCell()
        {
            Enabled = true;
        }

        /// <summary>
        /// The grid makes its row cells by cloning the column's CellTemplate, so Enabled is copied.
        /// </summary>
        public override object Clone()
        {
            DataGridViewDisableButtonCell Cell = (DataGridViewDisableButtonCell)base.Clone();
            Cell.Enabled = Enabled;
            return Cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (Enabled)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText,
                    cellStyle, advancedBorderStyle, paintParts);
                return;
            }

            // Each part is drawn only when the grid asks for it in paintParts, as the base class
            // does.
            if ((paintParts & DataGridViewPaintParts.Background) != 0)
            {
                using (SolidBrush BackBrush = new SolidBrush(cellStyle.BackColor))
                {
                    graphics.FillRectangle(BackBrush, cellBounds);
                }
            }
            if ((paintParts & DataGridViewPaintParts.Border) != 0)
            {
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }

            Rectangle Borders = BorderWidths(advancedBorderStyle);
            // The button sits 1 pixel inside the borders on each side. With a 75×25 cell and
            // borders of 0 left, 0 top, 1 right and 1 bottom, the button is 72×22.
            Rectangle ButtonArea = new Rectangle(cellBounds.X + Borders.X + 1, cellBounds.Y + Borders.Y + 1,
                cellBounds.Width - Borders.X - Borders.Width - 2, cellBounds.Height - Borders.Y - Borders.Height - 2);
            // A column or row too small to fit the button gets only its background and border.
            if (ButtonArea.Width <= 0 || ButtonArea.Height <= 0)
                return;
            ButtonRenderer.DrawButton(graphics, ButtonArea, PushButtonState.Disabled);
            // Only a string formatted value is drawn. Anything else leaves the button without a
            // caption.
            string Caption = formattedValue as string;
            if (!string.IsNullOrEmpty(Caption))
            {
                TextRenderer.DrawText(graphics, Caption, cellStyle.Font, ButtonArea, SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
