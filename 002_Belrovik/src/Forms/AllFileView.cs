/*
 * Draws a horizontal strip that splits its width evenly among the manager's data items and shades
 * the slices from ViewFirst through ViewFirst+ViewCount in the highlight colour. Pressing or
 * dragging with the left button maps the pointer's x to an item index and makes that item active.
 * Init must run before the first paint, because OnPaint reads the manager without a null check.
 * Init also hooks the manager's events so that changes repaint the strip, and Dispose unhooks
 * them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SeldaDor;

namespace Belrovik.Forms
{
    public class AllFileView : Control
    {

        ViewManager manager;

        public AllFileView()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (manager != null)
            {
                // Unhooks the same three handlers that Init added, so the manager no longer
                // references this disposed control.
                manager.WorkFinished -= OnUpdateData;
                manager.DataManager.AfterInsert -= OnUpdateData;
                manager.DataManager.BeforeRemove -= OnUpdateData;
                manager = null;
            }
            base.Dispose(disposing);
        }

        public void Init(ViewManager mgr)
        {
            manager = mgr;
            manager.WorkFinished += OnUpdateData;
            manager.DataManager.AfterInsert += OnUpdateData;
            manager.DataManager.BeforeRemove += OnUpdateData;
            Invalidate();
        }

        void OnUpdateData()
        {
            Invalidate();
            // Update paints the invalidated area right away instead of waiting for the next paint
            // message.
            Update();
        }

        /// <summary>
        /// The range arguments are ignored, and any insert or removal repaints the whole strip.
        /// </summary>
        void OnUpdateData(int index, int length)
        {
            Invalidate();
        }

        void SetActiveView(int x)
        {
            int c = manager.DataManager.Count;
            if (c == 0)
                return;
            // Each item owns about Width/c pixels, e.g. Width 200, c 10, x 45 gives 450/200 = 2.
            // The clamping keeps a drag past either edge on the first or last item.
            int i = x * c / Width;
            if (i < 0)
                i = 0;
            if (i >= c)
                i = c - 1;
            manager.SetActiveView_ByDataIndex(i);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                SetActiveView(e.X);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                SetActiveView(e.X);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int c = manager.DataManager.Count;
            if (c == 0)
            {
                using (Brush clearB = new SolidBrush(SystemColors.ControlDark))
                {
                    e.Graphics.FillRectangle(clearB, e.ClipRectangle);
                }
                return;
            }
            Rectangle rc;
            int w = Width - 1;
            using (Pen p = new Pen(SystemColors.GrayText))
            {
                e.Graphics.DrawLine(p,
                    e.ClipRectangle.Left, 0,
                    e.ClipRectangle.Right, 0);
                e.Graphics.DrawLine(p,
                    e.ClipRectangle.Left, Height - 1,
                    e.ClipRectangle.Right, Height - 1);
            }

            using (Brush b = new SolidBrush(SystemColors.Window))
            {
                using (Brush b2 = new SolidBrush(SystemColors.Highlight))
                {
                    rc = new Rectangle(0, 1, int.MaxValue, Height - 1);
                    rc.Intersect(e.ClipRectangle);
                    e.Graphics.FillRectangle(b, rc);
                    // When slices are 5 pixels or narrower, the highlight is widened by one pixel
                    // on each side so that a single active item stays visible.
                    int rectSkip = (Width/c <= 5) ? 1 : 0;
                    rc = new Rectangle((w * (manager.ViewFirst)) / c - rectSkip, 1, 0, Height - 1);
                    rc.Width = (manager.ViewFirst + manager.ViewCount) * w / c + rectSkip - rc.Left;
                    rc.Intersect(e.ClipRectangle);
                    e.Graphics.FillRectangle(b2, rc);
                }
            }
            

            if (Width / c > 5)
            {
                float k;
                // Pen width grows with slice width, e.g. Width 600, c 5 gives 600/30/5 = 4, and it
                // is capped at 4.
                if (Width / c > 30)
                    k = (float)Math.Min(Width / 30 / c, 4);
                else
                    k = 1;
                using (Pen p = new Pen(SystemColors.GrayText, k))
                {
                    rc.Y = Math.Max(1, e.ClipRectangle.Top);
                    rc.Height = Math.Min(Height, e.ClipRectangle.Bottom) - rc.Top;
                    // Running i up to c inclusive draws both outer edges as well as the c-1 inner
                    // dividers.
                    for (int i = 0; i <= c; i++)
                    {
                        int x = i * w / c;
                        e.Graphics.DrawLine(p, x, rc.Y, x, rc.Bottom);
                    }
                }
            }
        }

        /// <summary>
        /// Left empty because OnPaint fills the clip area itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Slice positions derive from Width, so a resize repaints the whole strip.
            Invalidate();
        }

    }

}
