/*
 * Draws each view's caret line stacked one above another and joins characters that match between
 * neighbouring lines with shaded bands. ReadyMatchDataList compares the caret lines of views index
 * and index+1 character by character and turns the matching runs into pixel ranges. PaintLineComp
 * first calls ReadyPixelOffset, which sets each view's horizontal offset, then paints the lines
 * from textDataList and the bands from diffDataList.
 */
using System;
using System.Collections;
using System.Drawing;
using SeldaDor.Text;
using SeldaDor.Diff;
using SeldaDor.TextLayout;

namespace Belrovik.Forms {
  public partial class LineCompView {
    private partial struct RangeData {
      /// <summary>構造体を初期化する(範囲はtextの文字数に収める)</summary>
      /// <param name="begin">開始文字位置</param>
      /// <param name="end">終了文字位置</param>
      /// <param name="text">文字列</param>
      public RangeData(int begin, int end, string text) {
        Begin = new PosData(begin, text);
        End = new PosData(end, text);
      }
    }

    /// <summary>ビューindexとindex+1のキャレット行の文字の対応表を作る</summary>
    /// <param name="index">左側のビューのインデックス</param>
    /// <param name="g">ピクセル位置の計測に使うGDI+オブジェクト</param>
    /// <returns>先頭(0文字目)、一致する文字の範囲、末尾(文字数)の順の一覧。テキストか差分の準備ができていなければnull</returns>
    private MatchData[] ReadyMatchDataList(int index, Graphics g) {
      TextItem left = textDataList[index].Text, right = textDataList[index+1].Text;
      TextDiff diff = managerEx.GetDiffItem(index);
      // Returns null while either text, its layout or the diff between them is not ready.
      if (left == null || right == null || !left.IsReady || !right.IsReady) return null;
      if (!left.Layout.IsReady || !right.Layout.IsReady || diff == null || !diff.IsReady) return null;
      string leftText = GetCaretLineText(index), rightText = GetCaretLineText(index+1);

      //キャレット行同士を文字単位で比較して、一致する範囲を並べる
      CharDiff charDiff = new CharDiff(leftText, rightText);
      ArrayList list = new ArrayList();
      MatchData data;
      // An empty range at 0 opens the list and one at each line's length closes it, so the list
      // has both ends even when no character matches.
      data.Left = new RangeData(0, 0, leftText);
      data.Right = new RangeData(0, 0, rightText);
      list.Add(data);
      for (int n=0; n < charDiff.Count; n++) {
        DiffResult.ItemType item = charDiff[n];
        // Items with no shared characters add nothing; only runs the two lines have in common
        // become entries.
        if (item.sameCount == 0) continue;
        data.Left = new RangeData(item.leftPos, item.leftPos + item.sameCount, leftText);
        data.Right = new RangeData(item.rightPos, item.rightPos + item.sameCount, rightText);
        list.Add(data);
      }
      data.Left = new RangeData(leftText.Length, leftText.Length, leftText);
      data.Right = new RangeData(rightText.Length, rightText.Length, rightText);
      list.Add(data);

      //文字位置をピクセル位置にする
      MatchData[] matchList = (MatchData[])list.ToArray(typeof(MatchData));
      NonReturnLayout leftLayout = left.Layout.NonReturnLayout, rightLayout = right.Layout.NonReturnLayout;
      float[] leftBlockPosList = GetBlockPosList(leftLayout, leftText, g);
      float[] rightBlockPosList = GetBlockPosList(rightLayout, rightText, g);
      for (int i=0; i < matchList.Length; i++) {
        matchList[i].Left.SetPixelPos(leftLayout, leftText, leftBlockPosList, g);
        matchList[i].Right.SetPixelPos(rightLayout, rightText, rightBlockPosList, g);
      }
      return matchList;
    }

    /// <summary>ビューのキャレット行の文字列を取得する</summary>
    /// <param name="index">ビューのインデックス</param>
    /// <returns>キャレット行の文字列</returns>
    private string GetCaretLineText(int index) {
      string[] text = textDataList[index].Text.Text;
      // Clamps the stored line into the text's line range, so a line past the end reads the last
      // line.
      return text[Math.Max(Math.Min(textDataList[index].Line, text.Length - 1), 0)];
    }

    /// <summary>文字列の改行情報を作る</summary>
    private static float[] GetBlockPosList(NonReturnLayout layout, string text, Graphics g) {
      return LongStringUtility.CreateTextBlockPosList(g, text, layout.Resource.Font, layout.Format);
    }

    /// <summary>スクロールオフセットを算出する。隣り合うビューは上のビューのキャレットを含む一致部分が
    /// 上下にそろう位置にし、全体は最も左に出る行が左端から始まり、先頭のビューのキャレットが見える位置にする</summary>
    /// <param name="g">ピクセル位置の計測に使うGDI+オブジェクト</param>
    private void ReadyPixelOffset(Graphics g) {
      // Int32.MinValue marks offsets not yet computed; any other value returns at once.
      if (textDataList[0].PixelOffset != Int32.MinValue) return;
      textDataList[0].PixelOffset = 0;
      int max = 0;
      for (int i=0; i < diffDataList.Length; i++) {
        int group = diffDataList[i].LeftChar_ToGroup(textDataList[i].Text.CaretState.CaretPos.Column);
        // Offsets add up down the stack: with right offsets 30 then -10, views 0, 1 and 2 get 0,
        // 30 and 20, and max is 30.
        textDataList[i+1].PixelOffset = textDataList[i].PixelOffset + diffDataList[i].GetRightOffset(group);
        max = Math.Max(max, textDataList[i+1].PixelOffset);
      }
      NonReturnLayout layout = textDataList[0].Text.Layout.NonReturnLayout;
      string text = GetCaretLineText(0);
      int column = Math.Min(textDataList[0].Text.CaretState.CaretPos.Column, text.Length);
      int caretX = layout.MeasureCharacterPos(text, GetBlockPosList(layout, text, g), -1, column, g) + max;
      int width = Width - config.Padding_X * 2;
      // If the first view's caret would fall at or beyond the usable width, max shrinks so the
      // caret lands at half the width: width 400 and caretX 500 give max 30 - 300 = -270.
      if (caretX >= width) max -= caretX - width / 2;
      // Without the caret shift, subtracting max brings the largest offset to 0, so that view
      // starts at Padding_X. In the example above the offsets become 270, 300 and 290, putting the
      // first caret 200 pixels right of Padding_X.
      for (int i=0; i < textDataList.Length; i++) textDataList[i].PixelOffset -= max;
    }

    /// <summary>各ビューのキャレット行を上から順に描き、隣り合う行の一致する文字を線で結ぶ</summary>
    /// <param name="g">描画先</param>
    private void PaintLineComp(Graphics g) {
      ReadyPixelOffset(g);
      g.FillRectangle(mainView.DrawResource.Background_Out, ClientRectangle);
      int fontHeight = mainView.DrawResource.Font.Height;
      int step = config.Padding_Top + fontHeight + config.Padding_Bottom + config.LineSpaceHeight;
      for (int i=0; i < textDataList.Length; i++) {
        NonReturnLayout layout = textDataList[i].Text.Layout.NonReturnLayout;
        int top = config.Margin + i * step + config.Padding_Top;
        int line = Math.Max(Math.Min(textDataList[i].Line, layout.LineCount - 1), 0);
        g.FillRectangle(layout.Resource.Same_Background, 0, top, Width, fontHeight);
        // Each line is clipped to its own band and shifted by its offset; restoring the state
        // keeps these from reaching the next line or the bands.
        System.Drawing.Drawing2D.GraphicsState state = g.Save();
        g.SetClip(new Rectangle(0, top, Width, fontHeight));
        g.TranslateTransform(config.Padding_X - textDataList[i].PixelOffset, top);
        layout.PaintLineComp_Text(g, line);
        layout.DrawString(g, line, layout.Resource.TextNonSelected_Text, new RectangleF(0, 0, layout.Width, fontHeight));
        g.Restore(state);
      }
      for (int i=0; i < diffDataList.Length; i++) {
        int y0 = config.Margin + i * step + config.Padding_Top + fontHeight;
        // y0 is the bottom of the upper line and y1 the top of the next one.
        int y1 = y0 + config.Padding_Bottom + config.LineSpaceHeight + config.Padding_Top;
        int x0 = config.Padding_X - textDataList[i].PixelOffset, x1 = config.Padding_X - textDataList[i+1].PixelOffset;
        foreach (MatchData data in diffDataList[i].MatchList) {
          // Skips the empty ranges at both ends, which would draw only a line.
          if (data.Left.Begin.CharPos == data.Left.End.CharPos) continue;
          // The points run upper begin, upper end, lower end, lower begin, so the band is a simple
          // quadrilateral whose slanted sides are the two drawn lines.
          Point[] p = {
            new Point(x0 + data.Left.Begin.PixelPos, y0), new Point(x0 + data.Left.End.PixelPos, y0),
            new Point(x1 + data.Right.End.PixelPos, y1), new Point(x1 + data.Right.Begin.PixelPos, y1)};
          g.FillPolygon(textDataList[i].Text.Layout.NonReturnLayout.Resource.Same_Background, p);
          g.DrawLine(SystemPens.ControlDarkDark, p[0], p[3]);
          g.DrawLine(SystemPens.ControlDarkDark, p[1], p[2]);
        }
      }
    }
  }
}
