using System.Drawing;
using System.Windows.Forms;

namespace NativeUtility
{
    public partial class NativeMethod
    {
        /// <summary>
        /// Scrolling part of a window's client area; the uncovered part is repainted.
        /// </summary>
        /// <param name="control">Must be present</param>
        /// <param name="xMove">X amount to scroll.</param>
        /// <param name="yMove">Y amount to scroll.</param>
        /// <param name="rect">Scroll and clip area, in client coordinates.</param>
        public static void ScrollWindow(Control control, int xMove, int yMove, Rectangle rect)
        {
            // The native call reads the rectangle as left, top, right, bottom.
            Rectangle area = new Rectangle(rect.Left, rect.Top, rect.Right, rect.Bottom);
            unsafe
            {
                NativeAPI.ScrollWindowEx(control.Handle, xMove, yMove, &area, &area, System.IntPtr.Zero, null,
                    NativeAPI.ScrollWindowEx_Flag.Invalidate | NativeAPI.ScrollWindowEx_Flag.Erase);
            }
        }
    }
}
