using System.Runtime.InteropServices;
using System.Drawing;

namespace NativeUtility
{
    /// <summary>
    /// Provide extended native API.
    /// </summary>
    internal class NativeAPI
    {
        /// <summary>
        /// Private constructor: the class holds only extern declarations.
        /// </summary>
        private NativeAPI()
        {
        }

        #region ScrollWindow
        /// <summary>
        /// Values may be combined; Erase has effect only together with Invalidate.
        /// </summary>
        [System.Flags]
        public enum ScrollWindowEx_Flag : int
        {
            ScrollChildren = 0x0001,    // Scrolls all child windows that intersect the rectangle pointed to by the prcScroll parameter.
            Invalidate = 0x0002,        // Invalidates the region that is uncovered by ScrollWindowEx, including the region uncovered due to the scrolling and that uncovered due to a resizing operation.
            Erase = 0x0004,             // Erases the region invalidated by SW_INVALIDATE.
            SmoothScroll = 0x0010,      // Scrolls using smooth scrolling.
        }

        /// <summary>
        /// Numbers match the native region codes one to one, so the raw return can be cast
        /// directly; only Error means failure.
        /// </summary>
        public enum ScrollWindowEx_Result : int
        {
            Error = 0,
            NullRegion = 1,
            SimpleRegion = 2,
            ComplexRegion = 3,
        }

        /// <summary>
        /// This function scrolls the content of the specified window's client area.
        /// </summary>
        /// <param name="hWnd">[in] Handle to the window where the client area is to be scrolled.</param>
        /// <param name="dx">[in] Specifies the amount, in device units, of horizontal scrolling.</param>
        /// <param name="dy">[in] Specifies the amount, in device units, of vertical scrolling.</param>
        /// <param name="prcScroll">[in] Pointer to a RECT structure that specifies the portion of the client area to be scrolled.</param>
        /// <param name="prcClip">[in] Pointer to a RECT structure that contains the coordinates of the clipping rectangle. The clipping rectangle can be used to restrict the scrolled region to a portion of the client area defined by the prcScroll parameter. In this way, the prcScroll and prcClip parameters can be viewed as tools that perform selective scrolling.</param>
        /// <param name="hrgnUpdate">[in, out] Pointer to the region that is modified to hold the region invalidated by scrolling. This parameter can be NULL.</param>
        /// <param name="prcUpdate">[in, out] Pointer to the RECT structure that receives the boundaries of the rectangle enclosing the region invalidated by scrolling. This parameter can be NULL.</param>
        /// <param name="flags">
        /// [in] Flags that control scrolling. This parameter can be one or more of the following values:
        /// SW_ERASE Erases the region invalidated by SW_INVALIDATE.
        /// Note: This flag is ignored if the SW_INVALIDATE flag is not specified.
        /// SW_INVALIDATE Invalidates the region that is uncovered by ScrollWindowEx, including the region uncovered due to the scrolling and that uncovered due to a resizing operation.
        /// SW_SCROLLCHILDREN Scrolls all child windows that intersect the rectangle pointed to by the prcScroll parameter. The system sends a WM_MOVE message to all child windows that intersect the rectangle pointed to by prcScroll, regardless of whether they are actually scrolled.
        /// Note: If SW_SCROLLCHILDREN is not specified, only child windows that lie completely within the rectangle pointed to by prcScroll are scrolled. As such, any child window that is partially scrolled will not receive a WM_MOVE message.
        /// SW_SMOOTHSCROLL Scrolls using smooth scrolling.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is SIMPLEREGION, COMPLEXREGION, or NULLREGION.
        /// If the function fails, the return value is ERROR.
        /// <list type="Bullet">
        /// <item>SIMPLEREGION-Region is rectangular.</item>
        /// <item>COMPLEXREGION-Region is nonrectangular.</item>
        /// <item>NULLREGION-Region is empty.</item>
        /// <term>To get extended error information, call GetLastError.</term>
        /// </list>
        /// </returns>
        [DllImport("User32.dll")]
        public static extern unsafe ScrollWindowEx_Result ScrollWindowEx(System.IntPtr hWnd, int dx, int dy, Rectangle* prcScroll, Rectangle* prcClip, System.IntPtr hrgnUpdate, Rectangle* prcUpdate, ScrollWindowEx_Flag flags);
        #endregion

        #region Caret
        // Create a new shape for the system caret and assign ownership of the caret to the specified window.
        [DllImport("User32.dll")]
        public static extern System.Int32 CreateCaret(System.IntPtr hWnd, System.IntPtr hBitmap, System.Int32 nWidth, System.Int32 hHeight);

        // Destroys the caret
        [DllImport("User32.dll")]
        public static extern System.Int32 DestroyCaret() ;

        // Show caret
        [DllImport("User32.dll")]
        public static extern int ShowCaret(System.IntPtr hWnd);

        // Hide caret
        [DllImport("User32.dll")]
        public static extern int HideCaret(System.IntPtr hWnd);

        // Set caret position
        [DllImport("User32.dll")]
        public static extern int SetCaretPos(int x, int y);
        #endregion

        /// <summary>
        /// Runtime call that reads and writes the floating-point control word of the calling thread
        /// only; each bit set in mask takes its value from val, so a zero mask changes nothing and
        /// just returns the current word.
        /// </summary>
        [DllImport("msvcrt.dll")]
        public static extern uint _controlfp(uint val, uint mask);
    }
}
