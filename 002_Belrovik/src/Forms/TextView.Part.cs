using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SeldaDor;
using SeldaDor.Text;
using SeldaDor.TextLayout;
using SeldaDor.Diff;

namespace Belrovik.Forms
{
	public partial class TextView
	{
		/// <summary>
		/// Draws the whole text, without caret or selection, into rect of g (used for the image
		/// export).
		/// </summary>
		public void PaintTo(Graphics g, Rectangle rect)
		{
			if (!IsReady)
				return;

			GraphicsState state = g.Save();
			try
			{
				g.TranslateTransform(rect.X, rect.Y);

				LayoutPaintArgs param = new LayoutPaintArgs();
				param.Graphics = g;
				param.Rect = new Rectangle(0, 0, rect.Width, rect.Height);
				param.TextXOrigin = 0;
				param.LineRange = new IntRange(0, TextLayout.LineCount);
				param.Top = 0;
				param.SelectRange = TextRange.Empty;
				param.IsDrawCaret = false;
				TextLayout.Paint(param);
			}
			finally
			{
				g.Restore(state);
			}
		}

		private partial class ClientControl
		{
			public bool Cmd_Jump_NextDiffChars(FindDiffOption opt)
			{
				TextRange current = TextItem.CaretState.Range.Range;
				TextRange left = TextRange.Null;
				TextRange right = TextRange.Null;
				if (LeftDiffView != null && (opt & FindDiffOption.Left) != FindDiffOption.Invalid)
					left = LeftDiff.RightInfo.GetNextDiffChars(current);
				if (RightDiffView != null && (opt & FindDiffOption.Right) != FindDiffOption.Invalid)
					right = RightDiff.LeftInfo.GetNextDiffChars(current);
				// The difference that comes first wins.
				if (left.IsNull || (!right.IsNull && right < left))
					left = right;
				return Cmd_Jump_DiffChars_Impl(left);
			}

			public bool Cmd_Jump_PrevDiffChars(FindDiffOption opt)
			{
				TextRange current = TextItem.CaretState.Range.Range;
				TextRange left = TextRange.Null;
				TextRange right = TextRange.Null;
				if (LeftDiffView != null && (opt & FindDiffOption.Left) != FindDiffOption.Invalid)
					left = LeftDiff.RightInfo.GetPrevDiffChars(current);
				if (RightDiffView != null && (opt & FindDiffOption.Right) != FindDiffOption.Invalid)
					right = RightDiff.LeftInfo.GetPrevDiffChars(current);
				// The difference that ends last wins.
				if (left.IsNull || (!right.IsNull && right.EndBegin_CompareTo(left) > 0))
					left = right;
				return Cmd_Jump_DiffChars_Impl(left);
			}

			bool Cmd_Jump_DiffChars_Impl(TextRange range)
			{
				if (range.IsNull)
					return false;
				SelectAndShow(TextItem.FixTextPos(TextPosEx.Make(range.Begin)), TextItem.FixTextPos(TextPosEx.Make(range.End)));
				return true;
			}

			/// <summary>
			/// leftGroup and rightGroup are groups of the left and right diff (-1: none). The
			/// differing lines of the chosen group are selected.
			/// </summary>
			bool Cmd_Jump_Diff_Impl(int leftGroup, int rightGroup, SelectRangeMethod selectRange)
			{
				if (leftGroup == -1 && rightGroup == -1)
					return false;

				IntRange range;
				IntRange leftRange = new IntRange();
				IntRange rightRange = new IntRange();
				if (leftGroup != -1)
					leftRange = new IntRange(LeftDiff.RightInfo.ToDiffLine(leftGroup), LeftDiff.RightInfo.ToLine(leftGroup + 1));
				if (rightGroup != -1)
					rightRange = new IntRange(RightDiff.LeftInfo.ToDiffLine(rightGroup), RightDiff.LeftInfo.ToLine(rightGroup + 1));

				if (leftGroup == -1)
					range = rightRange;
				else if (rightGroup == -1)
					range = leftRange;
				else
					range = selectRange(leftRange, rightRange);

				SelectAndShow(TextItem.FixTextPos(new TextPosEx(range.Begin, 0, 0)), TextItem.FixTextPos(new TextPosEx(range.End, 0, 0)));
				return true;
			}

			/// <summary>
			/// Selects begin..end with the caret at begin; when that is not on screen, the view is
			/// centred on it and the neighbours follow.
			/// </summary>
			void SelectAndShow(TextPosEx begin, TextPosEx end)
			{
				IntRange view = ParentView.ViewRange;
				bool visible = view.Begin <= begin.Line && end.Line <= view.End;

				TextItem.CaretState = new CaretState(begin, end);
				savedCaretPos = -1;

				if (!visible)
				{
					Scroll_ToCaretCenter();
					ParentView.SyncScroll_Left(true, true);
					ParentView.SyncScroll_Right(true, true);
				}
			}
		}
	}
}
