/*
 * Draws a narrow overview strip of all compared texts side by side, scaled by LineHeight (the
 * control's height divided by logicalHeight), with shaded diff strips between neighbouring texts
 * and a rectangle marking the lines each main view currently shows. Init subscribes to the view
 * managers and the main view. Changes to the view count or to text and diff items reset
 * logicalHeight to -1, which means "layout not ready" and blocks painting and clicks. UpdateLayout
 * then fills basePositionList and logicalHeight from the manager, after a diff becomes ready or
 * work finishes, and repaints. Left-button clicks and drags map a pixel back to a view and a line
 * and center the main view there.
 */
using System;
using System.Windows.Forms;
using SeldaDor;
using SeldaDor.Text;
using SeldaDor.Diff;
using System.Drawing;
using SeldaDor.TextLayout;
using Belrovik.Config;

namespace Belrovik.Forms
{
    public partial class OutlineView : Control
    {
		/// <summary>
		/// Source of the view count, text items and diff items; null after Dispose.
		/// </summary>
		private ViewManagerEx manager;

        public OutlineView()
            : base()
        {
            // -1 means no layout yet, so OnPaint draws nothing until UpdateLayout succeeds.
            logicalHeight = -1;
        }
        protected override void Dispose(bool disposing)
        {
            // Unhooks every handler Init added so the managers and the main view no longer hold
            // this control alive.
            if (mainView != null)
            {
                mainView.ViewRangeChanged -= base.Invalidate;
            }
            if (manager != null)
            {
                var mgr = manager.ViewManager;
                mgr.ViewCountMaxChanged -= manager_ViewCountMaxChanged;
                mgr.DiffViewEnabled -= manager_DiffViewEnabled;
                mgr.TextViewEnabled -= manager_TextViewEnabled;
                manager.DiffViewDisabled -= manager_DiffViewDisabled;
                manager.TextViewDisabled -= manager_TextViewDisabled;
				mgr.WorkFinished -= manager_WorkFinished;
                manager = null;
            }
			base.Dispose(disposing);
        }

        /// <summary>
        /// Pixels per logical line. For example, Height 600 and logicalHeight 1200 give 0.5, so one
        /// pixel covers two lines; it is only read once logicalHeight is not -1.
        /// </summary>
        private double LineHeight
        {
            get { return (double)Height / (double)logicalHeight; }
        }

        /// <summary>
        /// UpdateWidth, run whenever visibility changes, dereferences manager and config without a
        /// check, so Init has to come before the control is shown.
        /// </summary>
        public void Init(ViewManagerEx mgr, OutlineViewConfig config, MainView view)
        {
            manager = mgr;
            var vmgr = mgr.ViewManager;
            vmgr.ViewCountMaxChanged += manager_ViewCountMaxChanged;
            vmgr.DiffViewEnabled += manager_DiffViewEnabled;
            vmgr.TextViewEnabled += manager_TextViewEnabled;
            manager.DiffViewDisabled += manager_DiffViewDisabled;
            manager.TextViewDisabled += manager_TextViewDisabled;
			vmgr.WorkFinished += manager_WorkFinished;

            logicalHeight = -1;
            Config = config;
            // Calling the handler directly sizes basePositionList for the current maximum view
            // count before any layout is computed.
            manager_ViewCountMaxChanged(vmgr.ViewCountMax);
            mainView = view;
            // Scrolling the main view only moves the view rectangles, so a plain repaint is
            // enough.
            view.ViewRangeChanged += base.Invalidate;
        }
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
			// Double buffering with all painting done in WM_PAINT keeps the frequent repaints on
			// main view scrolls from flickering.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.UserPaint, true);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Invalidate();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateWidth();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // No layout yet; OnPaintBackground fills the area with ControlDark instead.
            if (logicalHeight == -1)
            {
                return;
            }

            Graphics g = e.Graphics;

            #region TextViewの描画
            LayoutBase.PaintBackgroundArgs txtParam = new LayoutBase.PaintBackgroundArgs();
            txtParam.Graphics = g;
            txtParam.LineHeight = LineHeight;
            txtParam.LineRange.Begin = 0;
            txtParam.Brush_Same = new SolidBrush(Color.Transparent);
            txtParam.Brush_DiffBoth = resource.Brush_DiffBoth;
            Brush diffRelation1;
            Brush diffRelation2;
            // ColorIndexFirst picks which colour pair the first view gets; the left and right
            // brushes are swapped after each text view below, so neighbouring views alternate.
            if (manager.ViewManager.ColorIndexFirst == 1)
            {
                txtParam.Brush_DiffLeft = resource.Brush_DiffHalf1;
                txtParam.Brush_DiffRight = resource.Brush_DiffHalf2;
                diffRelation1 = resource.Brush_DiffRelation1;
                diffRelation2 = resource.Brush_DiffRelation2;
            }
            else
            {
                txtParam.Brush_DiffLeft = resource.Brush_DiffHalf2;
                txtParam.Brush_DiffRight = resource.Brush_DiffHalf1;
                diffRelation1 = resource.Brush_DiffRelation2;
                diffRelation2 = resource.Brush_DiffRelation1;
            }
            #endregion
            #region DiffViewの描画
            TextDiff.DrawArgs diffParam = new TextDiff.DrawArgs();
            diffParam.Graphics = g;
            diffParam.Range.Begin = 0;
            diffParam.Brush_Out = resource.Brush_Background;
            // Both transparent "same" brushes are created on every paint and disposed at the end
            // of OnPaint.
            diffParam.Brush_Same = new SolidBrush(Color.Transparent);
            diffParam.Rect.Y = 0;
            diffParam.Rect.Height = Height;
            #endregion

            // Backgroundの描画
            g.FillRectangle(resource.Brush_Background, e.ClipRectangle);

            int itemCount = manager.ViewManager.ViewCount;

            // Diff Viewの描画
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // There is one diff strip for each neighbouring pair of views, hence itemCount - 1.
            for (int i = 0; i < itemCount - 1; ++i)
            {
                TextDiff d = manager.GetDiffItem(i);
                // Even gaps use relation brush 2 and odd gaps use relation brush 1, so adjacent
                // strips differ.
                if (i % 2 == 0) diffParam.Brush_Diff = diffRelation2;
                else diffParam.Brush_Diff = diffRelation1;
                // When the last group is not a diff, it is left out of the drawn range.
                if (d.line.IsNonDiffGroup(d.line.Count - 1))
                    diffParam.Range.End = d.line.Count - 1;
                else diffParam.Range.End = d.line.Count;
                // Each side maps lines to pixels from its own view's base position, so the strip
                // joins both text columns at their own offsets.
                diffParam.LeftLine_To_PixelY = new TextDiff.Line_To_PixelY(new LineToY(txtParam.LineHeight * this.basePositionList[i], txtParam.LineHeight).Calc);
                diffParam.RightLine_To_PixelY = new TextDiff.Line_To_PixelY(new LineToY(txtParam.LineHeight * this.basePositionList[i + 1], txtParam.LineHeight).Calc);
                // With the defaults (padding 4, text 16, diff 10), gap 0 starts at x=20 and gap 1
                // at x=46, right after text views 0 and 1.
                diffParam.Rect.X = this.config.LeftPaddingWidth + this.config.TextViewWidth * (i + 1) + this.config.DiffViewWidth * i;
                diffParam.Rect.Width = this.config.DiffViewWidth;
                d.Draw(diffParam);
            }
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;

            // Text Viewの描画
            for (int i = 0; i < itemCount; ++i)
            {
                TextItem txt = manager.GetTextItem(i);
                double top = txtParam.LineHeight * this.basePositionList[i];
                // With the defaults, text view i starts at 4 + 26*i, giving x = 4, 30 and 56.
                Rectangle textRect = new Rectangle(this.config.LeftPaddingWidth + (this.config.TextViewWidth + this.config.DiffViewWidth) * i, 
                    (int)top, this.config.TextViewWidth, (int)(txtParam.LineHeight * txt.LineCount));
                Rectangle viewRect = textRect;
                IntRange viewRange = mainView.GetViewRange(i);
                // The view rectangle is the main view's visible line range of this text, scaled
                // into the column.
                viewRect.Y += (int)(viewRange.Begin * txtParam.LineHeight);
                viewRect.Height = (int)(viewRange.Count * txtParam.LineHeight);
                txtParam.LineRange.End = txt.LineCount;
                txtParam.Left = this.config.LeftPaddingWidth + (this.config.TextViewWidth + this.config.DiffViewWidth) * i;
                txtParam.Right = txtParam.Left + this.config.TextViewWidth;
                txtParam.Top = top;
                
                g.FillRectangle(resource.Brush_View, viewRect);
                txt.Layout.NonReturnLayout.PaintBackground(txtParam);
                g.DrawRectangle(this.resource.Pen_TextBound, textRect);
                g.DrawRectangle(this.resource.Pen_TextViewBound, viewRect);

                // Swapping the brushes makes the next text view draw its left and right diff
                // colours the other way round.
                Brush bt = txtParam.Brush_DiffRight;
                txtParam.Brush_DiffRight = txtParam.Brush_DiffLeft;
                txtParam.Brush_DiffLeft = bt;
            }
            txtParam.Brush_Same.Dispose();
            diffParam.Brush_Same.Dispose();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Once a layout exists, OnPaint fills its own background, so nothing is painted here.
            if (logicalHeight == -1)
            {
                using (Brush b = new SolidBrush(SystemColors.ControlDark))
                {
                    e.Graphics.FillRectangle(b, e.ClipRectangle);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                MoveCaret(e.X, e.Y);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                MoveCaret(e.X, e.Y);
            }
        }

        /// <summary>
        /// Grows basePositionList to at least count and keeps the existing entries; it never
        /// shrinks, and a count of 0 is ignored.
        /// </summary>
        private void manager_ViewCountMaxChanged(int count)
        {
            if (count == 0)
            {
                return;
            }
            if (basePositionList == null)
            {
                basePositionList = new int[count];
            }
            else if (basePositionList.Length < count)
            {
                int[] tmp = new int[count];
                Array.Copy(basePositionList, tmp, basePositionList.Length);
                basePositionList = tmp;
            }
            logicalHeight = -1;
        }
        private void manager_DiffViewEnabled(int index, SeldaDor.Diff.TextDiff item)
        {
            item.ReadyDiffEvent += this.item_ReadyDiffEvent;
        }


        /// <summary>
        /// Removing a diff view invalidates the layout until UpdateLayout runs again.
        /// </summary>
        private void manager_DiffViewDisabled(int index, SeldaDor.Diff.TextDiff item)
        {
            item.ReadyDiffEvent -= this.item_ReadyDiffEvent;
            logicalHeight = -1;
        }

        private void manager_TextViewEnabled(int index, SeldaDor.Text.TextItem item)
        {
            item.UpdatePaint += base.Invalidate;
        }


        /// <summary>
        /// Removing a text view invalidates the layout as well.
        /// </summary>
        private void manager_TextViewDisabled(int index, SeldaDor.Text.TextItem item)
        {
            item.UpdatePaint -= base.Invalidate;
            logicalHeight = -1;
        }
		/// <summary>
		/// Clears the layout first, because UpdateLayout does nothing while logicalHeight is set.
		/// </summary>
		private void manager_WorkFinished()
		{
			logicalHeight = -1;
			this.UpdateWidth();
			this.UpdateLayout();
		}

        private void item_ReadyDiffEvent(object sender, EventArgs e)
        {
            // BeginInvoke queues UpdateLayout to run asynchronously on the thread that owns the
            // control's handle.
            BeginInvoke(new NoParamMethod(UpdateLayout));
        }
        private void UpdateWidth()
        {
            if (Visible && manager.ViewManager.ViewCount > 1)
            {
                // Sizes the parent, not this control, to fit every column. With 3 views and the
                // defaults this gives 4+4+16*3+10*2 = 76. When hidden or showing one view, the
                // parent collapses to 0.
                Parent.Width = this.config.LeftPaddingWidth + this.config.RightPaddingWidth
                    + this.config.TextViewWidth * manager.ViewManager.ViewCount
                    + this.config.DiffViewWidth * (manager.ViewManager.ViewCount - 1);
            }
            else
            {
                Parent.Width = 0;
            }
        }

        private void MoveCaret(int x, int y)
        {
            if (logicalHeight == -1)
            {
                return;
            }
            int index = X_to_ViewIndex(x);
            int line = (int)(y / LineHeight - this.basePositionList[index]);
            TextItem txt = manager.GetTextItem(index);
            line = Math.Min(line, txt.LineCount - 1);
            line = Math.Max(0, line);
            
			mainView.SetCenterPos(index, new TextPosEx(line, 0, 0));
            // Update paints any pending invalidation right away, so the view rectangle follows a
            // drag.
            Update();
        }

        /// <summary>
        /// The boundaries lie in the middle of each diff gap. With the defaults and 3 views,
        /// x&lt;25 picks view 0, x&lt;51 picks view 1, and anything further right picks view 2.
        /// </summary>
        private int X_to_ViewIndex(int x)
        {
            int right = config.LeftPaddingWidth + config.TextViewWidth + config.DiffViewWidth / 2;
            for (int i = 0; i < manager.ViewManager.ViewCount - 1; ++i)
            {
                if (x < right) return i;
                right += config.TextViewWidth + config.DiffViewWidth;
            }
            return manager.ViewManager.ViewCount - 1;
        }

        /// <summary>
        /// Runs only while the layout is invalid. GetBasePositionList fills basePositionList and
        /// returns the logical height; if that is still -1, the layout stays pending and nothing is
        /// repainted.
        /// </summary>
        private void UpdateLayout()
        {
            if (logicalHeight != -1)
            {
                return;
            }
            if (manager.ViewCount <= 1)
            {
                // With one view or none there is nothing to compare, so the control collapses.
                Width = 0;
                return;
            }
            logicalHeight = manager.GetBasePositionList(basePositionList);
            if (logicalHeight != -1)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Holds the brushes and pens built from a config's colours; OnPaint uses them without
        /// disposing them.
        /// </summary>
        private struct OutlineViewResource
        {
            public Brush Brush_Background;
            public Brush Brush_View;
            public Brush Brush_DiffHalf1;
            public Brush Brush_DiffHalf2;
            public Brush Brush_DiffBoth;
            public Brush Brush_DiffRelation1;
            public Brush Brush_DiffRelation2;
            public Pen Pen_TextBound;
            public Pen Pen_TextViewBound;
            public OutlineViewResource(OutlineViewConfig config)
            {
                this.Brush_Background = new SolidBrush(config.Color_Background.ToColor());
                this.Brush_View = new SolidBrush(config.Color_View.ToColor());
                this.Brush_DiffHalf1 = new SolidBrush(config.Color_DiffHalf1.ToColor());
                this.Brush_DiffHalf2 = new SolidBrush(config.Color_DiffHalf2.ToColor());
                this.Brush_DiffBoth = new SolidBrush(config.Color_DiffBoth.ToColor());
                this.Brush_DiffRelation1 = new SolidBrush(config.Color_DiffRelation1.ToColor());
                this.Brush_DiffRelation2 = new SolidBrush(config.Color_DiffRelation2.ToColor());
                this.Pen_TextBound = config.Pen_TextBound.ToPen();
                this.Pen_TextViewBound = config.Pen_TextViewBound.ToPen();
            }

        }
        private OutlineViewResource resource;

        private MainView mainView;
        private int logicalHeight;
        private int[] basePositionList;
        private OutlineViewConfig config;
    }
    /// <summary>
    /// Converts a line number to a pixel Y for one text column and is handed to diff drawing as a
    /// callback.
    /// </summary>
    public class LineToY
    {
        public LineToY(double top, double lineHeight)
        {
            this.top = top;
            this.lineHeight = lineHeight;
        }
        public int Calc(int line)
        {
            return (int)(top + line * lineHeight - 0.5);
        }
        private double top;
        private double lineHeight;
    }
    
}
