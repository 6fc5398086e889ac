/*
 * Covers how command-line arguments become an OpenInfo and how that OpenInfo opens texts.
 * ArgumentParser gets the arguments, null, "in" and "cmp" as the default input and compare filter
 * names, and the known filters. Each test writes its files into a fresh temporary folder made by
 * SetUp and removed by TearDown. The opening tests give the ViewManager a QueueInvoke, which holds
 * BeginInvoke calls until its DoEvents is called. The last test aligns three loaded texts through
 * ViewManagerEx.
 */
using System;
using System.Collections;
using System.IO;
using NUnit.Framework;
using SeldaDor;
using SeldaDor.Text;
using SeldaDor.Utility;

namespace Belrovik.Tests
{
	public class OpeningTests
	{
		// Runs BeginInvoke's calls when DoEvents is called, on the caller's thread, as a form would.
		class QueueInvoke : ISyncInvoke
		{
			/// <summary>
			/// Queue.Synchronized lets Enqueue and Dequeue be called from different threads.
			/// </summary>
			Queue queue = Queue.Synchronized(new Queue());
			public object Invoke(Delegate method) { return method.DynamicInvoke(); }
			public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
			public IAsyncResult BeginInvoke(Delegate method) { return BeginInvoke(method, new object[0]); }
			/// <summary>
			/// Returns no IAsyncResult, so callers cannot wait on the call, and EndInvoke returns
			/// null.
			/// </summary>
			public IAsyncResult BeginInvoke(Delegate method, params object[] args) { queue.Enqueue(new object[] { method, args }); return null; }
			public object EndInvoke(IAsyncResult result) { return null; }
			public void DoEvents()
			{
				// Calls that are queued while the queue is being emptied are also run before
				// DoEvents returns.
				while (queue.Count != 0) {
					object[] call = (object[])queue.Dequeue();
					((Delegate)call[0]).DynamicInvoke((object[])call[1]);
				}
			}
		}

		string dir;
		/// <summary>
		/// The only known filter; it removes spaces and tabs at line ends, and -InputFilterName
		/// must name it.
		/// </summary>
		InputFilter[] filters = { new InputFilter("行末の空白を削除", new ReplaceRegex[] { new ReplaceRegex("[ \\t]+$", "") }) };

		[SetUp]
		public void SetUp()
		{
			dir = Path.Combine(Path.GetTempPath(), "opening_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(dir, true);
		}

		string Write(string name, string text)
		{
			string path = Path.Combine(dir, name);
			// Creates the parent folders for names such as "d1/sub/x.txt".
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Gives no known filters, so any -InputFilterName is refused.
		/// </summary>
		static OpenInfo Parse(params string[] args)
		{
			return new ArgumentParser(args, null, "in", "cmp", new InputFilter[0]).OpenInfo;
		}

		[Test]
		public void CommandLineGivesGroupsItemsAndOptions()
		{
			string a = Write("a.txt", "a\n"), b = Write("b.txt", "b\n");
			Write("d1/sub/x.txt", "1\n");
			Write("d2/sub/x.txt", "2\n");
			Write("d3/x.txt", "3\n");
			// The parts marked with ? are matched as patterns: d1 and d2 match, "X" matches x.txt,
			// and d3/x.txt has no sub folder, so it is left out.
			string pattern = dir + "/?d[0-9]/sub/?X\\.txt";
			ArgumentParser parser = new ArgumentParser(new string[] {
				"-ViewCount=3", a, "-EncodingList=euc-jp", "-NextTitle=Base", b,
				"-SortType=Title_Reverse", "-InputFilterName=行末の空白を削除", pattern,
				"-ActiveFileId=" + b, "-CaretPos=(1,2)", "-WindowPosition=(10,20)", "-WindowSize=Auto" },
				null, "in", "cmp", filters);
			OpenInfo info = parser.OpenInfo;

			// -SortType starts a second group, so a and b form the first group with SortType.None.
			Assert.AreEqual(2, info.Groups.Length);
			OpenInfo.SortGroup first = info.Groups[0], second = info.Groups[1];
			Assert.AreEqual(OpenInfo.SortType.None, first.SortType);
			Assert.AreEqual(OpenInfo.SortType.Title_Reverse, second.SortType);
			Assert.AreEqual(new[] { a, b }, new[] { first.ItemGroups[0].Path, first.ItemGroups[1].Path });
			// Options apply to the files after them: a has the default Japanese list, while b and
			// the later pattern both get euc-jp.
			Assert.AreEqual(AppUtility.Encoding_to_EncodingName(AppUtility.JapaneseEncodingList), first.ItemGroups[0].EncodingList);
			Assert.AreEqual(new[] { "euc-jp" }, first.ItemGroups[1].EncodingList);
			Assert.AreEqual(new[] { "in", "cmp", null }, new[] { first.ItemGroups[0].InputFilterName, first.ItemGroups[0].CompareFilterName, first.ItemGroups[0].Title });
			// -NextTitle applies only to the next file, so the pattern's title is null.
			Assert.AreEqual("Base", first.ItemGroups[1].Title);
			OpenInfo.ItemGroup group = second.ItemGroups[0];
			Assert.AreEqual(new[] { pattern, "行末の空白を削除", "cmp", null }, new[] { group.Path, group.InputFilterName, group.CompareFilterName, group.Title });
			Assert.AreEqual(new[] { "euc-jp" }, group.EncodingList);
			Assert.AreEqual(3, info.ViewCount);
			Assert.AreEqual(b, info.ActiveFileId);
			Assert.AreEqual(new TextPos(1, 2), info.CaretPos);
			Assert.AreEqual(new System.Drawing.Point(10, 20), parser.windowPosition);
			Assert.AreEqual(ArgumentParser.Value_Auto, parser.windowSize.Width);

			// The folder pattern opens d2's file before d1's (Title_Reverse), both with euc-jp.
			TextItem[] items = second.GetTextItems(filters);
			Assert.AreEqual(new[] { Path.Combine(dir, "d2/sub/x.txt"), Path.Combine(dir, "d1/sub/x.txt") }, new[] { items[0].Id, items[1].Id });
			items[0].Ready();
			Assert.AreEqual("euc-jp", items[0].Encoding.WebName);
			Assert.AreEqual("Base", first.GetTextItems(filters)[1].Title);

			// Nothing given: one empty group, no active file, no window settings.
			ArgumentParser empty = new ArgumentParser(new string[0], null, "in", "cmp", filters);
			Assert.IsTrue(empty.OpenInfo.IsEmpty);
			Assert.AreEqual("", empty.OpenInfo.ActiveFileId);
			Assert.AreEqual(ArgumentParser.Value_NoConfig, empty.windowPosition.X);
			Assert.AreEqual(ArgumentParser.Value_NoConfig, empty.windowSize.Width);
		}

		[Test]
		public void BadOptionsGiveTheCodesMessages()
		{
			// Each row is an argument and the exact message of the Exception it must throw.
			string[,] cases = {
				{ "-ViewCount=x", "-ViewCountに指定された値が不正です。" },
				{ "-ViewCount=65", "-ViewCountには1～64までの値を設定する必要があります。" },
				{ "-InputFilterName=なし", "入力フィルタ \"なし\" は存在しません。" },
				{ "-SortType=Size", "未知のソート方法 \"Size\" が指定されました。" },
				{ "-WindowPosition=(1,-2)", "-WindowPosition に指定された値が不正です。" },
				{ "-Unknown=1", "未知のオプション \"-Unknown=1\" が指定されました。" },
			};
			for (int i = 0; i < cases.GetLength(0); i++)
				Assert.AreEqual(cases[i, 1], Assert.Throws<Exception>(() => Parse(cases[i, 0])).Message);
		}

		[Test]
		public void RelativePathsAndActiveFileIdAreKeptFullAndSubversionAsGiven()
		{
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try {
				// Relative paths are resolved against the current directory, even when the option
				// names the file before it appears. The "Subversion:" item is kept as written.
				OpenInfo info = Parse("-ActiveFileId=a.txt", "a.txt", "sub/?.*\\.txt", "Subversion:w/r.txt[HEAD]");
				Assert.AreEqual(new[] { Path.Combine(dir, "a.txt"), Path.Combine(dir, "sub/?.*\\.txt"), "Subversion:w/r.txt[HEAD]" },
					Array.ConvertAll(info.Groups[0].ItemGroups, g => g.Path));
				// The active file is named as the program names its text, by the full path.
				Assert.AreEqual(Path.Combine(dir, "a.txt"), info.ActiveFileId);
			} finally {
				Environment.CurrentDirectory = cwd;
			}
		}

		[Test]
		public void OpenInsertsTextsInOrderAndSetsActiveFileAndCaret()
		{
			string a = Write("a.txt", "a\n"), b = Write("b.txt", "b\nbb\n"), c = Write("c.txt", "c\n"), d = Write("d.txt", "d\n");
			DataManager data = new DataManager();
			ViewManager view = new ViewManager(data, new QueueInvoke());
			try {
				// With two views and c active, ViewFirst becomes 1, so b and c are shown.
				Parse("-ViewCount=2", a, b, c, "-ActiveFileId=" + c, "-CaretPos=(1,0)").Open(view, filters);
				Assert.AreEqual(new[] { a, b, c }, new[] { data.GetTextItem(0).Id, data.GetTextItem(1).Id, data.GetTextItem(2).Id });
				Assert.AreEqual(2, view.ViewCountMax);
				Assert.AreEqual(1, view.ViewFirst);
				Assert.AreSame(data.GetTextItem(2), view.ActiveTextItem);
				// The caret option is kept as the item's OriginalCaretPos.
				Assert.AreEqual(new TextPos(1, 0), view.ActiveTextItem.OriginalCaretPos);

				// A later open goes in at the active view, which is data index 2 here.
				Parse(d).Open(view, filters);
				Assert.AreEqual(d, data.GetTextItem(2).Id);
			} finally {
				view.Dispose();
				data.Dispose();
			}
		}

		[Test]
		public void BasePositionsAlignThreeTextsOnTheirDiffs()
		{
			DataManager data = new DataManager();
			QueueInvoke invoke = new QueueInvoke();
			ViewManager view = new ViewManager(data, invoke);
			ViewManagerEx ex = new ViewManagerEx(view);
			try {
				view.ViewCountMax = 3;
				data.Insert(0, new TextItem[] {
					new TextItem(new TextSource_String("t0", "a\nb\nc\nd")),
					new TextItem(new TextSource_String("t1", "x\na\nb\nc\nd")),
					new TextItem(new TextSource_String("t2", "y\ny\na\nb\nc\nd")) });
				int[] bases = new int[3];
				// Returns -1 before the data manager has started and the texts are loaded.
				Assert.AreEqual(-1, ex.GetBasePositionList(bases));
				data.Start();
				Assert.IsTrue(data.TemporaryReady(0, 3));
				// "a b c d" is each pair's longest run, and it starts 0, 1 and 2 lines down.
				Assert.AreEqual(6, ex.GetBasePositionList(bases));
				// Each base is the latest start minus that text's start: 2-0, 2-1 and 2-2. Each
				// base plus its text's line count gives 6: 2+4, 1+5 and 0+6.
				Assert.AreEqual(new[] { 2, 1, 0 }, bases);
			} finally {
				ex.Dispose();
				data.Dispose();
			}
		}
	}
}
