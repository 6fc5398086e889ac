/*
 * Measures and draws long single lines by caching the x of each 64-character block start, so each
 * drawing or position lookup measures inside one block only. CreateTextBlockPosList builds that
 * list with Advance. DrawString skips blocks outside the visible clip and draws the others run by
 * run between tabs. GetCharacterPos and GetCharacterIndex start from the cached block x. Because
 * every width comes from MeasureWidth and tabs jump to multiples of GetTabWidth, callers must pass
 * the same font and format that built the list.
 */
using System;
using System.Drawing;

namespace SeldaDor.TextLayout
{
	/// <summary>
	/// 長い行をブロックに分けて測定・描画する。
	/// ブロック i は文字 [i*BlockLength, (i+1)*BlockLength) で、blockPosList[i] はその左端の x、
	/// 末尾の要素は行全体の幅。タブは StringFormat の最初のタブ位置の幅ごとの位置まで進む。
	/// </summary>
	public static class LongStringUtility
	{
		public const int BlockLength = 64;

		public static float[] CreateTextBlockPosList(Graphics g, string text, Font font, StringFormat format)
		{
			// Rounds up: 130 characters give 3 blocks (0-63, 64-127, 128-129), and an empty string
			// gives 0 blocks and a list holding only 0.
			int count = (text.Length + BlockLength - 1) / BlockLength;
			float[] posList = new float[count + 1];
			float tabWidth = GetTabWidth(g, font, format);
			float x = 0;
			for (int i = 0; i < count; ++i)
			{
				posList[i] = x;
				x = Advance(g, text, i * BlockLength, Math.Min(text.Length, (i + 1) * BlockLength), x, font, format, tabWidth);
			}
			posList[count] = x;
			return posList;
		}

		public static void DrawString(Graphics g, string text, float[] blockPosList, Font font, StringFormat format, Brush brush, RectangleF rect)
		{
			RectangleF visible = g.VisibleClipBounds;
			float tabWidth = GetTabWidth(g, font, format);
			for (int i = 0; i < blockPosList.Length - 1; ++i)
			{
				// A block that ends left of the clip is skipped, and once one starts right of it
				// the loop stops, since x never decreases from block to block.
				if (rect.X + blockPosList[i + 1] < visible.Left)
				{
					continue;
				}
				if (rect.X + blockPosList[i] > visible.Right)
				{
					break;
				}
				int end = Math.Min(text.Length, (i + 1) * BlockLength);
				int begin = i * BlockLength;
				float x = blockPosList[i];
				while (begin < end)
				{
					// Text is drawn in runs between tabs because each tab moves x to the next
					// computed stop.
					int tab = text.IndexOf('\t', begin, end - begin);
					if (tab == begin)
					{
						x = NextTabStop(x, tabWidth);
						++begin;
						continue;
					}
					if (tab < 0)
					{
						tab = end;
					}
					string run = text.Substring(begin, tab - begin);
					g.DrawString(run, font, brush, rect.X + x, rect.Y, format);
					// A run's width is measured only when a tab follows it; the last run of a
					// block needs none, because the next block starts at its cached x.
					if (tab < end)
					{
						x += MeasureWidth(g, run, font, format);
					}
					begin = tab;
				}
			}
		}

		/// <summary>文字位置 column の x(行頭からのピクセル)</summary>
		internal static float GetCharacterPos(Graphics g, string text, float[] blockPosList, int column, Font font, StringFormat format)
		{
			column = Math.Max(0, Math.Min(column, text.Length));
			int block = column / BlockLength;
			// With 128 characters, column 128 falls in block 2 of 2 blocks, so the stored full
			// width is returned.
			if (block >= blockPosList.Length - 1)
			{
				return blockPosList[blockPosList.Length - 1];
			}
			return Advance(g, text, block * BlockLength, column, blockPosList[block], font, format, GetTabWidth(g, font, format));
		}

		/// <summary>x(行頭からのピクセル)に最も近い文字の境界の位置</summary>
		internal static int GetCharacterIndex(Graphics g, string text, float[] blockPosList, float x, Font font, StringFormat format)
		{
			int count = blockPosList.Length - 1;
			if (count == 0 || x <= 0)
			{
				return 0;
			}
			if (x >= blockPosList[count])
			{
				return text.Length;
			}
			// When x is not found exactly, BinarySearch returns the complement of the first larger
			// entry, and subtracting one gives the block that contains x.
			int block = Array.BinarySearch(blockPosList, x);
			if (block < 0)
			{
				block = ~block - 1;
			}
			block = Math.Min(block, count - 1);
			int begin = block * BlockLength;
			int end = Math.Min(text.Length, begin + BlockLength);
			float tabWidth = GetTabWidth(g, font, format);
			float left = blockPosList[block];
			for (int column = begin; column < end; ++column)
			{
				// The last column of a block uses the cached x of the next block instead of
				// measuring again.
				float right = (column + 1 == end) ? blockPosList[block + 1]
					: Advance(g, text, begin, column + 1, blockPosList[block], font, format, tabWidth);
				// A point left of a character's midpoint lands before that character: for a
				// character spanning 10 to 20, x = 14 gives its column and x = 16 gives the next
				// one.
				if (x < (left + right) / 2)
				{
					return column;
				}
				left = right;
			}
			return end;
		}

		internal static float MeasureWidth(Graphics g, string text, Font font, StringFormat format)
		{
			if (text.Length == 0)
			{
				return 0;
			}
			return g.MeasureString(text, font, PointF.Empty, format).Width;
		}

		// [begin, end) の文字を x から並べたときの終端の x
		static float Advance(Graphics g, string text, int begin, int end, float x, Font font, StringFormat format, float tabWidth)
		{
			while (begin < end)
			{
				int tab = text.IndexOf('\t', begin, end - begin);
				if (tab == begin)
				{
					x = NextTabStop(x, tabWidth);
					++begin;
					continue;
				}
				if (tab < 0)
				{
					tab = end;
				}
				x += MeasureWidth(g, text.Substring(begin, tab - begin), font, format);
				begin = tab;
			}
			return x;
		}

		static float NextTabStop(float x, float tabWidth)
		{
			// The 0.001 tolerance moves an x that sits on a stop to the following one: with width
			// 32, x = 31.9999 and x = 32 both go to 64, and x = 0 goes to 32.
			return ((int)Math.Floor(x / tabWidth + 0.001f) + 1) * tabWidth;
		}

		static float GetTabWidth(Graphics g, Font font, StringFormat format)
		{
			float firstTabOffset;
			float[] tabStops = format.GetTabStops(out firstTabOffset);
			// A format without a positive first tab stop falls back to the width of eight spaces.
			if (tabStops.Length > 0 && tabStops[0] > 0)
			{
				return tabStops[0];
			}
			return MeasureWidth(g, "        ", font, format);
		}
	}
}
