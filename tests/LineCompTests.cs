/*
 * Checks two ways of lining up texts by their differences. The first test puts three in-memory
 * texts into a DataManager and compares a whole FC-type report string. The second opens two real
 * files in a MainForm under a temporary HOME and pumps messages until the active text is ready. It
 * then places the caret and calls the private ReadyMatchDataList through reflection to check each
 * matched run's character and pixel positions. The Field and CharPos helpers read private fields
 * through reflection so that both tests can inspect private state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using Belrovik.Forms;
using SeldaDor;
using SeldaDor.Text;

namespace Belrovik.Tests
{
	/// <summary>
	/// WinForms controls need a single-threaded apartment, and the second test creates a form on
	/// the test thread.
	/// </summary>
	[Apartment(ApartmentState.STA)]
	public class LineCompTests
	{
		/// <summary>
		/// The title becomes the name in each report header, as in "**** a:3".
		/// </summary>
		static TextItem Item(string title, string text)
		{
			return new TextItem(new TextSource_String(title, text));
		}

		[Test]
		public void ReportHoldsEachBlockWithTheLinesOfEveryFile()
		{
			DataManager manager = new DataManager();
			try {
				manager.Start();
				manager.Insert(0, new TextItem[] {
					Item("a", "one\ntwo\nthree\nfour\nfive\nsix\nseven\neight"),
					Item("b", "one\ntwo\nthree\nfour\nNEW\nfive\nsix\nseven\neight"),
					Item("c", "one\ntwo\nthree\nfour\nNEW\nfive\nsix\nSEVEN\neight") });
				ReportFileMaker.FCTypeReportConfig config = new ReportFileMaker.FCTypeReportConfig();
				// One line of context on each side of a difference: the NEW insertion is framed by
				// "four" and "five", and seven/SEVEN by "six" and "eight".
				config.PaddingLineCount = 1;
				StringWriter writer = new StringWriter();
				// A fixed "\n" makes the written text match the expected string on any platform.
				writer.NewLine = "\n";
				new ReportFileMaker(manager, new IntRange(0, 3)).SaveFCTypeReport(writer, config);
				Assert.AreEqual(
					"**** a:3\nfour\nfive\n**** b:3\nfour\nNEW\nfive\n**** c:3\nfour\nNEW\nfive\n****\n\n" +
					"**** a:5\nsix\nseven\neight\n**** b:6\nsix\nseven\neight\n**** c:6\nsix\nSEVEN\neight\n****\n\n",
					writer.ToString());
			} finally {
				manager.Dispose();
			}
		}

		/// <summary>
		/// Reads public or private instance fields; a wrong name makes GetField return null, and
		/// the following GetValue call then throws.
		/// </summary>
		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
		}

		/// <summary>
		/// Follows match.side.end.CharPos, for example match.Left.Begin.CharPos.
		/// </summary>
		static int CharPos(object match, string side, string end)
		{
			return (int)Field(Field(Field(match, side), end), "CharPos");
		}

		[Test]
		public void ReadyMatchDataListMatchesTheCaretLines()
		{
			// A fresh HOME keeps the settings the form reads and writes away from the user's own;
			// it is restored and deleted in the finally block.
			string home = Path.Combine(Path.GetTempPath(), "linecomp_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			string oldHome = Environment.GetEnvironmentVariable("HOME");
			Environment.SetEnvironmentVariable("HOME", home);
			string a = Path.Combine(home, "a.txt"), b = Path.Combine(home, "b.txt");
			File.WriteAllText(a, "same\nabcXdef\nend");
			File.WriteAllText(b, "same\nabcYYdef\nend");
			new AppMgr();
			MainForm form = new MainForm(new string[] { a, b });
			try {
				LineCompView view = (LineCompView)Field(form, "lineCompView");
				MainView mainView = (MainView)Field(form, "mainView");
				MethodInfo ready = typeof(LineCompView).GetMethod("ReadyMatchDataList", BindingFlags.Instance | BindingFlags.NonPublic);
				DateTime end = DateTime.Now.AddSeconds(20);
				Array list = null;
				using (Graphics g = view.CreateGraphics()) {
					// The list is only read once the background load has made the active text
					// ready; the 20-second deadline bounds the wait.
					while (list == null && DateTime.Now < end) {
						Application.DoEvents();
						Thread.Sleep(20);
						if (mainView.ViewManager.ActiveTextItem == null || !mainView.ViewManager.ActiveTextItem.IsReady) continue;
						TextPosEx pos = new TextPosEx(1, 2, 0);
						if (mainView.ViewManager.ActiveTextItem.CaretState.CaretPos != pos)
							mainView.ViewManager.ActiveTextItem.CaretState = new CaretState(pos, pos);
						// The return value is taken as an Array because its element type is
						// private.
						list = (Array)ready.Invoke(view, new object[] { 0, g });
					}
				}
				Assert.IsNotNull(list);
				// Line starts, "abc", "def" and the line ends.
				int[][] expected = { new[] { 0, 0, 0, 0 }, new[] { 0, 3, 0, 3 }, new[] { 4, 7, 5, 8 }, new[] { 7, 7, 8, 8 } };
				Assert.AreEqual(expected.Length, list.Length);
				for (int i = 0; i < expected.Length; i++) {
					object match = list.GetValue(i);
					CollectionAssert.AreEqual(expected[i], new[] { CharPos(match, "Left", "Begin"), CharPos(match, "Left", "End"),
						CharPos(match, "Right", "Begin"), CharPos(match, "Right", "End") });
				}
				// "def" starts further right in the right line, by the extra character's width.
				object def = list.GetValue(2);
				Assert.Greater((int)Field(Field(Field(def, "Right"), "Begin"), "PixelPos"), (int)Field(Field(Field(def, "Left"), "Begin"), "PixelPos"));
				// A caret in "def", the last shared run, aligns that run (group 2), not the line ends (3).
				object diff = Activator.CreateInstance(typeof(LineCompView).GetNestedType("DiffData", BindingFlags.NonPublic));
				diff.GetType().GetField("MatchList").SetValue(diff, list);
				// Left character 5 lies inside "def" (4..7), so LeftChar_ToGroup returns group 2.
				Assert.AreEqual(2, diff.GetType().GetMethod("LeftChar_ToGroup").Invoke(diff, new object[] { 5 }));
			} finally {
				form.Close();
				form.Dispose();
				Environment.SetEnvironmentVariable("HOME", oldHome);
				Directory.Delete(home, true);
			}
		}
	}
}
