/*
 * Splits each logical line of a NonReturnLayout into view lines that fit a pixel width, and maps
 * lines and positions between the two numberings. UpdateLayout has to run before any other member.
 * It builds logicalLineList and columnList, with one entry per view line, and firstViewLineList,
 * with one entry per logical line plus a sentinel. Text and measurements come from the wrapped
 * NonReturnLayout; this class only records where each piece starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SeldaDor.Text;

namespace SeldaDor.TextLayout
{
	/// <summary>
	/// 折り返すレイアウト。論理行を幅に収まるビューの行に分ける。
	/// 折り返し位置の文字位置は Ext が 0 なら次の行の行頭、0 以外なら前の行の行末。
	/// </summary>
	public class ReturnLayout : LayoutBase, Layout
	{
		public ReturnLayout(NonReturnLayout nonReturnLayout)
		{
			this.nonReturnLayout = nonReturnLayout;
		}

		/// <summary>width(ビュー全体の幅)から行番号の幅を除いた幅で折り返す。</summary>
		public void UpdateLayout(int width, Graphics g)
		{
			NonReturnLayout nrl = nonReturnLayout;
			int textWidth = Math.Max(1, width - nrl.LineNumberWidth - nrl.Resource.CaretWidth);
			List<int> lines = new List<int>();
			List<int> columns = new List<int>();
			firstViewLineList = new int[nrl.LineCount + 1];
			for (int line = 0; line < nrl.LineCount; ++line)
			{
				firstViewLineList[line] = lines.Count;
				string text = nrl.GetText(line);
				float[] posList = LongStringUtility.CreateTextBlockPosList(g, text, nrl.Resource.Font, nrl.Format);
				int begin = 0;
				// A do-while loop, so an empty logical line still gets one view line starting at
				// column 0.
				do
				{
					lines.Add(line);
					columns.Add(begin);
					int left = nrl.MeasureCharacterPos(text, posList, -1, begin, g);
					int end = nrl.MeasureCharacterIndex(text, posList, left + textWidth, g);
					while (end > begin + 1 && nrl.MeasureCharacterPos(text, posList, -1, end, g) - left > textWidth)
					{
						--end;
					}
					// Taking at least begin + 1 forces progress, so a single character wider than
					// textWidth gets a view line of its own. Example: 10 characters with 4 fitting
					// per line give starts 0, 4 and 8.
					begin = Math.Max(end, begin + 1);
				} while (begin < text.Length);
			}
			// This sentinel is read by LogicalToView for a line equal to LineCount, and by the
			// pos.Line + 1 lookup in LogicalToView(TextPosEx).
			firstViewLineList[nrl.LineCount] = lines.Count;
			logicalLineList = lines.ToArray();
			columnList = columns.ToArray();

			textBlockPosListList = null;
			underLineData = null;
			textWidthList = new int[logicalLineList.Length];
			int max = 0;
			for (int line = 0; line < logicalLineList.Length; ++line)
			{
				float[] posList = GetTextBlockPosList(g, line);
				textWidthList[line] = (int)Math.Ceiling(posList[posList.Length - 1]);
				max = Math.Max(max, textWidthList[line]);
			}
			this.width = max + nrl.Resource.CaretWidth;
		}

		public int Width
		{
			get { return width; }
		}

		public override int LineHeight
		{
			get { return nonReturnLayout.LineHeight; }
		}
		public override NonReturnLayout NonReturnLayoutInstance
		{
			get { return nonReturnLayout; }
		}
		public int LineCount
		{
			get { return logicalLineList.Length; }
		}

		public string GetText(int line)
		{
			return nonReturnLayout.GetText(logicalLineList[line]).Substring(columnList[line], GetTextLength(line));
		}
		public int GetTextLength(int line)
		{
			int logical = logicalLineList[line];
			// A piece that is not the last ends where the next one starts, and the last piece runs
			// to the end of the logical line. With starts 0, 4 and 8 on 10 characters, the lengths
			// are 4, 4 and 2.
			if (IsLastPiece(line))
			{
				return nonReturnLayout.GetTextLength(logical) - columnList[line];
			}
			return columnList[line + 1] - columnList[line];
		}
		/// <summary>論理行の末尾の行なら改行を含めた文字数</summary>
		public int GetTextLengthEx(int line)
		{
			return GetTextLength(line) + (IsLastPiece(line) ? 1 : 0);
		}
		public int GetTextWidth(int line)
		{
			return textWidthList[line];
		}

		public int ViewToLogical(int line)
		{
			if (line >= logicalLineList.Length)
			{
				return nonReturnLayout.LineCount;
			}
			return logicalLineList[line];
		}
		public IntRange ViewToLogical(IntRange line)
		{
			// An empty range stays empty at the logical line of Begin. Otherwise End - 1 is mapped
			// and one is added, so a logical line that is only partly covered is included whole.
			if (line.Count <= 0)
			{
				return new IntRange(ViewToLogical(line.Begin), ViewToLogical(line.Begin));
			}
			return new IntRange(ViewToLogical(line.Begin), ViewToLogical(line.End - 1) + 1);
		}
		public TextPosEx ViewToLogical(TextPos pos)
		{
			// Ext is 1 at the end of a piece that is not the last, because that column is also the
			// start of the next piece; this marks the end of the earlier view line.
			int ext = (pos.Column >= GetTextLength(pos.Line) && !IsLastPiece(pos.Line)) ? 1 : 0;
			return new TextPosEx(logicalLineList[pos.Line], columnList[pos.Line] + pos.Column, ext);
		}
		public int LogicalToView(int line)
		{
			return firstViewLineList[Math.Min(line, nonReturnLayout.LineCount)];
		}
		public IntRange LogicalToView(IntRange line)
		{
			return new IntRange(LogicalToView(line.Begin), LogicalToView(line.End));
		}
		public TextPos LogicalToView(TextPosEx pos)
		{
			int view = firstViewLineList[pos.Line];
			// Moves to a later piece while that piece starts at or before the column, but not when
			// it starts exactly there and Ext is set. With starts 0, 4 and 8, column 4 maps to
			// view (1, 0) for Ext 0 and to (0, 4) for Ext 1.
			while (view + 1 < firstViewLineList[pos.Line + 1] && columnList[view + 1] <= pos.Column
				&& !(columnList[view + 1] == pos.Column && pos.Ext != 0))
			{
				++view;
			}
			return new TextPos(view, pos.Column - columnList[view]);
		}

		public IntRange ViewToDiffGroup_Left(IntRange line)
		{
			return nonReturnLayout.ViewToDiffGroup_Left(ViewToLogical(line));
		}
		public IntRange ViewToDiffGroup_Right(IntRange line)
		{
			return nonReturnLayout.ViewToDiffGroup_Right(ViewToLogical(line));
		}

		protected override void PaintLineNumber(LayoutPaintArgs args)
		{
			PaintLineNumberText(args);
		}

		private bool IsLastPiece(int line)
		{
			return line + 1 == logicalLineList.Length || logicalLineList[line + 1] != logicalLineList[line];
		}

		private NonReturnLayout nonReturnLayout;
		private int[] logicalLineList;
		private int[] columnList;
		private int[] firstViewLineList;
		private int[] textWidthList;
		private int width;
	}
}
