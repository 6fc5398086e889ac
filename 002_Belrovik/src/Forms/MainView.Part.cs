/*
 * Paints a pane's title bar: it fills the background, draws the title trimmed with an ellipsis,
 * and adds a single border, or a double one for the active pane. It can also draw a downward
 * triangle at the bottom-left or bottom-right corner. Draw takes its Graphics, brushes and pens
 * from the enclosing HeaderDrawResource, and each mark reuses the same three-point posList array.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belrovik.Forms
{
    public partial class MainView
    {
        partial class HeaderDrawResource
        {
            /// <summary>
            /// Draws a pane's title bar: the title, a border in the active colour for the active
            /// pane, and an orange drop mark at the edge where a dragged pane would land.
            /// </summary>
            public void Draw(string title, Rectangle rect, bool isActive, bool dropMarkLeft, bool dropMarkRight)
            {
                // An empty or inverted rectangle draws nothing, so the border sizes below never go
                // negative.
                if (rect.Width <= 0 || rect.Height <= 0)
                {
                    return;
                }

                this.Graphics.FillRectangle(isActive ? this.active_bgBrush : this.inactive_bgBrush, rect);

                using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
                {
                    format.LineAlignment = StringAlignment.Center;
                    format.Trimming = StringTrimming.EllipsisPath;
                    // The title is inset 4 pixels on each side, so a 100-pixel-wide bar leaves 92
                    // pixels for the text.
                    RectangleF textRect = new RectangleF(rect.X + 4, rect.Y, rect.Width - 8, rect.Height);
                    this.Graphics.DrawString(title, this.Font, isActive ? this.active_textBrush : this.inactive_textBrush, textRect, format);
                }

                // Width and height shrink by one because DrawRectangle covers one pixel beyond the
                // given size, and this keeps the outline inside rect.
                Rectangle border = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                this.Graphics.DrawRectangle(isActive ? this.active_borderPen : this.inactive_borderPen, border);
                if (isActive)
                {
                    // The active pane gets a second outline one pixel inside the first, so its
                    // frame is two pixels thick.
                    border.Inflate(-1, -1);
                    this.Graphics.DrawRectangle(this.active_borderPen, border);
                }

                // The mark's half-width is half the bar height, capped at 8: a 20-pixel bar gives
                // 8 and a 10-pixel bar gives 5.
                int size = Math.Min(rect.Height / 2, 8);
                if (dropMarkLeft)
                {
                    this.DrawDropMark(rect.Left, rect.Bottom - 1, size);
                }
                if (dropMarkRight)
                {
                    // Right - 1 is the last pixel column inside rect, the same column the border
                    // uses.
                    this.DrawDropMark(rect.Right - 1, rect.Bottom - 1, size);
                }
            }

            /// <summary>
            /// A triangle pointing down at x on the bottom edge.
            /// </summary>
            void DrawDropMark(int x, int bottom, int size)
            {
                // The base corners sit size pixels above bottom and size pixels to either side of
                // x, with the tip at (x, bottom), so the triangle is 2*size wide, size tall and
                // points down.
                this.posList[0] = new Point(x - size, bottom - size);
                this.posList[1] = new Point(x + size, bottom - size);
                this.posList[2] = new Point(x, bottom);
                // The triangle is filled first and outlined afterwards so its edge stays visible
                // over the fill.
                this.Graphics.FillPolygon(this.dropMarkBrush, this.posList);
                this.Graphics.DrawPolygon(this.dropMarkBorderPen, this.posList);
            }
        }
    }
}
