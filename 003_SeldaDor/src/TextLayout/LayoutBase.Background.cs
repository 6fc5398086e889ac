/*
 * Paints each line's background by diff type and draws the line-number gutter; it also maps pixel
 * x positions to character columns. PaintBackground takes the interval list from GetLineDiffData
 * and fills one band per interval, from the top of its first line to the top of the next
 * interval's line. The PixelToView overloads pass the line text and its block position list to the
 * non-wrapping layout's measuring.
 */
using System.Drawing;
using SeldaDor.Text;
using DiffType = SeldaDor.Diff.DiffType;

namespace SeldaDor.TextLayout
{
	public abstract partial class LayoutBase
	{
		/// <summary>
		/// 行の背景を差分の種類(なし・左・右・両方)の色で塗る。
		/// </summary>
		public void PaintBackground(PaintBackgroundArgs args)
		{
			DiffData_Double data = GetLineDiffData(args.LineRange);
			for (int k = 0; k < data.Count; ++k)
			{
				// Any type other than the three cases below, including None, keeps the same-text
				// brush.
				Brush brush = args.Brush_Same;
				switch (data[k].type)
				{
					case DiffType.AddLeft:
						brush = args.Brush_DiffLeft;
						break;
					case DiffType.AddRight:
						brush = args.Brush_DiffRight;
						break;
					case DiffType.AddBoth:
						brush = args.Brush_DiffBoth;
						break;
				}
				int top = args.GetLineTop(data[k].pos);
				// data[k + 1] exists for every k below Count because the list ends with a closing
				// item, so the band height comes from where the next interval starts.
				int bottom = args.GetLineTop(data[k + 1].pos);
				args.Graphics.FillRectangle(brush, args.Left, top, args.Right - args.Left, bottom - top);
			}
		}

		public int PixelToView(int line, int x, Graphics g)
		{
			return NonReturnLayoutInstance.MeasureCharacterIndex(LayoutInterface.GetText(line),
				GetTextBlockPosList(g, line), x, g);
		}
		public IntRange PixelToView(int line, IntRange x, Graphics g)
		{
			return new IntRange(PixelToView(line, x.Begin, g), PixelToView(line, x.End, g));
		}

		/// <summary>
		/// 論理行の先頭にあたるビューの行に行番号(1から)を右寄せで描き、右端に境界線を引く。
		/// </summary>
		protected void PaintLineNumberText(LayoutPaintArgs args)
		{
			LayoutDrawResource resource = Resource;
			// Numbers are right-aligned at the gutter width minus the right padding and one more
			// pixel, leaving column LineNumberWidth - 1 for the border line.
			int right = LineNumberWidth - resource.LineNumber_PaddingRight - 1;
			using (StringFormat format = new StringFormat(Format))
			{
				format.Alignment = StringAlignment.Far;
				// 行の高さ(Font.Height)より描画系の行送りが大きいと LineLimit で行ごと描かれない
				format.FormatFlags &= ~StringFormatFlags.LineLimit;
				for (int line = args.LineRange.Begin; line < args.LineRange.End; ++line)
				{
					TextPosEx pos = LayoutInterface.ViewToLogical(new TextPos(line, 0));
					// View rows that do not start a logical line have a nonzero column and get no
					// number.
					if (pos.Column != 0)
					{
						continue;
					}
					RectangleF rect = new RectangleF(resource.LineNumber_PaddingLeft, args.GetLineTop(line, LineHeight),
						right - resource.LineNumber_PaddingLeft, LineHeight);
					// Lines are counted from zero, so the first one is shown as 1.
					args.Graphics.DrawString((pos.Line + 1).ToString(), resource.Font, resource.LineNumber_Text, rect, format);
				}
			}
			args.Graphics.DrawLine(resource.LineNumber_Border, LineNumberWidth - 1, args.GetLineTop(args.LineRange.Begin, LineHeight),
				LineNumberWidth - 1, args.GetLineTop(args.LineRange.End, LineHeight));
		}
	}
}
