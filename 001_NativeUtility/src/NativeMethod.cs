namespace NativeUtility
{
    /// <summary>
    /// Provide some API that extended from mscorlib that cannot
    /// be accessed via common console or windows application.
    /// </summary>
    public partial class NativeMethod
    {
        /// <summary>
        /// Private constructor: the class holds only static helpers.
        /// </summary>
        private NativeMethod()
        {
        }

        /// <summary>
        /// Scrolling the content of a window's client area.
        /// </summary>
        /// <param name="control">Must be present</param>
        /// <param name="xMove">X amount to scroll.</param>
        /// <param name="yMove">Y amount to scroll. </param>
        public static void ScrollWindow(System.Windows.Forms.Control control, int xMove, int yMove)
        {
            // The whole client rectangle is passed as both scroll and clip area, so nothing
            // outside the client area is moved; a null control throws before any native call.
            ScrollWindow(control, xMove, yMove, control.ClientRectangle);
        }

        /// <summary>
        /// Control the value of floating point control word. In floating point(FPU), this value is used for control the exceptions, signals etc.
        /// </summary>
        /// <param name="val">Which status mask you wanna to set.<seealso cref="FPUState"/></param>
        /// <param name="mask">
        /// <list type="bullet">
        ///     <item>1: Corresponding bits of val contain the new value.</item>
        ///     <item>0: This bits not changed.</item>
        /// </list>
        /// </param>
        /// <returns>The "real" status. Because some status cannot be revised.</returns>
        public static FPUState ControlFP(FPUState val, FPUState mask)
        {
            // The casts keep the bit pattern, so masks above bit 30 survive the round trip; the
            // result is the whole word after the change, not just the masked bits.
            return (FPUState)NativeAPI._controlfp((uint)val, (uint)mask);
        }
    }
}
