/*
 * Exercises FindConfig.FindNext and FindPrev on single texts, the diff-range option against
 * neighbouring texts, a search across files through ViewManager, and the command-line round trip
 * of CmdLineInputForm. The helper All repeats a search from one end and records each hit. Each
 * expected string therefore lists the hits in order and ends with the result that stopped the
 * search.
 */
using System;
using NUnit.Framework;
using SeldaDor;
using SeldaDor.Text;
using SeldaDor.Diff;
using Belrovik.Config;
using Belrovik.Forms;

namespace Belrovik.Tests
{
	public class FindTests
	{
		static TextItem Load(string text)
		{
			TextItem item = new TextItem(new TextSource_String("t", text));
			item.Ready();
			return item;
		}

		static TextDiff Diff(TextItem left, TextItem right)
		{
			TextDiff diff = new TextDiff();
			diff.Set(left, right);
			return diff;
		}

		// Searches from the top (or the end) and moves the caret to each hit as ViewManager does;
		// gives the hits as line:column-endColumn and the answer that stopped the search.
		static string All(FindConfig find, TextItem item, TextDiff left, TextDiff right, bool toNext)
		{
			// Forward searches start from an empty caret, and backward ones from a caret at the
			// text's last position.
			item.CaretState = toNext ? CaretState.Empty : new CaretState(true, new TextRangeEx(item.LastTextPos));
			string s = "";
			// Ten rounds bound the loop in case a search keeps answering Ok.
			for (int n = 0; n < 10; n++) {
				CaretState caret;
				ViewManager.FindResult result = toNext ? find.FindNext(item, left, right, false, out caret) : find.FindPrev(item, left, right, false, out caret);
				if (result != ViewManager.FindResult.Ok)
					return s + result;
				s += caret.Range.Begin.Line + ":" + caret.Range.Begin.Column + "-" + caret.Range.End.Column + " ";
				// Moving the caret to the hit makes the next search start from it.
				item.CaretState = caret;
			}
			return s;
		}

		[Test]
		public void FindsForwardAndBackAndStopsAtTheEnd()
		{
			TextItem item = Load("one foo\nFoo two\nthree fOO foo");
			FindConfig find = new FindConfig();
			find.Text = "foo";
			// Case is ignored by default, so "Foo" and "fOO" count as hits.
			Assert.AreEqual("0:4-7 1:0-3 2:6-9 2:10-13 NotFound_Stop", All(find, item, null, null, true));
			Assert.AreEqual("2:10-13 2:6-9 1:0-3 0:4-7 NotFound_Stop", All(find, item, null, null, false));
			find.OverFile = true;
			// OverFile changes only the final answer, from a stop to a continue.
			Assert.AreEqual("0:4-7 1:0-3 2:6-9 2:10-13 NotFound_Continue", All(find, item, null, null, true));
		}

		[Test]
		public void HonoursCaseAndRegex()
		{
			TextItem item = Load("one foo\nFoo two\nthree fOO foo");
			FindConfig find = new FindConfig();
			find.Text = "foo";
			find.NoIgnoreCase = true;
			Assert.AreEqual("0:4-7 2:10-13 NotFound_Stop", All(find, item, null, null, true));
			Assert.AreEqual("2:10-13 0:4-7 NotFound_Stop", All(find, item, null, null, false));
			find.UseRegex = true;
			find.Text = "t[a-z]+";
			// This regex is case-sensitive and matches "two" at 1:4 and "three" at 2:0; no other
			// line holds a lowercase t followed by letters.
			Assert.AreEqual("1:4-7 2:0-5 NotFound_Stop", All(find, item, null, null, true));
			Assert.AreEqual("2:0-5 1:4-7 NotFound_Stop", All(find, item, null, null, false));
			find.NoIgnoreCase = false;
			find.Text = "^f[a-z]+";
			Assert.AreEqual("1:0-3 NotFound_Stop", All(find, item, null, null, true));
		}

		[Test]
		public void InDiffRangeSearchesOnlyTheChangedLines()
		{
			FindConfig find = new FindConfig();
			find.Text = "foo";
			find.InDiffRange = true;

			// The middle text's lines 0 and 2 differ from a side, line 1 from none; the left text
			// has an extra first line.
			TextItem a = Load("extra\nfoo b\nfoo 2\nfoo 3"), b = Load("foo b\nfoo 2\nfoo 3 foo"), c = Load("foo c\nfoo 2\nfoo 3 foo");
			TextDiff left = Diff(a, b), right = Diff(b, c);
			Assert.AreEqual("0:0-3 2:0-3 2:6-9 NotFound_Stop", All(find, b, left, right, true));
			Assert.AreEqual("2:6-9 2:0-3 0:0-3 NotFound_Stop", All(find, b, left, right, false));
			// With no right neighbour only the left diff counts.
			Assert.AreEqual("2:6-9 2:0-3 NotFound_Stop", All(find, b, left, null, false));

			// Two hits on a first line that differs only from the left, and a right text with two
			// lines more at the top.
			a = Load("a foo\nb");
			b = Load("foo foo\nb\nfoo\nb foo");
			c = Load("a\na\nfoo foo\nfoo\nb\nb foo");
			left = Diff(a, b);
			right = Diff(b, c);
			Assert.AreEqual("0:0-3 0:4-7 2:0-3 3:2-5 NotFound_Stop", All(find, b, left, right, true));
			Assert.AreEqual("3:2-5 2:0-3 0:4-7 0:0-3 NotFound_Stop", All(find, b, left, right, false));
		}

		class DirectInvoke : ISyncInvoke
		{
			/// <summary>
			/// Runs each delegate at once on the calling thread. BeginInvoke returns null after
			/// running it, so ViewManager's work finishes inside each call.
			/// </summary>
			public object Invoke(Delegate method) { return method.DynamicInvoke(); }
			public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
			public IAsyncResult BeginInvoke(Delegate method) { method.DynamicInvoke(); return null; }
			public IAsyncResult BeginInvoke(Delegate method, object[] args) { method.DynamicInvoke(args); return null; }
			public object EndInvoke(IAsyncResult result) { return null; }
			public void DoEvents() {}
		}

		[Test]
		public void ViewManagerFindMovesAcrossFiles()
		{
			DataManager manager = new DataManager();
			ViewManager viewManager = new ViewManager(manager, new DirectInvoke());
			try {
				manager.Start();
				TextItem first = new TextItem(new TextSource_String("1", "foo here\nx"));
				TextItem second = new TextItem(new TextSource_String("2", "y\nthere foo"));
				viewManager.Insert(0, new TextItem[] { first, second });
				viewManager.SetActiveView(0);
				FindConfig find = new FindConfig();
				find.Text = "foo";
				find.OverFile = true;

				// The texts are still loading at first; Find waits for them.
				viewManager.Find(find, true);
				Assert.AreSame(first, viewManager.ActiveTextItem);
				Assert.AreEqual("(0,3,0)", first.CaretState.CaretPos.ToString());
				viewManager.Find(find, true);
				// The next hit forward is in the second text, which therefore becomes the active
				// view.
				Assert.AreSame(second, viewManager.ActiveTextItem);
				Assert.AreEqual("(1,6,0) - (1,9,0)", second.CaretState.Range.ToString());
				viewManager.Find(find, false);
				Assert.AreSame(first, viewManager.ActiveTextItem);
				// At the last hit without OverFile the view stays where it is.
				find.OverFile = false;
				viewManager.Find(find, false);
				Assert.AreSame(first, viewManager.ActiveTextItem);
				Assert.IsFalse(viewManager.IsSearchNow);
			} finally {
				// The view manager is disposed before the data manager it was built on.
				viewManager.Dispose();
				manager.Dispose();
			}
		}

		[Test]
		public void CmdLineRoundTripsSpacesAndQuotes()
		{
			using (CmdLineInputForm form = new CmdLineInputForm()) {
				// The arguments include a space, an empty string, embedded quotes and a trailing
				// backslash, and all must come back unchanged from the CmdLine property.
				string[] args = { "-Title=a b", "/tmp/my file.txt", "", "say \"hi\"", "C:\\dir\\", "plain" };
				form.CmdLine = args;
				Assert.AreEqual(args, form.CmdLine);
			}
		}
	}
}
