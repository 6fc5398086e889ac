/*
 * Shows one side of a text comparison as a scrollable pane: the outer control owns two scroll bars
 * and an inner ClientControl that paints the layout, draws the caret and handles the mouse and the
 * keyboard. The pane works only after TextItem reports its text ready, and that report is moved
 * onto the UI thread with BeginInvoke under a lock shared by every instance; until then most
 * members return early. The scroll position (topLine, leftPos) is stored here but changed through
 * ClientControl.SetViewPos, which scrolls the pixels, updates the scroll bars, the caret and the
 * neighbouring diff views, then raises ViewRangeChanged. The left and right DiffView links let
 * scrolling and diff jumps follow the texts beside this one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SeldaDor;
using SeldaDor.Text;
using SeldaDor.TextLayout;
using SeldaDor.Diff;
using NativeUtility;

namespace Belrovik.Forms
{
	public partial class TextView : Control
	{
		/// <summary>
		/// The client control is created before anything else so the TextItem setter can subscribe
		/// its Invalidate. Both scroll bars start hidden until SetLayout decides whether they are
		/// needed. lineHeight -1 means no line metrics exist yet.
		/// </summary>
		public TextView(MainView parent)
		{
			InitializeComponent();
			clientControl = new ClientControl(this);
			recycle = false;
			hScrollBar = new HScrollBar();
			hScrollBar.Visible = false;
			hScrollBar.Parent = this;
			hScrollBar.Scroll += HScroll_OnScroll;
			vScrollBar = new VScrollBar();
			vScrollBar.Visible = false;
			vScrollBar.Parent = this;
			vScrollBar.Scroll += VScroll_OnScroll;
			Parent = parent;
			readyTextEventDelegate = OnReadyText_Async;
			readyDiffEventDelegate = OnReadyDiff_Async;
			// syncObject is static, so only the first TextView built picks the lock object and
			// every later instance shares its parent.
			if (syncObject == null)
			{
				syncObject = parent;
			}
			lineHeight = -1;
			isReady = false;
		}

		/// <summary>
		/// Lock shared by all instances; it keeps Dispose apart from the ready callbacks, which
		/// check Created and call BeginInvoke from the thread that raised the event.
		/// </summary>
		static object syncObject = null;
		NoParamMethod viewRangeChanged = null;

		ClientControl clientControl;
		HScrollBar hScrollBar;
		VScrollBar vScrollBar;
		TextItem text;
		DiffView leftDiffView;
		DiffView rightDiffView;

		/// <summary>
		/// The handler delegates are created once so that the same instances can later be removed
		/// with -= when the text or a diff view changes.
		/// </summary>
		EventHandler readyTextEventDelegate;
		EventHandler readyDiffEventDelegate;

		/// <summary>
		/// Set once an earlier TextItem has been detached; after that OnReadyText ignores a ready
		/// notification if the view is already ready or the new item is not.
		/// </summary>
		bool recycle = false;


		protected override void Dispose(bool disposing)
		{
			// Detaching the text under the lock means a ready callback cannot post to this control
			// while its handle is being destroyed.
			lock(syncObject)
			{
				TextItem = null;
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Detaches the old item's events and drops the ready state, then attaches the new one.
		/// CreateControl makes sure a handle exists for BeginInvoke and CreateGraphics. If the new
		/// text is already ready, it is laid out at once instead of waiting for an event.
		/// </summary>
		public TextItem TextItem
		{
			set
			{
				// The getter still returns the old item here, because the field is assigned only
				// further down.
				if (TextItem != null)
				{
					TextItem.ReadyTextEvent -= readyTextEventDelegate;
					TextItem.UpdatePaint -= clientControl.Invalidate;
					UnReady();
					hScrollBar.Hide();
					vScrollBar.Hide();
					recycle = true;
				}
				this.text = value;
				if (value != null)
				{
					CreateControl();
					value.ReadyTextEvent += readyTextEventDelegate;
					value.UpdatePaint += clientControl.Invalidate;
					if (value.IsReady)
					{
						OnReadyText();
					}
				}
				// Both diff links are cleared on every text change, so a caller must set
				// LeftDiffView and RightDiffView after TextItem, not before.
				LeftDiffView = null;
				RightDiffView = null;
			}
			get { return text; }
		}

		public DiffView LeftDiffView
		{
			get { return leftDiffView; }
			set
			{
				// Unsubscribes from the old diff. A non-null new view must carry a non-null Diff,
				// because its ready event is subscribed directly.
				if (leftDiffView != null && leftDiffView.Diff != null)
					leftDiffView.Diff.ReadyDiffEvent -= readyDiffEventDelegate;
				this.leftDiffView = value;
				TextDiff diff = null;
				if (value != null)
				{
					CreateControl();
					diff = value.Diff;
					diff.ReadyDiffEvent += readyDiffEventDelegate;
				}
				// Pushes whichever diffs are already ready into the layout; a diff that becomes
				// ready later arrives through OnReadyDiff.
				UpdateDiffLayout();
			}
		}

		public DiffView RightDiffView
		{
			get { return rightDiffView; }
			set
			{
				// Mirror of LeftDiffView for the text on the right of this one.
				if (rightDiffView != null && rightDiffView.Diff != null)
					rightDiffView.Diff.ReadyDiffEvent -= readyDiffEventDelegate;
				this.rightDiffView = value;
				if (value != null)
				{
					CreateControl();
					TextDiff diff = value.Diff;
					value.Diff.ReadyDiffEvent += readyDiffEventDelegate;
				}
				UpdateDiffLayout();
			}
		}

		public int ViewLineCount
		{
			// Counts whole lines inside the client control, which SetLayout has already shrunk to
			// leave room for the scroll bars.
			get { return clientControl.ViewLineCount; }
		}

		/// <summary>
		/// Pixel height of one view line and the divisor of every pixel/line conversion; it is -1
		/// whenever the view is not ready.
		/// </summary>
		int lineHeight;
		LayoutDrawResource resource;
		public LayoutDrawResource Resource
		{
			get { return resource; }
			// When the view is ready the layout metrics are rebuilt with a Graphics and the caret
			// is repositioned. Otherwise the resource is only stored, and OnReadyText applies it
			// later.
			set
			{
				resource = value;
				if (value != null)
				{
					if (IsReady)
					{
						using (Graphics g = CreateGraphics())
						{
							TextItem.Layout.UpdateResource(resource, g);
						}
					}
					lineHeight = resource.LineHeight;

					if (IsReady)
					{
						clientControl.UpdateResource();
					}
				}
			}
		}

		public MainView ParentView
		{
			get { return (MainView)Parent; }
		}

		/// <summary>
		/// Becomes true only in OnReadyText and false only in UnReady.
		/// </summary>
		bool isReady = false;
		public bool IsReady
		{
			get { return isReady; }
		}

		public bool IsReadyEx
		{
			// Stricter than IsReady: each attached diff view must also be ready. The diff jump
			// commands are gated on this.
			get
			{
				return IsReady &&
					(leftDiffView == null || leftDiffView.IsReady) &&
					(rightDiffView == null || rightDiffView.IsReady);
			}
		}

		public TextPosEx LogicalCaretPos
		{
			// Needs a non-null TextItem, like every member that goes through TextLayout.
			get { return TextItem.CaretState.CaretPos; }
		}

		public TextPos ViewCaretPos
		{
			get { return TextLayout.LogicalToView(LogicalCaretPos); }
		}

		public IntRange ViewRange
		{
			// Visible view lines clamped to [0, LineCount] and then mapped to logical lines. With
			// 50 lines, topLine 45 and 10 visible lines, 45..55 becomes 45..50.
			get { return TextLayout.ViewToLogical(FixViewLine(new IntRange(topLine, topLine + viewLineCount))); }
		}

		int topLine;
		public int TopLine
		{
			get { return topLine; }
			set
			{
				// Before the view is ready the value is only stored, and OnReadyText resets it to
				// 0 when the text becomes ready.
				if (IsReady)
					SetViewPos(value, leftPos);
				else
					topLine = value;
			}
		}

		int leftPos;
		public int LeftPos
		{
			get { return leftPos; }
			set
			{
				if (IsReady)
					SetViewPos(topLine, value);
				else
					leftPos = value;
			}
		}

		Layout TextLayout
		{
			// Every call through this needs TextItem and its layout to exist.
			get { return TextItem.Layout.ActiveLayout; }
		}

		int viewLineCount
		{
			// Whole lines that fit above the horizontal bar. With height 300, a visible bar of 17
			// and a line height of 16: 283 / 16 = 17 lines.
			get { return (ClientSize.Height - (hScrollBar.Visible ? hScrollBar.Height : 0)) / lineHeight; }
		}

		public void SetLogicalLinePos(int y, TextPosEx pos, bool allowUp, bool allowDown)
		{
			// Scrolls so that the logical position lands at pixel row y, moving only in the
			// directions that are allowed.
			SetViewLinePos(y, TextLayout.LogicalToView(pos).Line, allowUp, allowDown);
		}

		public void SyncScroll_Left(bool allowUp, bool allowDown)
		{
			// This text is the right side of the left diff view, so that view aligns its left text
			// to this one.
			if (leftDiffView != null)
				leftDiffView.SyncRightToLeft(allowUp, allowDown);
		}
		public void SyncScroll_Left(TextPosEx pos, bool allowUp, bool allowDown)
		{
			if (leftDiffView != null)
				leftDiffView.SyncRightToLeft(pos, allowUp, allowDown);
		}
		public void SyncScroll_Right(bool allowUp, bool allowDown)
		{
			// This text is the left side of the right diff view, so that view aligns its right
			// text to this one.
			if (rightDiffView != null)
				rightDiffView.SyncLeftToRight(allowUp, allowDown);
		}
		public void SyncScroll_Right(TextPosEx pos, bool allowUp, bool allowDown)
		{
			if (rightDiffView != null)
				rightDiffView.SyncLeftToRight(pos, allowUp, allowDown);
		}

		public void Scroll_ToCaret()
		{
			if (IsReady)
			{
				clientControl.Scroll_ToCaret();
			}
		}

		public void SetCenterPos(TextPosEx pos)
		{
			if (!IsReady)
				return;
			int line = TextLayout.LogicalToView(pos).Line;
			line -= viewLineCount / 2;
			line = Math.Min(line, TextLayout.LineCount - viewLineCount);
			line = Math.Max(line, 0);
			// When the view moves up, the neighbours may only move up, and the same holds
			// downward, so they do not jump against the scroll.
			bool allowReverse = this.topLine > line;
			this.SetViewPos(line, 0);
			this.SyncScroll_AsViewLine(line, true, true, allowReverse, !allowReverse);
		}

		public int ViewPixelY_to_LogicalLine(int y)
		{
			// Out-of-range lines are clamped to [0, LineCount] before the logical mapping.
			return TextLayout.ViewToLogical(FixViewLine(ViewPixelY_to_ViewLine(y)));
		}

		public IntRange ViewPixelY_to_LogicalLine(IntRange range)
		{
			return TextLayout.ViewToLogical(FixViewLine(ViewPixelY_to_ViewLine(range)));
		}

		public int LogicalLine_to_ViewPixelY(TextPosEx pos)
		{
			return ViewLine_to_ViewPixelY(TextLayout.LogicalToView(pos).Line);
		}
		public int LogicalLine_to_ViewPixelY(int line)
		{
			return ViewLine_to_ViewPixelY(TextLayout.LogicalToView(line));
		}

		public bool Cmd_Jump_NextDiff(FindDiffOption opt)
		{
			// Returns false without searching until the text and each linked diff are ready.
			if (!IsReadyEx)
				return false;
			else
				return clientControl.Cmd_Jump_NextDiff(opt);
		}
		public bool Cmd_Jump_PrevDiff(FindDiffOption opt)
		{
			if (!IsReadyEx)
				return false;
			else
				return clientControl.Cmd_Jump_PrevDiff(opt);
		}
		public bool Cmd_Jump_NextDiffChars(FindDiffOption opt)
		{
			if (!IsReadyEx)
				return false;
			else
				return clientControl.Cmd_Jump_NextDiffChars(opt);
		}
		public bool Cmd_Jump_PrevDiffChars(FindDiffOption opt)
		{
			if (!IsReadyEx)
				return false;
			else
				return clientControl.Cmd_Jump_PrevDiffChars(opt);
		}

		public void UpdateTextLayout()
		{
			// The metrics are rebuilt only when the text is ready; the scroll bar layout is always
			// redone, and SetLayout itself returns unless the view is ready.
			if (TextItem.IsReady)
			{
				using (Graphics g = CreateGraphics())
				{
					TextItem.Layout.UpdateResource(resource, g);
				}
			}
			SetLayout();
		}

		public event NoParamMethod ViewRangeChanged
		{
			// Synchronized accessors lock on this instance, so handlers can be added or removed
			// from any thread.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.viewRangeChanged = (NoParamMethod)Delegate.Combine(this.viewRangeChanged, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.viewRangeChanged = (NoParamMethod)Delegate.Remove(this.viewRangeChanged, value); }
		}

		// イベントハンドラ---------------------------------

		void OnReadyText_Async(object sender, EventArgs args)
		{
			// The item may raise its ready event on another thread, so the work is posted to the
			// UI thread, and only while the window handle exists.
			lock (syncObject)
			{
				if (Created)
					BeginInvoke(new NoParamMethod(OnReadyText));
			}
		}

		void OnReadyText()
		{
			// After a text swap this skips ready notices that are late or repeated.
			if (recycle && (IsReady || !TextItem.IsReady))
				return;

			// The resource goes first so lineHeight is set before the width layout and SetLayout
			// divide by it.
			using (Graphics g = CreateGraphics())
			{
				if (resource != null)
				{
					TextItem.Layout.UpdateResource(resource, g);
					lineHeight = TextLayout.LineHeight;
				}
				TextItem.Layout.UpdateWidth(Width, g);
				// isReady must be true before UpdateDiffLayout, which returns early otherwise.
				isReady = true;
				UpdateDiffLayout();
			}

			// A new text always opens at the top-left, so scroll values set earlier are dropped.
			leftPos = 0;
			topLine = 0;
			TextItem.FixCaretState();
			// Scroll bars are sized before the client control is shown and the caret is placed.
			SetLayout();
			clientControl.Ready();
			if (leftDiffView != null)
				leftDiffView.Invalidate();
			if (rightDiffView != null)
				rightDiffView.Invalidate();
		}

		void UpdateDiffLayout()
		{
			// A diff that is missing or not yet ready is passed as null, so the layout draws that
			// side without diff marks.
			if (!IsReady)
				return;
			TextDiff leftDiff = null;
			TextDiff rightDiff = null;
			if (leftDiffView != null && leftDiffView.Diff != null && leftDiffView.Diff.IsReady)
				leftDiff = leftDiffView.Diff;
			if (rightDiffView != null && rightDiffView.Diff != null && rightDiffView.Diff.IsReady)
				rightDiff = rightDiffView.Diff;
			TextItem.Layout.NonReturnLayout.LeftDiff = leftDiff;
			TextItem.Layout.NonReturnLayout.RightDiff = rightDiff;
		}

		/// <summary>
		/// Same thread hand-off as OnReadyText_Async, for diff results.
		/// </summary>
		void OnReadyDiff_Async(object sender, EventArgs args)
		{
			lock (syncObject)
			{
				if (Created)
					BeginInvoke(new NoParamMethod(OnReadyDiff));
			}
		}

		void OnReadyDiff()
		{
			// Vertical sync across the panes is recomputed only when this view and all its diffs
			// are ready.
			if (IsReadyEx)
				ParentView.UpdateSyncVScroll();
			UpdateDiffLayout();
			clientControl.Invalidate();
		}

		void UnReady()
		{
			// Restores the "no metrics" value and hides the client control together with its
			// caret.
			if (isReady)
			{
				lineHeight = -1;
				isReady = false;
				clientControl.UnReady();
			}
		}

		// ビュー変換 --------------------------------------

		public int ViewPixelY_to_ViewLine(int y)
		{
			// C# division truncates toward zero, so a negative y is stepped down one line to get
			// floor division. With lineHeight 16 and topLine 10, y = 20 gives 11 and y = -5 gives
			// 9.
			int line = y / lineHeight + topLine;
			if (y % lineHeight < 0)
				line -= 1;
			return line;
		}

		public IntRange ViewPixelY_to_ViewLine(IntRange range)
		{
			range.Begin = ViewPixelY_to_ViewLine(range.Begin);
			// The end is rounded up so a partly visible last line is included. With End 40 and
			// lineHeight 16, (40 + 15) / 16 = 3 lines below topLine.
			range.End = (range.End + lineHeight - 1) / lineHeight + topLine;
			return range;
		}

		public int ViewLine_to_ViewPixelY(int line)
		{
			// Lines above topLine give negative pixel rows.
			return (line - topLine) * lineHeight;
		}

		/// <summary>
		/// Clamps to a line that exists, [0, LineCount-1]. If LineCount is 0, any non-negative line
		/// comes back as -1.
		/// </summary>
		public int FixViewLineEx(int line)
		{
			if (line >= TextLayout.LineCount)
			{
				return TextLayout.LineCount - 1;
			}
			else if (line < 0)
			{
				return 0;
			}
			return line;
		}

		public int FixViewLine(int line)
		{
			// Clamps to [0, LineCount], so LineCount remains usable as an exclusive end.
			if (line > TextLayout.LineCount)
			{
				return TextLayout.LineCount;
			}
			else if (line < 0)
			{
				return 0;
			}
			return line;
		}

		public IntRange FixViewLine(IntRange line)
		{
			line.Begin = FixViewLine(line.Begin);
			line.End = FixViewLine(line.End);
			return line;
		}

		public TextPos FixViewPos(TextPos pos)
		{
			// Past the end means the end of the last line, and before the start means (0, 0). An
			// in-range position keeps its column unchanged.
			if (pos.Line >= TextLayout.LineCount)
			{
				pos.Line = TextLayout.LineCount - 1;
				pos.Column = TextLayout.GetTextLength(pos.Line);
			}
			if (pos.Line < 0)
			{
				pos.Line = 0;
				pos.Column = 0;
			}
			return pos;
		}

		// 描画処理 ----------------------------------------

		protected override void OnPaintBackground(PaintEventArgs pe)
		{
			// Nothing is drawn before a resource exists. When both bars show, only the corner
			// square between them is filled, since the bars and the client control cover the rest.
			if (resource == null)
				return;

			Rectangle cliprect = pe.ClipRectangle;

			if (TextItem != null && IsReady && vScrollBar.Visible && hScrollBar.Visible)
			{
				cliprect.Intersect(
					new Rectangle(
						ClientSize.Width - vScrollBar.Width, ClientSize.Height - hScrollBar.Height,
						vScrollBar.Width, hScrollBar.Height
					)
				);
			}

			pe.Graphics.FillRectangle(resource.Out, cliprect);
		}

		// イベントハンドラ部 ------------------------------

		protected override void OnSizeChanged(EventArgs e)
		{
			if (!IsReady)
				return;
			// The layout is re-fitted to the new width first, because SetLayout reads the
			// resulting layout width.
			using (Graphics g = CreateGraphics())
			{
				TextItem.Layout.UpdateWidth(Width, g);
			}
			SetLayout();
		}

		protected override void OnEnter(EventArgs e)
		{
			if (IsReady)
			{
				clientControl.OnViewEnter();
			}
		}

		protected override void OnLeave(EventArgs e)
		{
			if (IsReady)
			{
				clientControl.OnViewLeave();
			}
		}

		/// <summary>
		/// A click on the bare corner still makes this the active view.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			QuerySetActive();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// MainView gets the first chance at every key and stops further handling when it
			// returns true.
			if (ParentView.FilterEvent_KeyDown(e))
				return;

			if (!IsReady)
				return;

			clientControl.FilterEvent_KeyDown(e);
		}

		public override bool PreProcessMessage(ref Message msg)
		{
			// Returning false for arrow key-downs keeps them from being taken by focus navigation,
			// so they reach OnKeyDown and move the caret.
			if (msg.Msg == 0x0100)  //WM_KEYDOWN
			{
				if ((int)msg.WParam == (int)Keys.Up
					|| (int)msg.WParam == (int)Keys.Down
					|| (int)msg.WParam == (int)Keys.Left
					|| (int)msg.WParam == (int)Keys.Right)
				{
					return false;
				}
			}
			return base.PreProcessMessage(ref msg);
		}

		void HScroll_OnScroll(object sender, ScrollEventArgs e)
		{
			QuerySetActive();
			if (!IsReady)
				return;
			// Horizontal position follows the bar, and MainView then aligns the other views to
			// this one.
			SetViewPos(topLine, e.NewValue);
			this.ParentView.UpdateSyncHScroll(this);
		}

		void VScroll_OnScroll(object sender, ScrollEventArgs e)
		{
			QuerySetActive();
			if (!IsReady)
				return;

			// Manual scrolling turns caret-following off; the next caret change turns it back on.
			ParentView.AutoCaretSync = false;

			// A scroll event with no movement does not resync the neighbours.
			if (topLine == e.NewValue)
				return;

			bool allowReverse = e.NewValue < topLine;  // 後ろ反映を許可
			SetViewPos(e.NewValue, leftPos);
			// max is the highest value the bar can reach. The sync line moves from the top visible
			// line at value 0 to the bottom visible line at max: with 20 visible lines, max 480
			// and value 240, the neighbours align at 240 + 19 * 240 / 480 = 249.
			int max = vScrollBar.Maximum - vScrollBar.LargeChange + 1;
			this.SyncScroll_AsViewLine(topLine + (viewLineCount - 1) * e.NewValue / max, true, true, allowReverse, !allowReverse);
		}

		void SetViewPos(int topLine, int leftPos)
		{
			// ClientControl owns the whole sequence of scrolling, repainting and notification.
			clientControl.SetViewPos(topLine, leftPos);
		}

		public void ScrollLine(int line, bool fixRange)
		{
			// line is relative to the current top. With fixRange the last page stays full: 100
			// lines, 20 visible, topLine 90 and +10 gives 100, clamped to 80.
			if (!IsReady)
				return;
			line += topLine;

			if (fixRange)
			{
				if (line + ViewLineCount > TextLayout.LineCount)
					line = TextLayout.LineCount - ViewLineCount;
				if (line < 0)
					line = 0;
			}

			ParentView.AutoCaretSync = false;
			// y = 0 puts the target line at the top of the view.
			SetViewLinePos(0, line, true, true);
		}

		void SetViewLinePos(int y, int line, bool allowUp, bool allowDown)
		{
			int topLine = line - y / lineHeight;
			if (topLine == this.topLine)
				return;
			if (topLine < this.topLine && !allowUp)
				return;
			if (topLine > this.topLine && !allowDown)
				return;

			SetViewPos(topLine, leftPos);
		}

		void UpdateScrollBar()
		{
			// Copies the position into the bars; setting Value from code does not raise Scroll, so
			// this causes no loop. A top past Maximum is pulled back to the start of the last
			// page.
			if (vScrollBar.Visible)
			{
				int topLine = this.clientControl.TopLine;
				if (topLine < 0)
					topLine = 0;
				if (topLine > vScrollBar.Maximum)
					topLine = vScrollBar.Maximum - vScrollBar.LargeChange + 1;
				if (vScrollBar.Value != topLine)
					vScrollBar.Value = topLine;
			}
			if (hScrollBar.Visible)
			{
				if (this.clientControl.LeftPos != hScrollBar.Value)
					hScrollBar.Value = Math.Min(hScrollBar.Maximum, this.clientControl.LeftPos);
			}
		}

		void SetLayout()
		{
			if (!IsReady)
				return;

			// Decides which bars are needed, sizes the client control to the space left and clamps
			// leftPos to the new range.
			Size viewSize = ClientSize;

			bool needH;
			bool needV;
			int lineNumberWidth = TextLayout.LineNumberWidth;
			// If the line-number column takes the whole width, no bars are shown.
			if (lineNumberWidth >= ClientSize.Width)
			{
				needV = false;
				needH = false;
			}
			else
			{
				int width = TextLayout.Width + lineNumberWidth;
				needH = width > viewSize.Width;
				// Horizontal is tested first because its bar reduces the lines that fit: with
				// Height 300, lineHeight 16 and a 17-pixel bar, (300 - 17) / 16 = 17 lines, so 18
				// lines need a vertical bar.
				int viewLineCount = (Height - (needH ? hScrollBar.Height : 0)) / lineHeight;
				needV = TextLayout.LineCount > viewLineCount;
				if (needV && !needH)
				{
					// A vertical bar narrows the text area, so the horizontal test is repeated
					// against the smaller width.
					needH = width > viewSize.Width - vScrollBar.Width;
				}
				if (viewLineCount <= 0)
				{
					needH = false;
					needV = false;
				}

				if (needH)
				{
					viewSize.Height -= hScrollBar.Height;
				}
				if (needV)
				{
					viewSize.Width -= vScrollBar.Width;
					vScrollBar.Bounds = new Rectangle(
						ClientSize.Width - vScrollBar.Width, 0,
						vScrollBar.Width, viewSize.Height);
					vScrollBar.Minimum = 0;
					vScrollBar.Maximum = TextLayout.LineCount - 1;
					vScrollBar.SmallChange = 1;
					// A page-sized LargeChange makes the highest reachable value LineCount -
					// viewLineCount.
					vScrollBar.LargeChange = viewLineCount;
					vScrollBar.Value = Math.Min(Math.Max(topLine, 0), vScrollBar.Maximum);
				}
				if (needH)
				{
					hScrollBar.Bounds = new Rectangle(
						0, ClientSize.Height - hScrollBar.Height,
						viewSize.Width, hScrollBar.Height);
					hScrollBar.Minimum = 0;
					hScrollBar.Maximum = TextLayout.Width - 1;
					hScrollBar.SmallChange = 1;
					// A page is the text width without the line-number column, and at least 1.
					hScrollBar.LargeChange = Math.Max(viewSize.Width - lineNumberWidth, 1);
					hScrollBar.Value = Math.Min(Math.Max(leftPos, 0), hScrollBar.Maximum);
				}
			}
			clientControl.Height = viewSize.Height;
			clientControl.Width = viewSize.Width;
			vScrollBar.Visible = needV;
			hScrollBar.Visible = needH;

			if (needH)
			{
				// Highest reachable leftPos: a 1000-pixel layout with a 400-pixel page gives 999 -
				// 400 + 1 = 600.
				int maxLeftPos = hScrollBar.Maximum - hScrollBar.LargeChange + 1;
				if (leftPos > maxLeftPos)
					SetViewPos(topLine, maxLeftPos);
			}
		}

		void SyncScroll_AsViewLine(int line, bool syncLeft, bool syncRight, bool allowUp, bool allowDown)
		{
			// Column 0 of the view line, mapped to a logical position, is what the neighbours
			// align to.
			TextPosEx pos = TextLayout.ViewToLogical(new TextPos(line, 0));
			if (leftDiffView != null && syncLeft)
				leftDiffView.SyncRightToLeft(pos, allowUp, allowDown);
			if (rightDiffView != null && syncRight)
				rightDiffView.SyncLeftToRight(pos, allowUp, allowDown);
		}

		void SendEvent_ViewRangeChanged()
		{
			if (this.viewRangeChanged != null)
				this.viewRangeChanged();
		}

		// ビュー設定 --------------------------------------

		void InitializeComponent()
		{
			Visible = false;
		}

		void QuerySetActive()
		{
			// MainView is told first which view is active, then keyboard focus moves here.
			ParentView.SetActiveView(this);
			Focus();
		}

		#region ---- ClientControl ----

		private partial class ClientControl : Control
		{
			/// <summary>
			/// Pixel x kept during repeated Up/Down so the caret returns to the same column; -1
			/// means none is saved.
			/// </summary>
			int savedCaretPos;
			/// <summary>
			/// Whether the caret helper currently holds a caret for this control.
			/// </summary>
			bool caretVisible;
			/// <summary>
			/// Set by a mouse-down in the line-number column so that dragging selects whole lines.
			/// </summary>
			bool lineSelectMode;

			public ClientControl(TextView parent)
			{
				this.Location = new Point(0, 0);
				caretVisible = false;
				savedCaretPos = -1;
				// Keys go to the TextView; a click here must not take the focus from it.
				SetStyle(ControlStyles.Selectable, false);

				// Parent is set last, putting the control at the TextView's top-left.
				Parent = parent;
			}

			public TextView ParentView
			{
				get { return (TextView)Parent; }
			}

			public TextItem TextItem
			{
				get { return ParentView.TextItem; }
			}

			public DiffView LeftDiffView
			{
				get { return ParentView.LeftDiffView; }
			}

			public DiffView RightDiffView
			{
				get { return ParentView.RightDiffView; }
			}

			public TextDiff LeftDiff
			{
				get
				{
					if (LeftDiffView == null)
						return null;
					return LeftDiffView.Diff;
				}
			}

			public TextDiff RightDiff
			{
				get
				{
					if (RightDiffView == null)
						return null;
					return RightDiffView.Diff;
				}
			}

			public int LeftPos
			{
				// These proxies are how SetViewPos writes the shared scroll position.
				get { return ParentView.leftPos; }
				set { ParentView.leftPos = value; }
			}

			public int TopLine
			{
				get { return ParentView.topLine; }
				set { ParentView.topLine = value; }
			}

			public bool IsActive
			{
				get { return ParentView.Focused; }
			}

			public int LineHeight
			{
				get { return ParentView.lineHeight; }
			}

			Layout TextLayout
			{
				get { return ParentView.TextLayout; }
			}

			int LineNumberWidth
			{
				get { return TextLayout.LineNumberWidth; }
			}

			public int ViewLineCount
			{
				// Valid only while ready, since lineHeight is -1 otherwise.
				get { return ClientSize.Height / LineHeight; }
			}

			public Form TopLevelForm
			{
				get { return (Form)TopLevelControl; }
			}

			LayoutDrawResource Resource
			{
				get { return ParentView.resource; }
			}

			// TextView への処理要求 ---------------------------

			public void Ready()
			{
				// The caret is shown only when the view has focus; if it does, the view centers on
				// the caret and hooks form activation.
				TextItem.CaretStateChanged += OnCaretStateChanged;
				SetCaretVisible(IsActive);
				if (IsActive)
				{
					Scroll_ToCaretCenter();
					OnViewEnter();
				}

				Show();
			}

			public void UnReady()
			{
				// Undoes Ready in reverse order so no caret or handler stays on the old text.
				if (IsActive)
				{
					OnViewLeave();
				}
				SetCaretVisible(false);
				TextItem.CaretStateChanged -= OnCaretStateChanged;

				Hide();
			}

			public void SetViewPos(int topLine, int leftPos)
			{
				// The deltas come from the old position before it is overwritten. A positive dy
				// moves the content down: topLine 10 to 13 with lineHeight 16 gives dy = -48.
				int lastTopLine = TopLine;
				int dy = (TopLine - topLine) * LineHeight;
				int dx = LeftPos - leftPos;
				TopLine = topLine;
				LeftPos = leftPos;

				// パブリックプロパティ更新完了
				if (caretVisible)
					Caret.Hide(this);
				// The caret is hidden while pixels are moved so it is not copied along with them.
				if (dx == 0)
				{
					NativeMethod.ScrollWindow(this, 0, dy);
				}
				else
				{
					// With a horizontal move the line-number column scrolls only vertically and
					// the text area scrolls both ways, so the numbers stay in place.
					Rectangle rect = ClientRectangle;
					rect.Width = LineNumberWidth;
					NativeMethod.ScrollWindow(this, 0, dy, rect);
					rect.X = LineNumberWidth;
					rect.Width = ClientSize.Width - rect.X;
					NativeMethod.ScrollWindow(this, dx, dy, rect);
				}
				ParentView.UpdateScrollBar();
				UpdateCaretPos();
				if (caretVisible)
					Caret.Show(this);

				// The diff views draw relative to this view's top line, so they repaint at once
				// after a vertical move.
				if (topLine != lastTopLine)
				{
					if (ParentView.leftDiffView != null)
					{
						ParentView.leftDiffView.Invalidate();
						ParentView.leftDiffView.Update();
					}
					if (ParentView.rightDiffView != null)
					{
						ParentView.rightDiffView.Invalidate();
						ParentView.rightDiffView.Update();
					}
				}

				// The strips exposed by the scroll are painted before listeners get
				// ViewRangeChanged.
				Update();
				ParentView.SendEvent_ViewRangeChanged();
			}

			public bool Cmd_Jump_NextDiff(FindDiffOption opt)
			{
				// -1 marks a side that was not searched. The left diff is asked about its right
				// side and the right diff about its left, both from the caret's line range, and
				// SelectRange_NextDiff chooses between the two results.
				int leftLine = -1;
				int rightLine = -1;
				if (LeftDiffView != null && (opt & FindDiffOption.Left) != FindDiffOption.Invalid)
					leftLine = LeftDiff.RightInfo.GetNextDiffGroup(TextItem.CaretState.LineRange);
				if (RightDiffView != null && (opt & FindDiffOption.Right) != FindDiffOption.Invalid)
					rightLine = RightDiff.LeftInfo.GetNextDiffGroup(TextItem.CaretState.LineRange);
				return Cmd_Jump_Diff_Impl(leftLine, rightLine, SelectRange_NextDiff);
			}

			public bool Cmd_Jump_PrevDiff(FindDiffOption opt)
			{
				// Backward counterpart, with SelectRange_PrevDiff choosing the result.
				int leftLine = -1;
				int rightLine = -1;
				if (LeftDiffView != null && (opt & FindDiffOption.Left) != FindDiffOption.Invalid)
					leftLine = LeftDiff.RightInfo.GetPrevDiffGroup(TextItem.CaretState.LineRange);
				if (RightDiffView != null && (opt & FindDiffOption.Right) != FindDiffOption.Invalid)
					rightLine = RightDiff.LeftInfo.GetPrevDiffGroup(TextItem.CaretState.LineRange);
				return Cmd_Jump_Diff_Impl(leftLine, rightLine, SelectRange_PrevDiff);
			}

			public void UpdateResource()
			{
				// Only the caret position depends on the resource here.
				UpdateCaretPos();
			}

			// イベントハンドラ --------------------------------

			protected override void OnVisibleChanged(EventArgs e)
			{
				base.OnVisibleChanged(e);
			}

			protected override void OnPaint(PaintEventArgs pe)
			{
				// An empty clip rectangle needs no work.
				if (!ParentView.IsReady)
					return;
				if (pe.ClipRectangle.IsEmpty)
					return;

				LayoutPaintArgs param = new LayoutPaintArgs();
				param.Graphics = pe.Graphics;
				param.Rect = pe.ClipRectangle;
				param.TextXOrigin = -LeftPos;
				// Clip rows become view lines, with the end rounded up, so partly covered lines
				// are painted too.
				param.LineRange.Begin = pe.ClipRectangle.Top;
				param.LineRange.End = pe.ClipRectangle.Bottom;
				param.LineRange = ParentView.ViewPixelY_to_ViewLine(param.LineRange);

				PaintOut(pe, param.LineRange);

				// The layout draws a caret image only when the view has no focus; with focus the
				// real caret is shown.
				param.IsDrawCaret = !IsActive;
				param.SelectRange.Begin = TextLayout.LogicalToView(TextItem.CaretState.Range.Begin);
				param.SelectRange.End = TextLayout.LogicalToView(TextItem.CaretState.Range.End);
				// Clamped after PaintOut, which needs the unclamped range to find the area outside
				// the text.
				param.LineRange = ParentView.FixViewLine(param.LineRange);
				param.Top = ParentView.ViewLine_to_ViewPixelY(param.LineRange.Begin);

				TextLayout.Paint(param);
			}

			/// <summary>
			/// Nothing is erased first, which leaves OnPaint to draw the clip area itself.
			/// </summary>
			protected override void OnPaintBackground(PaintEventArgs pevent)
			{
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				if (!ParentView.IsReady)
					return;

				if (e.Button == MouseButtons.Left)
				{
					// Shift extends the current selection. A press in the line-number column
					// selects lines, anywhere else it places the caret.
					bool expandSelect = (ModifierKeys & Keys.Shift) == Keys.Shift;
					lineSelectMode = e.X < LineNumberWidth;
					if (lineSelectMode)
						SelectViewLine(ParentView.FixViewLine(ParentView.ViewPixelY_to_ViewLine(e.Y)), expandSelect);
					else
						MoveLogicalCaret(ViewPos_to_LogicalTextPos(e.Location), expandSelect);
				}
				// Activation comes after the selection change so the click's caret is the one
				// shown.
				ParentView.QuerySetActive();
				base.OnMouseDown(e);
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				if (!ParentView.IsReady)
					return;

				if (e.Button == MouseButtons.Left)
				{
					// Line selection continues only while the pointer stays in the number column;
					// otherwise the drag extends a character selection.
					if (e.X < LineNumberWidth && lineSelectMode)
						SelectViewLine(ParentView.ViewPixelY_to_ViewLine(e.Y), true);
					else
						MoveLogicalCaret(ViewPos_to_LogicalTextPos(e.Location), true);
				}
				base.OnMouseMove(e);
			}

			public void OnViewEnter()
			{
				// The form's activation events are hooked so the caret disappears when the window
				// is deactivated; OnViewLeave must remove them.
				SetCaretVisible(true);

				TopLevelForm.Activated += TopLevelFrom_OnActivated;
				TopLevelForm.Deactivate += TopLevelFrom_OnDectivate;
			}

			public void OnViewLeave()
			{
				SetCaretVisible(false);

				TopLevelForm.Activated -= TopLevelFrom_OnActivated;
				TopLevelForm.Deactivate -= TopLevelFrom_OnDectivate;
			}

			void TopLevelFrom_OnActivated(object sender, EventArgs args)
			{
				SetCaretVisible(true);
			}

			void TopLevelFrom_OnDectivate(object sender, EventArgs args)
			{
				SetCaretVisible(false);
			}

			/// <summary>
			/// Returns true when the key was handled; Ctrl switches to word or document moves and
			/// Shift extends the selection.
			/// </summary>
			public bool FilterEvent_KeyDown(KeyEventArgs e)
			{
				switch (e.KeyCode)
				{
					case Keys.Left: if(e.Control)MoveCaret_PrevWord(e.Shift);else MoveCaret_PrevChar(e.Shift); break;
					case Keys.Right: if (e.Control)MoveCaret_NextWord(e.Shift);else MoveCaret_NextChar(e.Shift); break;
					case Keys.Up: MoveCaret_Line(-1, e.Shift); break;
					case Keys.Down: MoveCaret_Line(1, e.Shift); break;
					case Keys.Home: if (e.Control)MoveCaret_Head(e.Shift);else MoveCaret_LineHead(e.Shift); break;
					case Keys.End: if (e.Control)MoveCaret_End(e.Shift);else MoveCaret_LineEnd(e.Shift); break;
					// The page scroll and the caret move use the same count, so the caret keeps
					// its screen row.
					case Keys.PageUp: ParentView.ScrollLine(-ViewLineCount, true); MoveCaret_Line(-ViewLineCount, e.Shift); break;
					case Keys.PageDown: ParentView.ScrollLine(ViewLineCount, true); MoveCaret_Line(ViewLineCount, e.Shift); break;
					default: return false;
				}
				return true;
			}

			void OnCaretStateChanged(CaretState oldCaret, CaretState newCaret)
			{
				// 位置更新
				UpdateCaretPos();
				// 表示更新
				InvalidateLogicalCaretModify(oldCaret, newCaret);
				// ビュー位置の同期
				if (ParentView.ParentView.SyncHScroll)
					Scroll_ToCaretX();
				// 自動同期モードに戻す
				ParentView.ParentView.AutoCaretSync = true;
			}

			// 描画部 ------------------------------------------

			void PaintOut(PaintEventArgs pe, IntRange range)
			{
				if (range.Begin < 0)
				{
					Rectangle rect = pe.ClipRectangle;
					rect.Height = ParentView.ViewLine_to_ViewPixelY(0) - rect.Top;
					pe.Graphics.FillRectangle(Resource.Out, rect);
				}
				if (range.End >= TextLayout.LineCount)
				{
					Rectangle rect = pe.ClipRectangle;
					rect.Y = ParentView.ViewLine_to_ViewPixelY(TextLayout.LineCount);
					rect.Height = pe.ClipRectangle.Bottom - rect.Top;
					pe.Graphics.FillRectangle(Resource.Out, rect);
				}
			}

			void InvalidateLogicalTextRenge(TextRangeEx range)
			{
				// A change within one view line invalidates only those characters; a change
				// spanning lines invalidates the whole lines, the end line included.
				TextRange viewRange;
				viewRange.Begin = TextLayout.LogicalToView(range.Begin);
				viewRange.End = TextLayout.LogicalToView(range.End);
				if (viewRange.Begin.Line == viewRange.End.Line)
				{
					InvalidateViewChars(viewRange.Begin.Line, viewRange.Begin.Column, viewRange.End.Column);
				}
				else
				{
					InvalidateViewLines(viewRange.Begin.Line, viewRange.End.Line + 1);
				}
			}

			void InvalidateLogicalCaretModify(CaretState oldCaret, CaretState newCaret)
			{
				// 非アクティブ時
				if (!IsActive)
				{
					// キャレットの描画領域無効化
					if (oldCaret.Range.IsEmpty)
						InvalidateLogicalCaretImage(oldCaret.CaretPos);
					if (newCaret.Range.IsEmpty)
						InvalidateLogicalCaretImage(newCaret.CaretPos);
				}
				// 変更差分の描画領域無効化
				TextRangeEx oldIvSel;
				TextRangeEx newIvSel;
				// Only the regions GetXOR returns for the old and new selection are invalidated,
				// not both selections whole.
				TextRangeEx.GetXOR(oldCaret.Range, newCaret.Range, out oldIvSel, out newIvSel);
				InvalidateLogicalTextRenge(oldIvSel);
				InvalidateLogicalTextRenge(newIvSel);
			}

			void InvalidateViewChars(int line, int xBegin, int xEnd)
			{
				// An empty column range needs no repaint.
				if (xBegin == xEnd)
					return;

				// 無効化領域
				xBegin = Math.Max(xBegin, 0);
				// Columns are clamped to the line before being turned into pixels.
				xEnd = Math.Min(xEnd, TextLayout.GetTextLength(line));
				IntRange xRange;
				xRange.Begin = xBegin;
				xRange.End = xEnd;
				using (Graphics g = CreateGraphics())
				{
					xRange = TextLayout.ViewToPixel(line, xRange, g);
				}

				Rectangle rect = new Rectangle(
					xRange.Begin, ParentView.ViewLine_to_ViewPixelY(line),
					xRange.Count, LineHeight
				);
				rect.X -= LeftPos;
				if (rect.X < 0)
				{
					rect.Width -= rect.X;
					rect.X = 0;
				}
				// Moves from text coordinates to client coordinates past the number column.
				rect.X += LineNumberWidth;
				Invalidate(rect);
			}

			void InvalidateViewLines(int begin, int end)
			{
				// Covers the text area only, from the number column to the right edge; end is
				// exclusive.
				Invalidate(Rectangle.FromLTRB(
					LineNumberWidth, ParentView.ViewLine_to_ViewPixelY(begin),
					ClientSize.Width, ParentView.ViewLine_to_ViewPixelY(end)
				));
			}

			void InvalidateLogicalCaretImage(TextPosEx caret)
			{
				TextPos viewCaret = TextLayout.LogicalToView(caret);

				Point viewPos;
				using (Graphics g = CreateGraphics())
				{
					viewPos = new Point(
						TextLayout.ViewToPixel(viewCaret, g) + LineNumberWidth - LeftPos,
						ParentView.ViewLine_to_ViewPixelY(viewCaret.Line)
					);
				}
				// One pixel wider than the caret so its whole image is redrawn.
				Invalidate(new Rectangle(viewPos.X, viewPos.Y, Resource.CaretWidth + 1, LineHeight));
			}

			// 処理 --------------------------------------------

			void MoveLogicalCaret(TextPosEx pos, bool expandSelect)
			{
				// Extending keeps the anchor at the selection end opposite the caret, while a
				// plain move collapses to a single point.
				CaretState caret = TextItem.CaretState;
				if (expandSelect)
				{
					if (caret.CaretIsBegin)
						caret = new CaretState(pos, caret.Range.End);
					else
						caret = new CaretState(pos, caret.Range.Begin);
				}
				else
				{
					caret = new CaretState(pos);
				}
				TextItem.CaretState = caret;
				// Any move other than a vertical one drops the remembered pixel column.
				savedCaretPos = -1;
			}

			void SelectViewLine(int line, bool expandSelect)
			{
				// Without an existing selection there is nothing to extend, so the chosen line
				// becomes the anchor.
				CaretState caret = TextItem.CaretState;
				// 新規選択の場合 or エクスパンドビット無効の場合、状態リセット
				if (caret.Range.IsEmpty)
					expandSelect = false;

				int lastLine;
				if (expandSelect)
				{
					// 確定領域側座標を元に算出
					TextPosEx caretPos;
					if (caret.CaretIsBegin)
						caretPos = caret.Range.End;
					else
						caretPos = caret.Range.Begin;
					lastLine = TextLayout.LogicalToView(caretPos).Line;
					if (caret.CaretIsBegin && caret.Range.End.Pos.Column == 0)
						--lastLine;
				}
				else
				{
					lastLine = line;
				}
				// Whole lines from the anchor to the chosen line are selected, ending at the next
				// line's start, and FixViewPos clamps that to the end of the last line. Anchor 5
				// dragged to 8 gives (5,0)–(9,0) with the caret at the end; dragged to 2 it gives
				// (2,0)–(6,0) with the caret at the start.
				if (lastLine <= line)
				{
					caret.Range.Begin = TextLayout.ViewToLogical(ParentView.FixViewPos(new TextPos(lastLine, 0)));
					caret.Range.End = TextLayout.ViewToLogical(ParentView.FixViewPos(new TextPos(line + 1, 0)));
					caret.CaretIsBegin = false;
				}
				else
				{
					caret.Range.Begin = TextLayout.ViewToLogical(ParentView.FixViewPos(new TextPos(line, 0)));
					caret.Range.End = TextLayout.ViewToLogical(ParentView.FixViewPos(new TextPos(lastLine + 1, 0)));
					caret.CaretIsBegin = true;
				}
				TextItem.CaretState = caret;
				savedCaretPos = -1;
			}

			/// <summary>
			/// Wraps to the next line start; at the very end nothing changes and the selection is
			/// kept.
			/// </summary>
			void MoveCaret_NextChar(bool expandSelect)
			{
				TextPos viewPos = TextLayout.LogicalToView(TextItem.CaretState.CaretPos);
				if (viewPos.Column < TextLayout.GetTextLength(viewPos.Line))
				{
					++viewPos.Column;
				}
				else if (viewPos.Line + 1 < TextLayout.LineCount)
				{
					viewPos.Column = 0;
					++viewPos.Line;
				}
				else
				{
					// 何も変化なしのため終了
					return;
				}

				MoveLogicalCaret(TextLayout.ViewToLogical(viewPos), expandSelect);
			}

			/// <summary>
			/// At (0, 0) the position is unchanged but MoveLogicalCaret still runs, so without
			/// Shift a selection collapses.
			/// </summary>
			void MoveCaret_PrevChar(bool expandSelect)
			{
				TextPos viewPos = TextLayout.LogicalToView(TextItem.CaretState.CaretPos);
				if (viewPos.Column > 0)
				{
					--viewPos.Column;
				}
				else if (viewPos.Line > 0)
				{
					--viewPos.Line;
					viewPos.Column = TextLayout.GetTextLength(viewPos.Line);
				}
				MoveLogicalCaret(TextLayout.ViewToLogical(viewPos), expandSelect);
			}

			/// <summary>
			/// Skips one run of a single CharType; from column 0 of "foo+bar" the caret lands on 3.
			/// At the end of a line it wraps like NextChar.
			/// </summary>
			void MoveCaret_NextWord(bool expandSelect)
			{
				TextPos viewPos = TextLayout.LogicalToView(TextItem.CaretState.CaretPos);
				string l = TextLayout.GetText(viewPos.Line);
				if (viewPos.Column == l.Length)
				{
					MoveCaret_NextChar(expandSelect);
					return;
				}
				CharType type = GetCharType(l[viewPos.Column]);
				viewPos.Column++;
				while (viewPos.Column < l.Length)
				{
					if (type != GetCharType(l[viewPos.Column]))
						break;
					viewPos.Column++;
				}

				MoveLogicalCaret(TextLayout.ViewToLogical(viewPos), expandSelect);
			}

			/// <summary>
			/// Steps back over the run before the caret; from the end of "foo bar" the caret lands
			/// on 4, the start of "bar".
			/// </summary>
			void MoveCaret_PrevWord(bool expandSelect)
			{
				TextPos viewPos = TextLayout.LogicalToView(TextItem.CaretState.CaretPos);
				if (viewPos.Column == 0)
				{
					MoveCaret_PrevChar(expandSelect);
					return;
				}
				string l = TextLayout.GetText(viewPos.Line);
				viewPos.Column--;
				CharType type = GetCharType(l[viewPos.Column]);
				viewPos.Column--;
				while (viewPos.Column >= 0)
				{
					if (type != GetCharType(l[viewPos.Column]))
						break;
					viewPos.Column--;
				}
				viewPos.Column++;

				MoveLogicalCaret(TextLayout.ViewToLogical(viewPos), expandSelect);
			}

			void MoveCaret_LineHead(bool expandSelect)
			{
				TextPos viewPos = TextLayout.LogicalToView(TextItem.CaretState.CaretPos);
				viewPos.Column = 0;

				// Moves to the start of the view line, not of the logical line.
				MoveLogicalCaret(TextLayout.ViewToLogical(viewPos), expandSelect);
			}

			void MoveCaret_LineEnd(bool expandSelect)
			{
				TextPos viewPos = TextLayout.LogicalToView(TextItem.CaretState.CaretPos);
				viewPos.Column = TextLayout.GetTextLength(viewPos.Line);

				MoveLogicalCaret(TextLayout.ViewToLogical(viewPos), expandSelect);
			}

			/// <summary>
			/// Works in logical coordinates directly; End uses the last line of TextItem.Text
			/// rather than the layout.
			/// </summary>
			void MoveCaret_Head(bool expandSelect)
			{
				MoveLogicalCaret(new TextPosEx(0, 0, 0), expandSelect);
			}

			void MoveCaret_End(bool expandSelect)
			{
				int endLine = TextItem.Text.Length - 1;
				MoveLogicalCaret(new TextPosEx(endLine, TextItem.Text[endLine].Length, 0), expandSelect);
			}

			void MoveCaret_Line(int move, bool expandSelect)
			{
				TextPos viewPos = TextLayout.LogicalToView(TextItem.CaretState.CaretPos);
				using (Graphics g = CreateGraphics())
				{
					// The first vertical move fixes the pixel column, and later moves target it
					// even across shorter lines.
					if (savedCaretPos == -1)
						savedCaretPos = TextLayout.ViewToPixel(viewPos, g);
					viewPos.Line += move;
					if (viewPos.Line >= TextLayout.LineCount)
					{
						viewPos.Line = TextLayout.LineCount - 1;
					}
					if (viewPos.Line < 0)
					{
						viewPos.Line = 0;
					}
					viewPos.Column = TextLayout.PixelToView(viewPos.Line, savedCaretPos, g);
				}
				// MoveLogicalCaret clears savedCaretPos, so it is saved and restored around that
				// call.
				int lastCaretPos = savedCaretPos;

				MoveLogicalCaret(TextLayout.ViewToLogical(viewPos), expandSelect);
				savedCaretPos = lastCaretPos;
			}

			void UpdateCaretPos()
			{
				// Only a focused view has a caret to position.
				if (!IsActive)
					return;

				TextPos viewCaret = TextLayout.LogicalToView(TextItem.CaretState.CaretPos);
				int x;
				using (Graphics g = CreateGraphics())
				{
					x = TextLayout.ViewToPixel(viewCaret, g) - LeftPos;
				}
				// A caret scrolled off the left edge is parked fully out of sight at -CaretWidth
				// rather than over the number column.
				if (x < 0)
				{
					x = -Resource.CaretWidth;
				}
				else
				{
					x += LineNumberWidth;
				}
				Caret.SetPos(new Point(x, ParentView.ViewLine_to_ViewPixelY(viewCaret.Line)));
			}

			void SetCaretVisible(bool value)
			{
				// Repeated calls with the same value do nothing.
				if (caretVisible == value)
					return;
				if (value)
				{
					// The caret is not shown until text and layout are ready or while another form
					// is active; caretVisible stays false, so a later activation tries again.
					if (!TextItem.IsReady || !TextItem.Layout.IsReady)
						return;
					Form activeForm = Form.ActiveForm;
					if (this.TopLevelForm != activeForm && activeForm != null)
					{
						return;
					}

					Caret.Create(this, Resource.CaretWidth, LineHeight);
					UpdateCaretPos();
					Caret.Show(this);
					InvalidateLogicalCaretImage(TextItem.CaretState.CaretPos);
				}
				else
				{
					Caret.Hide(this);
					Caret.Destory();
					InvalidateLogicalCaretImage(TextItem.CaretState.CaretPos);
				}
				caretVisible = value;
			}

			private TextPosEx ViewPos_to_LogicalTextPos(Point pos)
			{
				TextPos viewPos = new TextPos();
				viewPos.Line = ParentView.ViewPixelY_to_ViewLine(pos.Y);
				// Clamped to a line that exists, because the column lookup needs real text.
				viewPos.Line = ParentView.FixViewLineEx(viewPos.Line);
				using (Graphics g = CreateGraphics())
				{
					// Client x becomes a text pixel by removing the number column and adding the
					// horizontal scroll.
					viewPos.Column = TextLayout.PixelToView(viewPos.Line, pos.X - LineNumberWidth + LeftPos, g);
				}
				return TextLayout.ViewToLogical(viewPos);
			}

			// 公開メソッド

			public void Scroll_ToCaret()
			{
				// The caret is whichever end of the selection CaretIsBegin names.
				TextRange viewSel;
				viewSel.Begin = TextLayout.LogicalToView(TextItem.CaretState.Range.Begin);
				viewSel.End = TextLayout.LogicalToView(TextItem.CaretState.Range.End);
				TextPos viewCaret;
				if (TextItem.CaretState.CaretIsBegin)
					viewCaret = viewSel.Begin;
				else
					viewCaret = viewSel.End;

				int viewLineCount = ViewLineCount;
				int viewHLength = ClientSize.Width - LineNumberWidth;

				int topLine = TopLine;
				int leftPos = LeftPos;
				if (viewCaret.Line < topLine)
					topLine = Math.Max(viewSel.Begin.Line, viewCaret.Line - viewLineCount + 1);
				if (viewCaret.Line >= topLine + viewLineCount)
					topLine = viewCaret.Line - viewLineCount + 1;
				int x;
				using (Graphics g = CreateGraphics())
				{
					x = TextLayout.ViewToPixel(viewCaret, g);
				}
				// Off-screen horizontally, the view jumps at least half a page and puts the caret
				// at one third (left) or two thirds (right). With a 600-pixel page, leftPos 1000
				// and x 700, the new left is min(700, 500) = 500.
				if (x < leftPos)
					leftPos = Math.Min(leftPos - viewHLength / 2, x - viewHLength / 3);
				if (leftPos + viewHLength < x)
					leftPos = Math.Max(leftPos + viewHLength / 2, x - (viewHLength * 2) / 3);
				if (leftPos < 0)
					leftPos = 0;
				SetViewPos(topLine, leftPos);
				ParentView.ParentView.AutoCaretSync = true;
			}

			public void Scroll_ToCaretX()
			{
				// Same horizontal rule as Scroll_ToCaret, with the vertical position and
				// AutoCaretSync left untouched.
				TextRange viewSel;
				viewSel.Begin = TextLayout.LogicalToView(TextItem.CaretState.Range.Begin);
				viewSel.End = TextLayout.LogicalToView(TextItem.CaretState.Range.End);
				TextPos viewCaret;
				if (TextItem.CaretState.CaretIsBegin)
					viewCaret = viewSel.Begin;
				else
					viewCaret = viewSel.End;

				int viewHLength = ClientSize.Width - LineNumberWidth;

				int leftPos = LeftPos;
				int x;
				using (Graphics g = CreateGraphics())
				{
					x = TextLayout.ViewToPixel(viewCaret, g);
				}
				if (x < leftPos)
					leftPos = Math.Min(leftPos - viewHLength / 2, x - viewHLength / 3);
				if (leftPos + viewHLength < x)
					leftPos = Math.Max(leftPos + viewHLength / 2, x - (viewHLength * 2) / 3);
				if (leftPos < 0)
					leftPos = 0;

				SetViewPos(TopLine, leftPos);
			}

			public void Scroll_ToCaretCenter()
			{
				TextRange viewSel;
				viewSel.Begin = TextLayout.LogicalToView(TextItem.CaretState.Range.Begin);
				viewSel.End = TextLayout.LogicalToView(TextItem.CaretState.Range.End);
				TextPos viewCaret;
				if (TextItem.CaretState.CaretIsBegin)
					viewCaret = viewSel.Begin;
				else
					viewCaret = viewSel.End;

				int viewLineCount = ViewLineCount;
				int viewHLength = ClientSize.Width - LineNumberWidth;

				int topLine = viewSel.Begin.Line - viewLineCount / 2;
				int leftPos = LeftPos;

				if (topLine + viewLineCount > TextLayout.LineCount)
					topLine = TextLayout.LineCount - viewLineCount;
				if (topLine < 0)
					topLine = 0;
				int x;
				using (Graphics g = CreateGraphics())
				{
					x = TextLayout.ViewToPixel(viewCaret, g);
				}
				if (leftPos + viewHLength < x)
					leftPos = Math.Max(leftPos + viewHLength / 2, x - (viewHLength * 2) / 3);
				if (leftPos < 0)
					leftPos = 0;

				SetViewPos(topLine, leftPos);
				ParentView.ParentView.AutoCaretSync = true;
			}

			// 静的処理 ----------------------------------------

			public enum CharType
			{
				/// <summary>
				/// A word for Ctrl+Left/Right is a maximal run of one class.
				/// </summary>
				LetterOrDigit = 0, Symbol, Space, Other,
			}

			public static CharType GetCharType(char ch)
			{
				// The checks run in order; punctuation such as '.' or '_' is not a symbol to
				// char.IsSymbol and falls to Other.
				if (char.IsLetterOrDigit(ch))
					return CharType.LetterOrDigit;
				else if (char.IsSymbol(ch))
					return CharType.Symbol;
				else if (char.IsWhiteSpace(ch))
					return CharType.Space;
				else
					return CharType.Other;
			}

			// ビュー差分処理

			delegate IntRange SelectRangeMethod(IntRange left, IntRange right);
			IntRange SelectRange_NextDiff(IntRange left, IntRange right)
			{
				// The range starting earlier wins, and a tie goes to the one ending first: (10,12)
				// beats (10,15).
				if (left.Begin < right.Begin
					|| (left.Begin == right.Begin && left.End < right.End))
					return left;
				else
					return right;
			}

			IntRange SelectRange_PrevDiff(IntRange left, IntRange right)
			{
				// The range ending later wins, and a tie goes to the one starting later.
				if (left.End > right.End
					|| (left.End == right.End && left.Begin > right.Begin))
					return left;
				else
					return right;
			}
		}

		#endregion

		/// <summary>
		/// Bit flags: Both is Left | Right, and each side is tested by masking against Invalid (0).
		/// </summary>
		public enum FindDiffOption
		{
			Invalid = 0,
			Left = 1,
			Right = 2,
			Both = 3,
		}
	}
}
