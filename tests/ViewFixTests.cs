using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;
using Belrovik.Forms;
using SeldaDor.Text;
using SeldaDor.TextLayout;

namespace Belrovik.Tests
{
	public class ViewFixTests
	{
		// Paints "aaaa\nbbbb\ncccc" in black on white with the program's default font.
		static Bitmap Paint(TextRange select, bool drawCaret, out Layout layout)
		{
			TextItem item = new TextItem(new TextSource_String("t", "aaaa\nbbbb\ncccc"));
			item.Ready();
			LayoutDrawResource r = new LayoutDrawResource();
			r.Font = System.Windows.Forms.Control.DefaultFont;
			r.CaretWidth = 2;
			r.LineNumber_Visible = true;
			r.Same_Background = r.DiffLeft_Background = r.DiffRight_Background = r.DiffBoth_Background = Brushes.White;
			r.TextNonSelected_Text = r.LineNumber_Text = Brushes.Black;
			r.TextSelected_Text = r.TextSelected_Background = Brushes.Gray;
			r.LineNumber_Border = Pens.White;
			Bitmap bmp = new Bitmap(200, 60);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				item.Layout.UpdateResource(r, g);
				layout = item.Layout.ActiveLayout;
				LayoutPaintArgs args = new LayoutPaintArgs();
				args.Graphics = g;
				args.Rect = new Rectangle(0, 0, 200, 3 * layout.LineHeight);
				args.LineRange = new SeldaDor.IntRange(0, 3);
				args.SelectRange = select;
				args.IsDrawCaret = drawCaret;
				layout.Paint(args);
			}
			return bmp;
		}

		static int Dark(Bitmap bmp, int left, int right, int line, int lineHeight)
		{
			int dark = 0;
			for (int x = left; x < right; ++x)
				for (int y = line * lineHeight; y < (line + 1) * lineHeight; ++y)
					if (bmp.GetPixel(x, y).R < 64) ++dark;
			return dark;
		}

		[Test]
		public void LineNumbersAreDrawn()
		{
			Layout layout;
			using (Bitmap bmp = Paint(TextRange.Null, false, out layout))
				Assert.Greater(Dark(bmp, 0, layout.LineNumberWidth, 0, layout.LineHeight), 0);
		}

		[Test]
		public void InactiveCaretAtLineHeadKeepsTheLineText()
		{
			// A selection ending at column 0 of line 1: the caret image sits on the text's left edge.
			Layout layout;
			TextRange select = new TextRange(new TextPos(0, 0), new TextPos(1, 0));
			using (Bitmap bmp = Paint(select, true, out layout))
				Assert.Greater(Dark(bmp, layout.LineNumberWidth + 4, 200, 1, layout.LineHeight), 0);
		}
	
		[Test, Apartment(System.Threading.ApartmentState.STA)]
		public void MainForm_PagesTheViewRangeOverFourFiles()
		{
			// Paging hides every pane while the ViewManager has them disabled; Mono repaints the
			// MainView inside Hide().
			WithMainForm(4, manager =>
			{
				Assert.AreEqual(2, manager.MoveViewRange(manager.ViewCount));
				Assert.AreEqual(-2, manager.MoveViewRange(-manager.ViewCount));
				Assert.AreEqual(0, manager.ActiveViewIndex);
			});
		}

		[Test, Apartment(System.Threading.ApartmentState.STA)]
		public void MainForm_GrowsThePaneCountOverThreeFiles()
		{
			// 表示ファイル数を増やす: the line-compare view is resized for three panes.
			WithMainForm(3, manager =>
			{
				manager.ViewCountMax++;
				Assert.AreEqual(3, manager.ViewCount);
			});
		}

		[Test, Apartment(System.Threading.ApartmentState.STA)]
		public void MainForm_ReloadFinishesItsWork()
		{
			// 再読込: the line-compare view rebuilds the caret lines it dropped when WorkFinished follows.
			WithMainForm(2, manager =>
			{
				bool finished = false;
				manager.WorkFinished += () => finished = true;
				manager.Reload(0, 1);
				Assert.IsTrue(finished);
			});
		}

		// Opens count files in a shown MainForm under its own HOME and runs job once the panes are ready.
		static void WithMainForm(int count, Action<SeldaDor.ViewManager> job)
		{
			string oldHome = Environment.GetEnvironmentVariable("HOME");
			string home = Path.Combine(Path.GetTempPath(), "viewfix_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("HOME", home);
			string[] files = new string[count];
			for (int i = 0; i < count; ++i)
			{
				files[i] = Path.Combine(home, i + ".txt");
				File.WriteAllText(files[i], "same\n" + i + "\n");
			}
			// An exception in a window message reaches Application.ThreadException, not the test.
			Exception error = null;
			System.Threading.ThreadExceptionEventHandler keep = (s, e) => error = e.Exception;
			Application.ThreadException += keep;
			new AppMgr();
			MainForm form = new MainForm(files);
			try
			{
				form.Show();
				MainView mainView = (MainView)FindControl(form, typeof(MainView));
				Func<bool> ready = () => ((TextView)FindControl(mainView, typeof(TextView))).IsReadyEx;
				for (DateTime end = DateTime.Now.AddSeconds(20); !ready() && DateTime.Now < end; )
					Application.DoEvents();
				job(mainView.ViewManager);
				Assert.IsNull(error);
			}
			finally
			{
				form.Close();
				form.Dispose();
				Application.ThreadException -= keep;
				Environment.SetEnvironmentVariable("HOME", oldHome);
				Directory.Delete(home, true);
			}
		}

		static Control FindControl(Control parent, Type type)
		{
			foreach (Control c in parent.Controls)
			{
				Control found = type.IsInstanceOfType(c) ? c : FindControl(c, type);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
