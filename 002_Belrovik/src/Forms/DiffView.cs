/*
 * Draws the band between two TextView panes that shows how the lines of a TextDiff match, and
 * moves caret and scroll positions from one pane to the other. Set binds both panes and the diff,
 * gives each pane a back-reference to this view and subscribes to the diff's ReadyDiffEvent. That
 * event is queued with BeginInvoke; when it runs, this view and both panes are repainted and
 * Ready_Event is raised. Painting fills a title strip of baseY pixels, then either a plain
 * background or the diff groups visible in either pane. The Sync methods map a position across the
 * diff, aligning by diff group or by caret line depending on the parent MainView's mode.
 */
namespace Belrovik.Forms
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using Belrovik.Config;
	using SeldaDor;
	using SeldaDor.Diff;
	using SeldaDor.Text;

	//--------------------------------------------------------------------

	public class DiffView : System.Windows.Forms.Control
	{
		/// <summary>
		/// Handler type for Ready_Event; it receives the view whose diff and panes are ready.
		/// </summary>
		public delegate void Ready_EventHandler( DiffView view );

		//--------------------------------------------------------------------

		public class ViewDrawResource
		{
			public Brush Bk_Ready;	// 準備完了
			public Brush Bk_Same;	// 同じ
			public Brush Bk_Diff;	// 違う
			public Brush Bk_Out;	// 比較対象がない

			public ViewDrawResource()
			{
			}

			/// <summary>
			/// Copies only the four brush references, so the clone and the original share the same
			/// Brush objects.
			/// </summary>
			public ViewDrawResource Clone()
			{
				ViewDrawResource cloned = new ViewDrawResource();

				cloned.Bk_Ready = this.Bk_Ready;
				cloned.Bk_Same = this.Bk_Same;
				cloned.Bk_Diff = this.Bk_Diff;
				cloned.Bk_Out = this.Bk_Out;

				return cloned;
			}
		}

		//--------------------------------------------------------------------

		private Ready_EventHandler readyHandler;
		/// <summary>
		/// While this is null, OnPaint draws nothing, not even the title strip.
		/// </summary>
		private ViewDrawResource drawResource;

		/// <summary>
		/// Assigned together with right and diff in Set; Release clears diff but keeps the last
		/// panes.
		/// </summary>
		private TextView left;
		private TextView right;
		private TextDiff diff;
		/// <summary>
		/// Last client size seen by DiffView_Resize, used to detect width changes.
		/// </summary>
		private Size oldSize;
		/// <summary>
		/// Height of the title strip. Pane pixel rows are shifted down by this amount to get rows
		/// in this control.
		/// </summary>
		private int baseY;

		//--------------------------------------------------------------------

		public DiffView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The parent must be a MainView, because ParentView casts to it and the Sync methods read
		/// its SyncVScrollMode.
		/// </summary>
		public DiffView( MainView parent ) : this()
		{
			this.Parent = parent;
		}

		//--------------------------------------------------------------------

		public TextDiff Diff
		{
			get
			{
				return this.diff;
			}
		}

		//--------------------------------------------------------------------

		public ViewDrawResource DrawResource
		{
			get
			{
				return this.drawResource;
			}
			set
			{
				this.drawResource = value;
				this.Invalidate();
			}
		}

		//--------------------------------------------------------------------

		public TextView LeftTextView
		{
			get
			{
				return this.left;
			}
		}

		//--------------------------------------------------------------------

		public TextView RightTextView
		{
			get
			{
				return this.right;
			}
		}

		//--------------------------------------------------------------------

		public bool IsReady
		{
			get
			{
				// diff is checked first, so left and right are only read once Set has assigned all
				// three.
				return (this.diff != null &&
						this.diff.IsReady &&
						this.left.IsReady &&
						this.right.IsReady);
			}
		}

		//--------------------------------------------------------------------

		/// <summary>親のコントロールを取得する</summary>
		public MainView ParentView
		{
			get
			{
				// Throws InvalidCastException if the parent is some other control; a null parent
				// gives null.
				return (MainView)Parent;
			}
		}

		//--------------------------------------------------------------------

		public void Set( TextView left, TextView right, TextDiff diff )
		{
			// Detaches any previous diff first, so its ready event no longer repaints this view.
			Release();

			this.left = left;
			this.right = right;
			this.diff = diff;

			// This view lies to the right of the left pane and to the left of the right pane.
			right.LeftDiffView = this;
			left.RightDiffView = this;

			diff.ReadyDiffEvent += new EventHandler( OnReadyDiff );

			// A diff that is already ready is reported at once, synchronously on the caller's
			// thread, rather than through ReadyDiffEvent.
			if( diff.IsReady && readyHandler != null )
			{
				readyHandler( this );
			}

			Invalidate();
		}

		//--------------------------------------------------------------------

		public void Release()
		{
			if( this.diff != null )
			{
				// A new delegate for the same instance and method compares equal, so this removes
				// the one added in Set.
				this.diff.ReadyDiffEvent -= new EventHandler( OnReadyDiff );
				this.diff = null;
				this.left.RightDiffView = null;
				this.right.LeftDiffView = null;
			}
		}

		//--------------------------------------------------------------------

		public event Ready_EventHandler Ready_Event
		{
			// Synchronized locks on this instance, so concurrent add and remove calls do not lose
			// updates to readyHandler.
			[ MethodImpl( MethodImplOptions.Synchronized ) ]
			add
			{
				readyHandler += value;
			}

			[ MethodImpl( MethodImplOptions.Synchronized ) ]
			remove
			{
				readyHandler -= value;
			}
		}

		//--------------------------------------------------------------------

		protected override void OnPaintBackground( PaintEventArgs pevent )
		{
			// なし
		}

		//--------------------------------------------------------------------

		/// <summary>
		/// Draws the band linking the two panes: the title strip above baseY, then each group's
		/// matching and differing parts joined between their lines on either side.
		/// </summary>
		protected override void OnPaint( PaintEventArgs pe )
		{
			Graphics g = pe.Graphics;
			// Because OnPaintBackground draws nothing, the control stays unpainted in this case.
			if( this.drawResource == null ) return;

			Rectangle titleRect = new Rectangle( 0, 0, this.ClientSize.Width, this.baseY );
			g.FillRectangle( SystemBrushes.Control, titleRect );

			// The height is clamped at zero, so a baseY taller than the control gives an empty
			// rectangle instead of a negative height.
			Rectangle rect = new Rectangle( 0, this.baseY, this.ClientSize.Width, Math.Max( 0, this.ClientSize.Height - this.baseY ) );
			if( !this.IsReady )
			{
				// With no diff set the band shows Bk_Out; with a diff whose result or panes are
				// not ready it shows Bk_Ready.
				g.FillRectangle( this.diff == null ? this.drawResource.Bk_Out : this.drawResource.Bk_Ready, rect );
				return;
			}

			// Only the groups that touch the visible lines of either pane are drawn.
			IntRange pixelRange = new IntRange( rect.Top, rect.Bottom );
			// Visible rows become logical line ranges in each pane, then diff group indices. With
			// baseY 20 and height 300, rows 20..300 become pane rows 0..280.
			IntRange leftGroups = this.diff.LeftInfo.ToGroup( this.ViewPixelY_to_LeftLogicalLine( pixelRange ) );
			IntRange rightGroups = this.diff.RightInfo.ToGroup( this.ViewPixelY_to_RightLogicalLine( pixelRange ) );

			TextDiff.DrawArgs args = new TextDiff.DrawArgs();
			args.Graphics = g;
			// Takes the union of both group ranges, clamped to 0..line.Count, so a group visible
			// on only one side is still drawn.
			args.Range.Begin = Math.Max( 0, Math.Min( leftGroups.Begin, rightGroups.Begin ) );
			args.Range.End = Math.Min( this.diff.line.Count, Math.Max( leftGroups.End, rightGroups.End ) );
			args.Brush_Out = this.drawResource.Bk_Out;
			args.Brush_Same = this.drawResource.Bk_Same;
			args.Brush_Diff = this.drawResource.Bk_Diff;
			// These converters add baseY back, so the diff draws in this control's coordinates.
			args.LeftLine_To_PixelY = new TextDiff.Line_To_PixelY( this.LeftLogicalLine_to_ViewPixelY );
			args.RightLine_To_PixelY = new TextDiff.Line_To_PixelY( this.RightLogicalLine_to_ViewPixelY );
			args.Rect = rect;

			// The saved clip is restored at the end, so intersecting it with rect does not affect
			// later drawing with this Graphics.
			Region clip = g.Clip;
			g.SetClip( rect, System.Drawing.Drawing2D.CombineMode.Intersect );
			// Bk_Out is filled first, and groups are drawn over it; any part they leave uncovered
			// shows Bk_Out.
			g.FillRectangle( this.drawResource.Bk_Out, rect );
			if( args.Range.Begin < args.Range.End )
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				this.diff.Draw( args );
			}
			g.Clip = clip;
		}

		//--------------------------------------------------------------------

		public void SyncLeftToRight( TextPosEx pos , bool allowUp, bool allowDown )
		{
			if( !this.IsReady ) return;

			// The left pane's pixel row is read before pos.Pos is replaced, so the mapped line
			// appears at the same height in the right pane.
			int viewPixelY = this.left.LogicalLine_to_ViewPixelY( pos );

			pos.Pos = diff.LeftToRight( pos.Pos );
			right.SetLogicalLinePos( viewPixelY, pos , allowUp, allowDown );
			right.SyncScroll_Right( pos , allowUp, allowDown );
		}

		//--------------------------------------------------------------------

		public void SyncLeftToRight( bool allowUp, bool allowDown )
		{
			if( !this.IsReady ) return;

			TextPosEx logicalPos = this.left.LogicalCaretPos;
			// In DiffGroup mode, the first positions of the caret's group are placed at the same
			// height in both panes, ignoring where the caret is inside the group.
			if( this.ParentView.SyncVScrollMode == SyncVScrollMode.DiffGroup )
			{
				DiffResult.ItemType item = diff.line[ diff.LeftInfo.ToGroup( logicalPos.Line ) ];
				right.SetLogicalLinePos( left.LogicalLine_to_ViewPixelY( item.leftPos ), new TextPosEx( item.rightPos,0,0 ), allowUp, allowDown );
			}
			else
			{
				// Otherwise the caret position is mapped through LeftToRight, keeping Ext, and
				// aligned to the pixel row of the left caret's view line.
				TextPosEx rightPos = new TextPosEx();
				rightPos.Pos = diff.LeftToRight( logicalPos.Pos );
				rightPos.Ext = logicalPos.Ext;
				right.SetLogicalLinePos( left.ViewLine_to_ViewPixelY( left.ViewCaretPos.Line ), rightPos, allowUp, allowDown );
			}
			// Scrolling is synced after the line position is set.
			right.SyncScroll_Right( allowUp, allowDown );
		}

		//--------------------------------------------------------------------

		public void SyncRightToLeft( TextPosEx pos, bool allowUp, bool allowDown )
		{
			if( !this.IsReady ) return;

			// Same steps as SyncLeftToRight with the panes swapped, ending with SyncScroll_Left.
			int viewPixelY = this.right.LogicalLine_to_ViewPixelY( pos );

			pos.Pos = diff.RightToLeft( pos.Pos );
			left.SetLogicalLinePos( viewPixelY, pos , allowUp, allowDown );
			left.SyncScroll_Left( pos , allowUp, allowDown );
		}

		//--------------------------------------------------------------------

		public void SyncRightToLeft( bool allowUp, bool allowDown )
		{
			if( !this.IsReady ) return;

			TextPosEx logicalPos = this.right.LogicalCaretPos;
			// DiffGroup mode mirrors the left-to-right case, using the group that holds the right
			// caret's line.
			if( this.ParentView.SyncVScrollMode == SyncVScrollMode.DiffGroup )
			{
				DiffResult.ItemType item = diff.line[ diff.RightInfo.ToGroup( logicalPos.Line ) ];
				left.SetLogicalLinePos( right.LogicalLine_to_ViewPixelY( item.rightPos ), new TextPosEx( item.leftPos,0,0 ), allowUp, allowDown );
			}
			else
			{
				TextPosEx leftPos = new TextPosEx();
				leftPos.Pos = diff.RightToLeft( logicalPos.Pos );
				leftPos.Ext = logicalPos.Ext;
				left.SetLogicalLinePos( right.ViewLine_to_ViewPixelY( right.ViewCaretPos.Line ), leftPos, allowUp, allowDown );
			}
			left.SyncScroll_Left( allowUp, allowDown );
		}

		//--------------------------------------------------------------------

		private void DiffView_Resize( object sender, EventArgs e )
		{
			// A change in height alone does not invalidate here.
			if( this.oldSize.Width != this.ClientSize.Width )
			{
				this.Invalidate();
			}
			// Updated on every resize, so the next check compares against the latest size.
			this.oldSize = this.ClientSize;
		}

		//--------------------------------------------------------------------

		private void InitializeComponent()
		{
			this.Visible = false;

			Resize += new EventHandler( DiffView_Resize );
		}

		//--------------------------------------------------------------------

		private void OnReadyDiff( object sender, EventArgs args )
		{
			// Queues the work on the thread that owns this control's handle, so repainting and
			// Ready_Event handlers run there; the handle must already exist.
			BeginInvoke( new NoParamMethod( this.OnReadyDiff_Impl ) );
		}

		//--------------------------------------------------------------------

		private void OnReadyDiff_Impl()
		{
			// Repaints before handlers run, so the panes show the diff by the time Ready_Event
			// fires.
			this.RefreshAll();

			if( readyHandler != null )
			{
				readyHandler( this );
			}
		}

		//--------------------------------------------------------------------

		private void RefreshAll()
		{
			this.Invalidate();
			// Both panes are invalidated because what they display depends on the diff result.
			this.left.Invalidate();
			this.right.Invalidate();
		}

		//--------------------------------------------------------------------

		private int LeftLogicalLine_to_ViewPixelY( int line )
		{
			// Converts a pane's pixel row to a row in this control by adding the title strip
			// height.
			return left.LogicalLine_to_ViewPixelY( line ) + this.baseY ;
		}

		//--------------------------------------------------------------------

		private int RightLogicalLine_to_ViewPixelY( int line )
		{
			return right.LogicalLine_to_ViewPixelY( line ) + this.baseY ;
		}

		//--------------------------------------------------------------------

		private IntRange ViewPixelY_to_LeftLogicalLine( IntRange range )
		{
			// The inverse of LeftLogicalLine_to_ViewPixelY: rows in this control, minus baseY,
			// become pane rows, then logical lines.
			range.Begin = range.Begin - this.baseY;
			range.End = range.End - this.baseY;
			range = left.ViewPixelY_to_LogicalLine( range );
			return range;
		}

		//--------------------------------------------------------------------

		private IntRange ViewPixelY_to_RightLogicalLine( IntRange range )
		{
			range.Begin = range.Begin - this.baseY;
			range.End = range.End - this.baseY;
			range = right.ViewPixelY_to_LogicalLine( range );
			return range;
		}

		//--------------------------------------------------------------------

		public int BaseY
		{
			set
			{
				// Repaints only on an actual change.
				if( this.baseY != value )
				{
					this.baseY = value;
					this.Invalidate();
				}
			}
		}

		//--------------------------------------------------------------------

		[ Conditional( "DEBUG" ) ]
		public void AssertValid()
		{
			// Checks run only when the view is ready. The Conditional attribute removes calls to
			// this method from builds without DEBUG.
			if( this.IsReady )
			{
				AssertValid_DiffTextItem();
			}
		}

		//--------------------------------------------------------------------

		[ Conditional( "DEBUG" ) ]
		private void AssertValid_DiffTextItem()
		{
		}
	}
}
