/*
 * Forwards a control's window handle and caret geometry to the Win32 caret calls, ignoring their
 * results; Create must run before Show or SetPos take effect.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NativeUtility
{
    /// <summary>
    /// Simple wrap for native caret handling.
    /// </summary>
    public class Caret
    {
        public static void Create(Control control, int width, int height)
        {
            // A zero bitmap handle requests a solid caret of the given size.
            NativeAPI.CreateCaret(control.Handle, new System.IntPtr(0), width, height);
        }

        public static void Destory()
        {
            NativeAPI.DestroyCaret();
        }

        public static void Show(Control control)
        {
            NativeAPI.ShowCaret(control.Handle);
        }

        public static void Hide(Control control)
        {
            NativeAPI.HideCaret(control.Handle);
        }

        public static void SetPos(Point pos)
        {
            // Coordinates are client coordinates of the window owning the caret.
            NativeAPI.SetCaretPos(pos.X, pos.Y);
        }
    }
}
