/*
 * Lays out text line for line without wrapping, so view and logical positions map one to one.
 * SetResource stores the drawing resource and remeasures every line only when the font or tab size
 * changed. It then sets the layout width and gutter width and raises UpdatePaint. Measure builds
 * the StringFormat used by all measuring calls and fills each line's pixel width from its block
 * position list. LeftDiff and RightDiff hold the diffs with the neighbouring texts; changing
 * either clears the cached per-line types, which GetLineTypeList rebuilds and GetLineDiffData
 * groups into runs. SetResource must run before any measuring, because resource and format are set
 * there.
 */
using System;
using System.Drawing;
using SeldaDor.Text;
using SeldaDor.Utility;
using DiffType = SeldaDor.Diff.DiffType;
using TextDiff = SeldaDor.Diff.TextDiff;

namespace SeldaDor.TextLayout
{
	/// <summary>
	/// 折り返さないレイアウト。ビューの行・文字位置は論理行・文字位置と同じで、
	/// タブは TabSize 個分の空白の幅ごとの位置まで進む。
	/// </summary>
	public class NonReturnLayout : LayoutBase, Layout
	{
		public NonReturnLayout(TextItem text)
		{
			// Only the line array is kept, and its length is the line count used throughout.
			this.text = text.Text;
		}

		public event NoParamMethod UpdatePaint;

		public void SetResource(LayoutDrawResource resource, Graphics g)
		{
			// 同じフォントとタブ幅なら測り直さない
			bool isSameMeasure = this.resource != null && this.resource.TabSize == resource.TabSize
				&& FontInfo.Font_to_FontInfo(this.resource.Font) == FontInfo.Font_to_FontInfo(resource.Font);
			// The new resource is stored before Measure, which reads its font and tab size.
			this.resource = resource;
			if (!isSameMeasure)
			{
				Measure(g);
			}
			// The width leaves room for the caret past the longest line.
			width = maxTextWidth + resource.CaretWidth;

			lineNumberWidth = 0;
			if (resource.LineNumber_Visible)
			{
				// The widest number is measured as zeros with as many digits as the line count:
				// 1234 lines measure "0000".
				string maxNumber = new string('0', text.Length.ToString().Length);
				// The extra 1 is the border line drawn at the gutter's right edge.
				lineNumberWidth = resource.LineNumber_PaddingLeft + resource.LineNumber_PaddingRight + 1
					+ (int)Math.Ceiling(LongStringUtility.MeasureWidth(g, maxNumber, resource.Font, format));
			}
			SendEvent_UpdatePaint();
		}

		private void Measure(Graphics g)
		{
			// Trailing spaces are measured so that a run ending in spaces keeps its full width
			// when block widths are added up.
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			float spaceWidth = LongStringUtility.MeasureWidth(g, " ", resource.Font, format);
			// The single tab stop is TabSize space widths, at least one, and LongStringUtility
			// reads this first stop as its tab width.
			format.SetTabStops(0, new float[] { spaceWidth * Math.Max(1, resource.TabSize) });
			this.format = format;

			// The cached block lists and underline data were measured with the old font, so they
			// are cleared.
			textBlockPosListList = null;
			underLineData = null;
			textWidthList = new int[text.Length];
			maxTextWidth = 0;
			for (int line = 0; line < text.Length; ++line)
			{
				float[] posList = GetTextBlockPosList(g, line);
				// A line's width is its last block entry rounded up, so 100.2 pixels becomes 101.
				textWidthList[line] = (int)Math.Ceiling(posList[posList.Length - 1]);
				maxTextWidth = Math.Max(maxTextWidth, textWidthList[line]);
			}
		}

		/// <summary>左隣のテキストとの差分(このテキストが右側)</summary>
		public TextDiff LeftDiff
		{
			get { return leftDiff; }
			set
			{
				// Assigning the same diff again keeps the caches and raises no repaint.
				if (leftDiff == value)
				{
					return;
				}
				leftDiff = value;
				ResetDiff();
			}
		}

		/// <summary>右隣のテキストとの差分(このテキストが左側)</summary>
		public TextDiff RightDiff
		{
			get { return rightDiff; }
			set
			{
				if (rightDiff == value)
				{
					return;
				}
				rightDiff = value;
				ResetDiff();
			}
		}

		#region measure
		public IntRange MeasureCharacterRange(string text, float[] blockPosList, int textWidth, IntRange range, Graphics g)
		{
			return new IntRange(MeasureCharacterPos(text, blockPosList, textWidth, range.Begin, g),
				MeasureCharacterPos(text, blockPosList, textWidth, range.End, g));
		}

		public void MeasureCharacterPosList(string text, float[] blockPosList, int textWidth, int[] xList, Graphics g)
		{
			for (int i = 0; i < xList.Length; ++i)
			{
				xList[i] = MeasureCharacterPos(text, blockPosList, textWidth, xList[i], g);
			}
		}

		/// <summary>文字位置を行頭からのピクセル位置にする。textWidth が -1 なら行末も測定する。</summary>
		public int MeasureCharacterPos(string text, float[] blockPosList, int textWidth, int column, Graphics g)
		{
			// When textWidth is known, a column at or past the line end returns the stored width
			// without measuring; -1 forces measuring.
			if (column >= text.Length && textWidth != -1)
			{
				return textWidth;
			}
			return (int)Math.Round(LongStringUtility.GetCharacterPos(g, text, blockPosList, column, resource.Font, format));
		}

		internal int MeasureCharacterIndex(string text, float[] blockPosList, int x, Graphics g)
		{
			return LongStringUtility.GetCharacterIndex(g, text, blockPosList, x, resource.Font, format);
		}
		#endregion measure

		#region Layout
		public override int LineHeight
		{
			get { return resource.LineHeight; }
		}
		public override NonReturnLayout NonReturnLayoutInstance
		{
			get { return this; }
		}
		public int LineCount
		{
			get { return text.Length; }
		}
		public int Width
		{
			get { return width; }
		}
		public new int LineNumberWidth
		{
			get { return lineNumberWidth; }
		}
		public new LayoutDrawResource Resource
		{
			get { return resource; }
		}
		public new StringFormat Format
		{
			get { return format; }
		}

		public string GetText(int line)
		{
			return text[line];
		}
		public int GetTextLength(int line)
		{
			return text[line].Length;
		}
		/// <summary>行末の改行を含めた文字数</summary>
		public int GetTextLengthEx(int line)
		{
			// The +1 counts the line break.
			return text[line].Length + 1;
		}
		public int GetTextWidth(int line)
		{
			return textWidthList[line];
		}

		public int ViewToLogical(int line)
		{
			return line;
		}
		public IntRange ViewToLogical(IntRange line)
		{
			return line;
		}
		public TextPosEx ViewToLogical(TextPos pos)
		{
			return new TextPosEx(pos, 0);
		}
		public int LogicalToView(int line)
		{
			return line;
		}
		public IntRange LogicalToView(IntRange line)
		{
			return line;
		}
		public TextPos LogicalToView(TextPosEx pos)
		{
			return pos.Pos;
		}

		public IntRange ViewToDiffGroup_Left(IntRange line)
		{
			if (leftDiff == null)
			{
				// Without a diff on that side, the group range is empty.
				return new IntRange(0, 0);
			}
			return leftDiff.RightInfo.ToGroup(line);
		}
		public IntRange ViewToDiffGroup_Right(IntRange line)
		{
			if (rightDiff == null)
			{
				return new IntRange(0, 0);
			}
			return rightDiff.LeftInfo.ToGroup(line);
		}
		#endregion Layout

		protected override void PaintLineNumber(LayoutPaintArgs args)
		{
			PaintLineNumberText(args);
		}

		/// <summary>論理行ごとの差分の種類を、種類の変わる行ごとにまとめて返す。</summary>
		protected override DiffData_Double GetLineDiffData(IntRange line)
		{
			DiffType[] types = GetLineTypeList();
			// The requested range is clipped to the text; an empty result has Count 0 and only the
			// closing item.
			int begin = Math.Max(0, line.Begin);
			int end = Math.Min(text.Length, line.End);
			int count = 0;
			for (int i = begin; i < end; ++i)
			{
				if (i == begin || types[i] != types[i - 1])
				{
					++count;
				}
			}
			DiffData_Double data = new DiffData_Double(count);
			int k = 0;
			for (int i = begin; i < end; ++i)
			{
				if (i == begin || types[i] != types[i - 1])
				{
					data.items[k++] = new DiffData_Double.ItemType(i, types[i]);
				}
			}
			// Max keeps the closing item at or after begin when the range lies beyond the text.
			data.items[count] = new DiffData_Double.ItemType(Math.Max(begin, end), DiffType.None);
			return data;
		}

		private DiffType[] GetLineTypeList()
		{
			// The list stays cached until ResetDiff clears it after a diff change.
			if (lineTypeList != null)
			{
				return lineTypeList;
			}
			DiffType[] types = new DiffType[text.Length];
			if (leftDiff != null)
			{
				for (int n = 0; n < leftDiff.line.Count; ++n)
				{
					// Lines from the end of an entry's matching run up to the next entry's start
					// differ. Entry n + 1 is read, so the list has one entry beyond Count. Min
					// keeps the loop inside the text.
					int end = Math.Min(types.Length, leftDiff.line[n + 1].rightPos);
					for (int i = leftDiff.line[n].rightPos + leftDiff.line[n].sameCount; i < end; ++i)
					{
						// A line that differs on both sides gets both flags.
						types[i] |= DiffType.AddLeft;
					}
				}
			}
			if (rightDiff != null)
			{
				for (int n = 0; n < rightDiff.line.Count; ++n)
				{
					int end = Math.Min(types.Length, rightDiff.line[n + 1].leftPos);
					// This text is the left side of rightDiff, so its positions come from leftPos.
					for (int i = rightDiff.line[n].leftPos + rightDiff.line[n].sameCount; i < end; ++i)
					{
						types[i] |= DiffType.AddRight;
					}
				}
			}
			lineTypeList = types;
			return types;
		}

		private void ResetDiff()
		{
			lineTypeList = null;
			underLineData = null;
			SendEvent_UpdatePaint();
		}

		private void SendEvent_UpdatePaint()
		{
			if (UpdatePaint != null)
			{
				UpdatePaint();
			}
		}

		private string[] text;
		private LayoutDrawResource resource;
		private StringFormat format;
		private int[] textWidthList;
		private int width, maxTextWidth;
		private int lineNumberWidth;
		private TextDiff leftDiff, rightDiff;
		private DiffType[] lineTypeList;
	}
}
