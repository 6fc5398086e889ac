/*
 * Checks the text layouts with a fixed drawing resource. It covers position and pixel mapping
 * across a tab and a full-width character, switching to wrapping and back as the width and
 * settings change, diff background colours in a painted bitmap, and FontInfo's round trip and
 * failures. Resource gives each background a distinct solid colour so painted pixels can be
 * compared.
 */
using System.Drawing;
using NUnit.Framework;
using SeldaDor.Diff;
using SeldaDor.Text;
using SeldaDor.TextLayout;
using SeldaDor.Utility;

namespace Belrovik.Tests
{
	public class LayoutTests
	{
		static TextItem Load(string text)
		{
			TextItem item = new TextItem(new TextSource_String("t", text));
			item.Ready();
			return item;
		}

		static LayoutDrawResource Resource()
		{
			LayoutDrawResource r = new LayoutDrawResource();
			r.Font = new Font(FontFamily.GenericMonospace, 10);
			r.TabSize = 4;
			r.CaretWidth = 2;
			r.LineNumber_Visible = true;
			r.Same_Background = new SolidBrush(Color.White);
			r.DiffLeft_Background = new SolidBrush(Color.Red);
			r.DiffRight_Background = new SolidBrush(Color.Green);
			r.DiffBoth_Background = new SolidBrush(Color.Blue);
			r.DiffLeft_UnderLine = r.DiffRight_UnderLine = r.DiffBoth_UnderLine = new Pen(Color.Black);
			r.TextNonSelected_Text = r.TextSelected_Text = r.LineNumber_Text = Brushes.Black;
			r.TextSelected_Background = Brushes.Gray;
			r.LineNumber_Border = Pens.Black;
			return r;
		}

		[Test]
		public void NonReturnLayoutMapsPositionsAcrossTabAndFullWidth()
		{
			TextItem item = Load("\tあb\n    b");
			using (Bitmap bmp = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				item.Layout.UpdateResource(Resource(), g);
				Layout layout = item.Layout.ActiveLayout;
				int prevX = -1;
				// Columns 0 to 3 are the tab, "あ", "b" and the line end. Each maps to itself with
				// Ext 0 and has a strictly larger x than the one before.
				for (int col = 0; col <= 3; ++col)
				{
					TextPosEx logical = layout.ViewToLogical(new TextPos(0, col));
					Assert.AreEqual(new TextPosEx(0, col, 0), logical);
					Assert.AreEqual(new TextPos(0, col), layout.LogicalToView(logical));
					int x = layout.ViewToPixel(new TextPos(0, col), g);
					Assert.Greater(x, prevX);
					// PixelToView must invert ViewToPixel at each column boundary.
					Assert.AreEqual(col, layout.PixelToView(0, x, g));
					prevX = x;
				}
				// The tab reaches the same x as TabSize spaces; the line's width is its end.
				Assert.AreEqual(layout.ViewToPixel(new TextPos(1, 4), g), layout.ViewToPixel(new TextPos(0, 1), g));
				Assert.AreEqual(prevX, layout.GetTextWidth(0));
				// A pixel far past the line end clamps to column 3.
				Assert.AreEqual(3, layout.PixelToView(0, prevX + 50, g));
			}
		}

		[Test]
		public void WrappingFollowsWidthAndSettings()
		{
			TextItem item = Load("aaaa bbbb cccc dddd eeee ffff");
			using (Bitmap bmp = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				LayoutDrawResource wrap = Resource();
				wrap.IsReturn = true;
				// The swapped side of a pair wraps like the other.
				wrap = wrap.MakeSwapColor();
				item.Layout.UpdateResource(wrap, g);
				NonReturnLayout plain = item.Layout.NonReturnLayout;
				// full is the line-number width plus the unwrapped text width, so half of it
				// forces wrapping and a third of it forces more view lines.
				int full = plain.LineNumberWidth + plain.Width;
				item.Layout.UpdateWidth(full / 2, g);
				Assert.IsInstanceOf<ReturnLayout>(item.Layout.ActiveLayout);
				int lines = item.Layout.ActiveLayout.LineCount;
				item.Layout.UpdateWidth(full / 3, g);
				Assert.Greater(item.Layout.ActiveLayout.LineCount, lines);

				LayoutDrawResource noNumber = wrap.MakeSwapColor();
				noNumber.LineNumber_Visible = false;
				item.Layout.UpdateResource(noNumber, g);
				// Hiding line numbers sets the shared NonReturnLayout's LineNumberWidth to 0.
				Assert.AreEqual(0, plain.LineNumberWidth);

				LayoutDrawResource off = noNumber.MakeSwapColor();
				off.IsReturn = false;
				item.Layout.UpdateResource(off, g);
				// With IsReturn off, the active layout is the same NonReturnLayout instance, not a
				// copy.
				Assert.AreSame(plain, item.Layout.ActiveLayout);
			}
		}

		[Test]
		public void PaintColoursOnlyTheDifferingLine()
		{
			TextItem left = Load("a\nb\nc");
			TextItem right = Load("a\nX\nc");
			TextDiff diff = new TextDiff();
			diff.Set(left, right);
			using (Bitmap bmp = new Bitmap(200, 60))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				PaintWithLeftDiff(right, diff, g, bmp.Width);
				int h = right.Layout.ActiveLayout.LineHeight;
				Assert.AreEqual(Color.White.ToArgb(), bmp.GetPixel(190, h / 2).ToArgb());
				Assert.AreEqual(Color.Red.ToArgb(), bmp.GetPixel(190, h + h / 2).ToArgb());
				Assert.AreEqual(Color.White.ToArgb(), bmp.GetPixel(190, 2 * h + h / 2).ToArgb());
			}
		}

		static void PaintWithLeftDiff(TextItem item, TextDiff leftDiff, Graphics g, int width)
		{
			item.Layout.UpdateResource(Resource(), g);
			item.Layout.NonReturnLayout.LeftDiff = leftDiff;
			LayoutPaintArgs args = new LayoutPaintArgs();
			args.Graphics = g;
			// The paint rectangle and LineRange cover exactly three lines, with nothing selected.
			args.Rect = new Rectangle(0, 0, width, 3 * item.Layout.ActiveLayout.LineHeight);
			args.LineRange = new SeldaDor.IntRange(0, 3);
			args.SelectRange = TextRange.Null;
			item.Layout.ActiveLayout.Paint(args);
		}

		[Test]
		public void FontInfoRoundTripsAndReportsFailure()
		{
			using (Font font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold))
			{
				FontInfo info = FontInfo.Font_to_FontInfo(font);
				// A null default font is enough here because the family exists.
				using (Font made = info.CreateFont(null))
				{
					Assert.AreEqual(font.FontFamily.Name, made.FontFamily.Name);
					Assert.AreEqual(12f, made.SizeInPoints);
					Assert.AreEqual(FontStyle.Bold, made.Style);
					Assert.IsTrue(info == FontInfo.Font_to_FontInfo(made));
				}

				FontInfo missing = info;
				missing.FamilyName = "No Such Family 9";
				// A missing family with no default fails; with a default font, it takes that
				// font's family.
				Assert.Throws<CreateFontFailedException>(() => missing.CreateFont(null));
				using (Font fallback = missing.CreateFont(font))
				{
					Assert.AreEqual(font.FontFamily.Name, fallback.FontFamily.Name);
				}

				FontInfo bad = info;
				bad.Size = 0;
				// Size 0 fails in the Font constructor, and the ArgumentException is kept as
				// InnerException.
				CreateFontFailedException e = Assert.Throws<CreateFontFailedException>(() => bad.CreateFont(font));
				Assert.IsInstanceOf<System.ArgumentException>(e.InnerException);
			}
		}
	}
}
