using System;
using System.Collections;
using STC = System.Text.Encoding;
using System.Diagnostics;
using System.Drawing;
using SeldaDor.Text;

#if Unix
    using RkSDT = SeldaDor.Text.SharpDevText;
    using DiffType = SeldaDor.Diff.Old.DiffType;
    using TextDiff = SeldaDor.Diff.Old.TextDiff;
#else
    using DiffType = SeldaDor.Diff.DiffType;
    using TextDiff = SeldaDor.Diff.TextDiff;
#endif


namespace SeldaDor.TextLayout
{
	public class LayoutPaintArgs
	{
        public System.Drawing.Graphics Graphics;
        public int Top;
		public int TextXOrigin;
		public Rectangle Rect;
		public IntRange LineRange;
		public TextRange SelectRange;
		public bool IsDrawCaret;
		public int GetLineTop(int line, int lineHeight)
		{
			return (line - this.LineRange.Begin) * lineHeight + Top;
		}
	}

    public abstract partial class LayoutBase
    {
		public abstract int LineHeight
		{
			get;
		}
		public abstract NonReturnLayout NonReturnLayoutInstance
		{
			get;
		}
		public int LineNumberWidth
		{
			get
			{
				return NonReturnLayoutInstance.LineNumberWidth;
			}
		}
		public LayoutDrawResource Resource
		{
			get
			{
				return NonReturnLayoutInstance.Resource;
			}
		}
		public StringFormat Format
		{
			get
			{
				return NonReturnLayoutInstance.Format;
			}
		}
		public Layout LayoutInterface
		{
			get
			{
				return (Layout)this;
			}
		}

		public IntRange ViewToPixel(int line, IntRange pos, Graphics g)
		{
			return NonReturnLayoutInstance.MeasureCharacterRange(LayoutInterface.GetText(line),
				GetTextBlockPosList(g, line), LayoutInterface.GetTextWidth(line), pos, g);
		}
		public void ViewToPixel(int line, int[] xList, Graphics g)
		{
			NonReturnLayoutInstance.MeasureCharacterPosList(LayoutInterface.GetText(line),
				GetTextBlockPosList(g, line), LayoutInterface.GetTextWidth(line), xList, g);
		}
		public int ViewToPixel(TextPos pos, Graphics g)
		{
			return NonReturnLayoutInstance.MeasureCharacterPos(LayoutInterface.GetText(pos.Line),
				this.GetTextBlockPosList(g, pos.Line), LayoutInterface.GetTextWidth(pos.Line), pos.Column, g);
		}

		public void Paint(LayoutPaintArgs args)
		{
            if (args.LineRange.Begin == args.LineRange.End)
			{
				return;
			}
            PaintBackground(args);
            if (this.Resource.LineNumber_Visible)
            {
                PaintLineNumber(args);
            }
			Rectangle rect = args.Rect;
            rect.Intersect(new Rectangle(this.LineNumberWidth, 0, Int32.MaxValue - this.LineNumberWidth, Int32.MaxValue));

			Region origClip = args.Graphics.Clip;
			args.Graphics.SetClip(rect, System.Drawing.Drawing2D.CombineMode.Intersect);
			args.Graphics.TranslateTransform(this.LineNumberWidth + args.TextXOrigin, 0);
			args.Graphics.RenderingOrigin = new Point(0, 0);
			this.PaintText(args);// ここから分けることも可能?今は文字選択中文字選択中の描画に必要なので分離不可
            PaintUnderLine(args);
			args.Graphics.Clip = origClip;
			origClip.Dispose();
		}


        public void PaintLineComp_Text(Graphics g, int line)
        {
            this.ReadyUnderLineData(g, new IntRange(line, line+1));
            if (this.underLineData == null)
			{
				return;
			}
            DiffData_Double data = this.underLineData[line];
			if (data == null)
			{
				return;
			}

			Brush diffBrush = null;
            int h = LineHeight;
            int ke = data.Count;
            for (int k = 0; k < ke; ++k)
            {
                switch (data[k].type)
                {
                    case DiffType.None:
                        continue;
                    case DiffType.AddLeft:
                        diffBrush = Resource.DiffLeft_Background;
                        break;
                    case DiffType.AddRight:
                        diffBrush = Resource.DiffRight_Background;
                        break;
                    case DiffType.AddBoth:
                        diffBrush = Resource.DiffBoth_Background;
                        break;
                }
                int xl = data[k].pos;
                int xr = data[k+1].pos;
                if (xl == xr)
                {
                    ++xr;
                }
                g.FillRectangle(diffBrush, xl, 0, xr - xl, h);
            }
        }

		#region protected
		protected abstract void PaintLineNumber(LayoutPaintArgs args);
		protected virtual DiffData_Double GetLineDiffData(IntRange line)
		{
			var data = this.NonReturnLayoutInstance.GetLineDiffData(LayoutInterface.ViewToLogical(line));
			for (int i=0; i < data.items.Length; ++i)
			{
				data.items[i].pos = LayoutInterface.ViewToLogical(data.items[i].pos);
			}
			return data;
		}
		protected DiffData_Double[] underLineData = null;
		#endregion protected
		#region paint text
		#region private void PaintBackground()
        public class PaintBackgroundArgs
        {
            public System.Drawing.Graphics Graphics;
            public Brush Brush_Same;
            public Brush Brush_DiffLeft;
            public Brush Brush_DiffRight;
            public Brush Brush_DiffBoth;
            public IntRange LineRange;
            public double LineHeight;
            public double Top;
            public int Left;
            public int Right;
            public int GetLineTop(int line)
            {
                return (int)((line - this.LineRange.Begin) * this.LineHeight + this.Top);
            }
        }
		private void PaintBackground(LayoutPaintArgs args)
		{
            PaintBackgroundArgs info = new PaintBackgroundArgs();
            info.Graphics = args.Graphics;
            info.Brush_Same = Resource.Same_Background;
            info.Brush_DiffLeft = Resource.DiffLeft_Background;
            info.Brush_DiffRight = Resource.DiffRight_Background;
            info.Brush_DiffBoth = Resource.DiffBoth_Background;

            info.LineRange = args.LineRange;
            info.Top = args.Top;
            info.Left = args.Rect.Left;
            info.Right = args.Rect.Right;
            info.LineHeight = this.LineHeight;
            this.PaintBackground(info);
		}
		#endregion private void PaintBackground()
		#region private void PaintText()
		private void PaintText(LayoutPaintArgs args)
		{
			IntRange range;
			if (args.LineRange.Begin < args.SelectRange.Begin.Line)
			{
				range.Begin = args.LineRange.Begin;
				if (args.LineRange.End < args.SelectRange.Begin.Line)
				{
					range.End = args.LineRange.End;
					PaintText_NonSelect(args, range);
					return;
				}
				range.End = args.SelectRange.Begin.Line;
				PaintText_NonSelect(args, range);
			}
			if (args.SelectRange.Begin.Line == args.SelectRange.End.Line)
			{
				if (args.LineRange.Begin <= args.SelectRange.Begin.Line)
				{
					range.Begin = args.SelectRange.Begin.Column;
					range.End = args.SelectRange.End.Column;
					PaintText_Mix(args, args.SelectRange.Begin.Line, range);
				}
			}
			else
			{
				if (args.LineRange.Begin <= args.SelectRange.Begin.Line)
				{
					range.Begin = args.SelectRange.Begin.Column;
					range.End = LayoutInterface.GetTextLength(args.SelectRange.Begin.Line);
					PaintText_Mix(args, args.SelectRange.Begin.Line, range);
				}
				if (args.LineRange.Begin < args.SelectRange.End.Line)
				{
					range.Begin = Math.Max(args.LineRange.Begin, args.SelectRange.Begin.Line + 1);
					if (args.LineRange.End < args.SelectRange.End.Line)
					{
						range.End = args.LineRange.End;
						PaintText_Select(args, range);
						return;
					}
					range.End = args.SelectRange.End.Line;
					PaintText_Select(args, range);
				}
				if (args.LineRange.Begin <= args.SelectRange.End.Line)
				{
					range.Begin = 0;
					range.End = args.SelectRange.End.Column;
					PaintText_Mix(args, args.SelectRange.End.Line, range);
				}
			}
			range.Begin = Math.Max(args.LineRange.Begin, args.SelectRange.End.Line + 1);
			range.End = args.LineRange.End;
			PaintText_NonSelect(args, range);
		}

		private void PaintText_NonSelect(LayoutPaintArgs args, IntRange lineRange)
		{
			RectangleF rect = new RectangleF(0, args.GetLineTop(lineRange.Begin, LineHeight),
				this.LayoutInterface.Width, LineHeight);
			for (int line = lineRange.Begin; line < lineRange.End; ++line)
			{ // Text in Lines.
				this.DrawString(args.Graphics, line, Resource.TextNonSelected_Text, rect);
				rect.Y += LineHeight;
			}
		}
		private void PaintText_Select(LayoutPaintArgs args, IntRange lineRange)
		{
			RectangleF rect = new RectangleF(0, args.GetLineTop(lineRange.Begin, LineHeight), 0, LineHeight);
			for (int line = lineRange.Begin; line < lineRange.End; ++line)
			{
				// Background
				rect.Width = this.LayoutInterface.GetTextWidth(line);
				args.Graphics.FillRectangle(Resource.TextSelected_Background, rect);

				// Text
				rect.Width = this.LayoutInterface.Width;
				this.DrawString(args.Graphics, line, Resource.TextSelected_Text, rect);
				rect.Y += LineHeight;
			}
		}
		private void PaintText_Mix(LayoutPaintArgs args, int line, IntRange selectRange)
		{
			IntRange backRange = this.ViewToPixel(line, selectRange, args.Graphics);

			if (backRange.Count == 0)
			{
				if (args.IsDrawCaret)
				{
					backRange.End += this.Resource.CaretWidth;
				}
				else
				{
					PaintText_NonSelect(args, new IntRange(line, line + 1));
					return;
				}
			}
			RectangleF rect = new RectangleF(0, args.GetLineTop(line, LineHeight),
				this.LayoutInterface.Width, LineHeight);
			RectangleF selectRect = new RectangleF(backRange.Begin, rect.Y, backRange.Count, LineHeight);

			Region origClip = args.Graphics.Clip;
			Region selectClip = new Region(selectRect);
			Region nonSelectClip = origClip.Clone();
			nonSelectClip.Exclude(selectClip);
			selectClip.Intersect(origClip);

			args.Graphics.Clip = nonSelectClip;
			this.DrawString(args.Graphics, line, Resource.TextNonSelected_Text, rect);

			args.Graphics.Clip = selectClip;
			args.Graphics.FillRectangle(Resource.TextSelected_Background, selectRect);
			this.DrawString(args.Graphics, line, Resource.TextSelected_Text, rect);

			args.Graphics.Clip = origClip;
			origClip.Dispose();
			selectClip.Dispose();
			nonSelectClip.Dispose();
		}
		#endregion private void PaintText()
		#region private float[] GetTextBlockPosList()
		protected float[][] textBlockPosListList = null;
		protected float[] GetTextBlockPosList(Graphics g, int line)
		{
			if (textBlockPosListList == null)
			{
				textBlockPosListList = new float[LayoutInterface.LineCount][];
			}
			float[] posList = textBlockPosListList[line];
			if (posList == null)
			{
				posList = LongStringUtility.CreateTextBlockPosList(g, LayoutInterface.GetText(line), Resource.Font, Format);
				textBlockPosListList[line] = posList;
			}
			return posList;
		}
		#endregion private float[] GetTextBlockPosList()
		#region private void DrawString()
		public void DrawString(Graphics g, int line, Brush brush, RectangleF rect)
		{
			LongStringUtility.DrawString(g, this.LayoutInterface.GetText(line), GetTextBlockPosList(g, line),
							Resource.Font, Format, brush, rect);
		}
		#endregion private void DrawString()
		#endregion paint text
		#region private void PaintUnderLine()
		private void PaintUnderLine(LayoutPaintArgs args)
		{
			this.ReadyUnderLineData(args.Graphics, args.LineRange);
			if (this.underLineData == null)
			{
				return;
			}
			int y = args.GetLineTop(args.LineRange.Begin + 1, LineHeight) - (int)Resource.DiffBoth_UnderLine.Width;
			Pen diffPen = null;
			for (int line = args.LineRange.Begin; line < args.LineRange.End; ++line, y += LineHeight)
			{
				if (this.underLineData[line] == null)
				{
					continue;
				}
				for (int k = 0; k < this.underLineData[line].Count; ++k)
				{
					switch (this.underLineData[line][k].type)
					{
						case DiffType.None:
							continue;
						case DiffType.AddLeft:
							diffPen = Resource.DiffLeft_UnderLine;
							break;
						case DiffType.AddRight:
							diffPen = Resource.DiffRight_UnderLine;
							break;
						case DiffType.AddBoth:
							diffPen = Resource.DiffBoth_UnderLine;
							break;
					}
					int xl = this.underLineData[line][k].pos;
					int xr = this.underLineData[line][k+1].pos;
					if (xl == xr)
					{
						++xr;
					}
					args.Graphics.DrawLine(diffPen, xl, y, xr, y);
				}
			}
		}
		private void ReadyUnderLineData(System.Drawing.Graphics g, IntRange line)
		{
			NonReturnLayout nrl = NonReturnLayoutInstance;
			if (underLineData == null)
			{
                if (nrl.LeftDiff != null)
                {
                    if (nrl.RightDiff != null)
                    {
                        underLineData = MakerUnderLineData_Both();
                    }
                    else
                    {
                        underLineData = MakeUnderLineData_Left();
                    }
                }
                else if (nrl.RightDiff != null)
                {
                    underLineData = MakeUnderLineData_Right();
                }
                else
                {
                    return;
                }
			}

			UnderLineData_CharToPixel(g, line);
		}
		private DiffData_Double[] MakeUnderLineData_Left()
		{
			return DiffData_Double.Convert(MakeUnderLineData_Left_Impl(), DiffType.AddLeft);
		}
		private DiffData_Double[] MakeUnderLineData_Right()
		{
			return DiffData_Double.Convert(MakeUnderLineData_Right_Impl(), DiffType.AddRight);
		}
		private DiffData_Double[] MakerUnderLineData_Both()
		{
			return DiffData_Double.Merge(MakeUnderLineData_Left_Impl(), MakeUnderLineData_Right_Impl());
		}
		private void UnderLineData_CharToPixel(Graphics g, IntRange range)
		{ // 手抜き。改善より実装が優先なのでO(line*items)。
			int range_begin = range.Begin;
            int range_end = range.End;
			for (int line = range_begin; line < range_end; ++line)
			{
				if (this.underLineData[line] == null)
				{// 更新されていないので処理しない
					continue;
				}
				if (this.underLineData[line].IsPixel)
				{// 既にPixelなので処理しない
					continue;
				}
				int[] charList = new int[this.underLineData[line].Count+1];
                int underLineData_line_Count = this.underLineData[line].Count;
				for (int col = 0; col <= underLineData_line_Count; ++col)
				{
					charList[col] =  this.underLineData[line].items[col].pos;
				}
				this.ViewToPixel(line, charList, g);
				for (int col = 0; col <= underLineData_line_Count; ++col)
				{
					this.underLineData[line].items[col].pos = charList[col];
				}
				this.underLineData[line].isPixel = true;
			}
		}
		protected virtual DiffData_Single[] MakeUnderLineData_Left_Impl()
		{
			DiffDetailMaker ddm = new DiffDetailMaker(LayoutInterface);
            TextDiff diff = this.NonReturnLayoutInstance.LeftDiff;
			for (int i = 0; i < diff.detail.Length; ++i)
			{
				int line =  diff.line[i].rightPos + diff.line[i].sameCount;
                if (line != diff.line[i+1].rightPos)
                {// sourceが不連続に増加したときに下線情報をpushしていると下線を描く余分な処理を減らせますよー
				    ddm.SetLine(this.LayoutInterface.LogicalToView(line));
                    int j = 0;
                    for (; j < diff.detail[i].DiffRange.Count - 1; ++j)
                    {
                        ddm.AddItem(diff.detail[i].DiffRange[j].rightPos + diff.detail[i].DiffRange[j].sameCount,
                            diff.detail[i].DiffRange[j+1].rightPos);
                    }
                    if (diff.detail[i].DiffRange.Count > 0 && !(diff.detail[i].DiffRange.IsNonDiffGroup(j)))
                    {
                        ddm.AddItem(diff.detail[i].DiffRange[j].rightPos + diff.detail[i].DiffRange[j].sameCount,
                            diff.detail[i].DiffRange[j+1].rightPos);
                    }
                }
			}
			return ddm.GetResult();
		}
		protected virtual DiffData_Single[] MakeUnderLineData_Right_Impl()
		{
			DiffDetailMaker ddm = new DiffDetailMaker(LayoutInterface);
            TextDiff diff = this.NonReturnLayoutInstance.RightDiff;
			for (int i = 0; i < diff.detail.Length; ++i)
			{
				int line =  diff.line[i].leftPos + diff.line[i].sameCount;
                if (line != diff.line[i+1].leftPos)
                {
				    ddm.SetLine(LayoutInterface.LogicalToView(line));
                    int j = 0;
                    for (; j < diff.detail[i].DiffRange.Count - 1; ++j)
                    {
                        ddm.AddItem(diff.detail[i].DiffRange[j].leftPos + diff.detail[i].DiffRange[j].sameCount,
                            diff.detail[i].DiffRange[j+1].leftPos);
                    }
                    if (diff.detail[i].DiffRange.Count > 0 && !(diff.detail[i].DiffRange.IsNonDiffGroup(j)))
                    {
                        ddm.AddItem(diff.detail[i].DiffRange[j].leftPos + diff.detail[i].DiffRange[j].sameCount,
                            diff.detail[i].DiffRange[j+1].leftPos);
                    }
                }
			}
			return ddm.GetResult();
		}
		protected struct DiffDetailMaker
		{
			public DiffDetailMaker(Layout layout)
			{
				this.items = new DiffData_Single[layout.LineCount];
				this.layout = layout;
				this.tempItems = new ArrayList();
				this.baseLine = 0;
				this.baseOffset = 0;
				this.tempLine = 0;
			}
			public void SetLine(int line)
			{
				this.baseLine = line;
				this.baseOffset = 0;
			}
			public void AddItem(int begin, int end)
			{
				this.MoveLine(begin);
				int oldLine = this.baseLine;
				int oldOffset = begin - this.baseOffset;

				this.MoveLine(end);
				int newLine = this.baseLine;
				int newOffset = end - this.baseOffset;

				this.SetTempLine(oldLine);
				if (oldLine == newLine)
				{
					tempItems.Add(new TempItem(oldOffset, newOffset));
				}
				else
				{
					tempItems.Add(new TempItem(
						oldOffset,
						layout.GetTextLength(oldLine)));
					for (int i = oldLine + 1; i < newLine; ++i)
					{
						items[i] = new DiffData_Single(1);
						items[i].items[0].pos = 0;
						items[i].items[0].sameCount = 0;
						items[i].items[1].pos = layout.GetTextLength(i);
						items[i].items[1].sameCount = 0;
					}
					this.SetTempLine(newLine);
					tempItems.Add(new TempItem(0, newOffset));
				}
			}
			public DiffData_Single[] GetResult()
			{
				this.FlushTempItems();
				return items;
			}

			private void MoveLine(int offset)
			{
				while (offset != baseOffset
					&& offset - baseOffset > layout.GetTextLength(baseLine))
				{
					baseOffset += layout.GetTextLengthEx(baseLine);
					++baseLine;
				}
			}
			private void SetTempLine(int line)
			{
				if (tempLine != line)
				{
					FlushTempItems();
					tempLine = line;
				}
			}
			private void FlushTempItems()
			{
				if (items.Length == tempLine)
				{
					return;
				}
				if (tempItems.Count == 0)
				{
					return;
				}
				items[tempLine] = new DiffData_Single(tempItems.Count);
				int depos = 0;
				int j = 0;
				for (; j < tempItems.Count; ++j)
				{
					items[tempLine].items[j].pos = depos;
					items[tempLine].items[j].sameCount = ((TempItem)tempItems[j]).begin - depos;
					depos = ((TempItem)tempItems[j]).end;
				}
				items[tempLine].items[j].pos = depos;
				tempItems.Clear();
			}
			private int baseLine, baseOffset;
			private DiffData_Single[] items;
			private Layout layout;
			private struct TempItem
			{
				public TempItem(int begin, int end)
				{
					this.begin = begin;
					this.end = end;
				}
				public int begin, end;
			}
			private ArrayList tempItems;
			private int tempLine;
		}
		#endregion private void PaintUnderLine()
		#region assert
		[Conditional("DEBUG")]
		protected void Assert_IsValidLogical(int line)
		{
		}
		[Conditional("DEBUG")]
		protected void Assert_IsValidLogical(IntRange line)
		{
		}
		[Conditional("DEBUG")]
		protected void Assert_IsValidLogical(TextPosEx pos)
		{
			int length = NonReturnLayoutInstance.GetTextLength(pos.Line);
		}
		[Conditional("DEBUG")]
		protected void Assert_IsValidViewLine(int line)
		{
		}
		[Conditional("DEBUG")]
		protected void Assert_IsValidView(int line)
		{
		}
		[Conditional("DEBUG")]
		protected void Assert_IsValidView(IntRange line)
		{
		}
		[Conditional("DEBUG")]
		protected void Assert_IsValidView(TextPos pos)
		{
			int length = LayoutInterface.GetTextLength(pos.Line);
		}
		[Conditional("DEBUG")]
		protected void Assert_IsValidView(int line, IntRange pos)
		{
			int length = LayoutInterface.GetTextLength(line);
		}
		#endregion assert
    }
}
