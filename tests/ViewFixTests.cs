using System.Drawing;
using NUnit.Framework;
using SeldaDor.Text;
using SeldaDor.TextLayout;

namespace Belrovik.Tests
{
	public class ViewFixTests
	{
		[Test]
		public void LineNumbersAreDrawn()
		{
			TextItem item = new TextItem(new TextSource_String("t", "a\nb\nc"));
			item.Ready();
			LayoutDrawResource r = new LayoutDrawResource();
			r.Font = System.Windows.Forms.Control.DefaultFont;
			r.TabSize = 4;
			r.LineNumber_Visible = true;
			r.Same_Background = r.DiffLeft_Background = r.DiffRight_Background = r.DiffBoth_Background = Brushes.White;
			r.TextNonSelected_Text = r.TextSelected_Text = r.TextSelected_Background = Brushes.White;
			r.LineNumber_Text = Brushes.Black;
			r.LineNumber_Border = Pens.White;
			using (Bitmap bmp = new Bitmap(200, 60))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				item.Layout.UpdateResource(r, g);
				Layout layout = item.Layout.ActiveLayout;
				LayoutPaintArgs args = new LayoutPaintArgs();
				args.Graphics = g;
				args.Rect = new Rectangle(0, 0, 200, 3 * layout.LineHeight);
				args.LineRange = new SeldaDor.IntRange(0, 3);
				args.SelectRange = TextRange.Null;
				layout.Paint(args);
				int dark = 0;
				for (int x = 0; x < layout.LineNumberWidth; ++x)
					for (int y = 0; y < layout.LineHeight; ++y)
						if (bmp.GetPixel(x, y).R < 128) ++dark;
				Assert.Greater(dark, 0);
			}
		}
	}
}
