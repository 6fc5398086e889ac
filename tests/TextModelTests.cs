/*
 * These NUnit tests cover the text model: loading files through DataManager or TextItem.Ready,
 * detecting encodings, diffing, input filters, mapping positions and removing items. SetUp gives
 * each test a fresh temp directory, Write puts encoded bytes there, and TearDown deletes the
 * directory with its contents. Tests that start a DataManager dispose it in a finally block, so a
 * failed assert does not leave the loader running.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using NUnit.Framework;
using Belrovik.Config;
using SeldaDor;
using SeldaDor.Diff;
using SeldaDor.Text;
using SeldaDor.Utility;

namespace Belrovik.Tests
{
	public class TextModelTests
	{
		/// <summary>
		/// Temp directory for the current test, made anew by SetUp, so files from one test never
		/// reach another.
		/// </summary>
		string dir;

		[SetUp]
		public void SetUp()
		{
			// The "N" format gives 32 hex digits with no hyphens, so repeated runs get distinct
			// directory names.
			dir = Path.Combine(Path.GetTempPath(), "textmodel_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(dir, true);
		}

		string Write(string name, string text, Encoding encoding)
		{
			string path = Path.Combine(dir, name);
			// Encoding.GetBytes writes no preamble, so even the UTF-16 files carry no byte-order
			// mark and detection has only the bytes to go on.
			File.WriteAllBytes(path, encoding.GetBytes(text));
			return path;
		}

		static TextItem FileItem(string path)
		{
			return new TextItem(new TextSource_File(path));
		}

		[Test]
		public void LoaderThreadReadiesTextsEncodingsAndDiff()
		{
			// Shift_JIS on the left and UTF-8 without a BOM on the right, so detection must choose
			// a different encoding for each side.
			string left = Write("left.txt", "あいう\n共通\n左だけ\n終わり\n", Encoding.GetEncoding("shift_jis"));
			string right = Write("right.txt", "あいう\n共通\n右だけ\n追加\n終わり\n", new UTF8Encoding(false));
			DataManager manager = new DataManager();
			try {
				manager.Start();
				manager.Insert(0, new TextItem[] { FileItem(left), FileItem(right) });
				// Items and the diff are read only after TemporaryReady reports true for the two
				// items starting at index 0.
				Assert.IsTrue(manager.TemporaryReady(0, 2));

				TextItem l = manager.GetTextItem(0), r = manager.GetTextItem(1);
				// The trailing newline yields a final empty line, so four lines of text give five
				// entries.
				Assert.AreEqual(new[] { "あいう", "共通", "左だけ", "終わり", "" }, l.Text);
				Assert.AreEqual(new[] { "あいう", "共通", "右だけ", "追加", "終わり", "" }, r.Text);
				Assert.AreEqual("shift_jis", l.Encoding.WebName);
				Assert.AreEqual("utf-8", r.Encoding.WebName);

				TextDiff diff = manager.GetDiffItem(0);
				Assert.IsTrue(diff.IsReady);
				Assert.AreEqual(2, diff.line.Count);
				Assert.AreEqual(2, diff.line[0].sameCount);
				Assert.AreEqual(3, diff.line[1].leftPos);
				Assert.AreEqual(4, diff.line[1].rightPos);
				Assert.AreEqual(4, diff.LeftToRight(3));
			} finally {
				manager.Dispose();
			}
		}

		[Test]
		public void DetectionFollowsBomAndInvalidBytes()
		{
			string text = "漢字とかな\nabc\n";
			// Each encoding writes the text without a BOM, and the test expects the same text back
			// and the same code page.
			string[,] cases = {
				{ "euc-jp", "euc-jp" }, { "iso-2022-jp", "iso-2022-jp" }, { "utf-16", "utf-16" },
				{ "utf-16BE", "utf-16BE" },
			};
			for (int i = 0; i < cases.GetLength(0); i++) {
				Encoding e = Encoding.GetEncoding(cases[i, 0]);
				TextSource_File source = new TextSource_File(Write("c" + i + ".txt", text, e));
				Assert.AreEqual(text, source.Text, cases[i, 0]);
				Assert.AreEqual(e.CodePage, source.Encoding.CodePage, cases[i, 0]);
			}

			// A byte-order mark decides alone and is not part of the text.
			string bomPath = Path.Combine(dir, "bom.txt");
			File.WriteAllBytes(bomPath, new byte[] { 0xEF, 0xBB, 0xBF, 0x61 });
			TextSource_File bom = new TextSource_File(bomPath);
			Assert.AreEqual("a", bom.Text);
			// A single remaining candidate shows that the mark settled the encoding with no
			// alternatives kept.
			Assert.AreEqual(1, bom.FirstEncodingList.Length);
			Assert.AreEqual(Encoding.UTF8.CodePage, bom.Encoding.CodePage);

			// ASCII reads the same in several candidates; the status bar marks that with ▼, and
			// the rest stay in NextEncodingList for the encoding panel to cycle through.
			TextItem ascii = FileItem(Write("ascii.txt", "plain\n", Encoding.ASCII));
			ascii.Ready();
			Assert.AreEqual("shift_jis ▼", ascii.EncodingName);
			// The two candidate lists together hold as many entries as the full Japanese list.
			Assert.AreEqual(AppUtility.JapaneseEncodingList.Length,
				ascii.FirstEncodingList.Length + ascii.NextEncodingList.Length);
		}

		[Test]
		public void ReloadWithAutomaticAfterPinnedEncodingDetectsAgain()
		{
			// 現在の設定で再読込 with euc-jp, then with 自動選択, twice.
			TextItem item = FileItem(Write("u.txt", "漢字とかな\n", new UTF8Encoding(false)));
			item.Ready();
			// Two rounds show that switching back to automatic detection still works after it has
			// already been done once.
			for (int round = 0; round < 2; round++) {
				item.SetSourceEncoding(AppUtility.String_to_EncodingList("euc-jp"));
				// Each encoding change is followed by Release and then Ready, so the source is
				// read again with the new setting.
				item.Release();
				item.Ready();
				Assert.AreEqual("euc-jp", item.Encoding.WebName);
				item.SetSourceEncoding(AppUtility.String_to_EncodingList(null));
				item.Release();
				item.Ready();
				Assert.AreEqual(new[] { "漢字とかな", "" }, item.Text, "round " + round);
			}
		}

		[Test]
		public void InputFilterChangesTextAndMapsPositionsBack()
		{
			// The default "C++コメントを削除" filter: two rules, so the second maps through the first.
			InputFilter filter = new InputFilter("C++コメントを削除", new ReplaceRegex[] {
				new ReplaceRegex("//.*$", ""), new ReplaceRegex("[ \\t]+$", "") });
			// The third argument is an empty compare filter, so only the display filter changes
			// Text here.
			TextItem item = new TextItem(new TextSource_String("t", "x = 1; // c\ny z\n"), filter, new InputFilter());
			item.OriginalCaretPos = new TextPos(1, 2);
			item.Ready();

			Assert.AreEqual(new[] { "x = 1;", "y z", "" }, item.Text);
			Assert.AreEqual(new TextPos(1, 2), item.ToOriginalTextPos(new TextPos(1, 2)));
			// Worked numbers: in "x = 1; // c", the first rule cuts columns 7 to 10, leaving "x =
			// 1; ". The second rule then drops the space at column 6, so original column 9 lands
			// at column 6, the end of the filtered line.
			Assert.AreEqual(new TextPos(0, 6), item.FromOriginalTextPos(new TextPos(0, 9)));
			Assert.AreEqual(new TextPos(1, 2), item.CaretState.CaretPos.Pos);
			Assert.AreEqual(new TextPos(1, 2), item.OriginalCaretPos);

			// The compare filter leaves Text alone.
			TextItem spaces = new TextItem(new TextSource_String("s", "a b\tc"), new InputFilter(),
				new InputFilter("タブと空白を削除", new ReplaceRegex[] { new ReplaceRegex("[ \\t]*", "") }));
			spaces.Ready();
			Assert.AreEqual(new[] { "a b\tc" }, spaces.Text);
			Assert.AreEqual(new[] { "abc" }, spaces.CompareText);

			// The second rule's kept text starts inside text the first rule put in.
			TextItem chained = new TextItem(new TextSource_String("c", "a b"), new InputFilter("x",
				new ReplaceRegex[] { new ReplaceRegex("a", "XYZ"), new ReplaceRegex("XY", "") }), new InputFilter());
			chained.Ready();
			// "a b" becomes "XYZ b", then "Z b". The original 'b' at column 2 is still at column
			// 2.
			Assert.AreEqual(new[] { "Z b" }, chained.Text);
			Assert.AreEqual(new TextPos(0, 2), chained.FromOriginalTextPos(new TextPos(0, 2)));

			// A fresh list composes its first mapping onto its identity mapping.
			IntRangeMappingList fresh = new IntRangeMappingList();
			fresh.Add(new IntRangeMapping(0, 5, 3));
			// The expected 1 pins the source position that destination position 6 maps to after
			// the first Add.
			Assert.AreEqual(1, IntRangeMappingList.DestToSrc(fresh.MappingData, 6));
		}

		[Test]
		public void PositionsLinesAndCaretChanges()
		{
			TextPosMaker maker = new TextPosMaker("ab\ncd");
			Assert.AreEqual(new TextPos(0, 2), maker[2]);
			Assert.AreEqual(new TextPos(1, 0), maker[3]);

			// The caret moved to the other end of the same selection is a change.
			TextItem item = new TextItem(new TextSource_String("t", "abc"));
			item.Ready();
			TextRangeEx range = new TextRangeEx(new TextPosEx(0, 0, 0), new TextPosEx(0, 2, 0));
			item.CaretState = new CaretState(false, range);
			int changes = 0;
			// The handler is attached after the first assignment, so only the second assignment
			// can be counted.
			item.CaretStateChanged += (o, n) => changes++;
			item.CaretState = new CaretState(true, range);
			Assert.AreEqual(1, changes);
		}

		[Test]
		public void ChangedFileIsReadAgainAfterDetection()
		{
			string path = Write("c.txt", "old\n", Encoding.ASCII);
			TextSource_File source = new TextSource_File(path);
			string old = source.Text;
			File.WriteAllText(path, "new\n");
			// Moving the write time a minute ahead makes the change visible even if the rewrite
			// lands within the file system's timestamp resolution.
			File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
			Assert.IsTrue(source.IsObsolete);
			Assert.AreEqual("new\n", source.Text);
			// A string read earlier keeps the old content after the source rereads the file.
			Assert.AreEqual("old\n", old);
		}

		[Test]
		public void DefaultTrailingBlankFilterMakesLinesCompareEqual()
		{
			// Index 1 of the default filter list is taken, and the title assert guards that the
			// index still points at the trailing-blank filter.
			InputFilter filter = new InputFilterConfig().FilterList[1];
			Assert.AreEqual("行末の空白を削除", filter.Title);
			DataManager manager = new DataManager();
			try {
				manager.Start();
				manager.Insert(0, new TextItem[] {
					new TextItem(new TextSource_String("a", "alpha\nbeta \t \n"), new InputFilter(), filter),
					new TextItem(new TextSource_String("b", "alpha\nbeta\n"), new InputFilter(), filter) });
				Assert.IsTrue(manager.TemporaryReady(0, 2));
				// With the compare filter trimming "beta \t ", the two texts compare equal and the
				// diff holds a single entry, where the differing files in the first test produced
				// two.
				Assert.AreEqual(1, manager.GetDiffItem(0).line.Count);
			} finally {
				manager.Dispose();
			}
		}

		[Test]
		public void MissingFileReachesErrorAndFixErrorRemovesIt()
		{
			string exists = Write("a.txt", "a\n", Encoding.ASCII);
			DataManager manager = new DataManager();
			// The handler signals this event so the test can wait, with a timeout, for the missing
			// file to raise an error.
			AutoResetEvent error = new AutoResetEvent(false);
			manager.ErrorOccured += delegate { error.Set(); };
			try {
				manager.Start();
				manager.Insert(0, new TextItem[] { FileItem(exists), FileItem(Path.Combine(dir, "none.txt")) });
				// Loading is requested through SetViewRange here rather than TemporaryReady.
				manager.SetViewRange(0, 2);
				Assert.IsTrue(error.WaitOne(10000));
				StringAssert.Contains("none.txt", manager.PopErrorMessage());

				// After FixError the failing item is gone, so the count drops from 2 to 1 and the
				// remaining item still loads.
				manager.FixError();
				Assert.AreEqual(1, manager.Count);
				Assert.IsTrue(manager.TemporaryReady(0, 1));
				Assert.AreEqual(new[] { "a", "" }, manager.GetTextItem(0).Text);
			} finally {
				manager.Dispose();
			}
		}

		[Test]
		public void LoadErrorEndsTemporaryReadyAndDisposeEndsTheLoader()
		{
			DataManager manager = new DataManager();
			manager.Start();
			manager.Insert(0, new TextItem[] { FileItem(Write("a.txt", "a\n", Encoding.ASCII)), FileItem(Path.Combine(dir, "none.txt")) });
			bool ready = true;
			// TemporaryReady runs on a background thread, so a hang fails the Join timeout instead
			// of blocking the test run.
			Thread wait = new Thread(() => ready = manager.TemporaryReady(0, 2));
			wait.IsBackground = true;
			wait.Start();
			Assert.IsTrue(wait.Join(10000));
			Assert.IsFalse(ready);

			// The error is still pending when the manager is disposed.
			Thread loader = (Thread)typeof(DataManager).GetField("internalThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(manager);
			manager.Dispose();
			Assert.IsTrue(loader.Join(10000));
		}

		[Test]
		public void RemoveRaisesEventsAndKeepsTextsAndDiffsInterleaved()
		{
			DataManager manager = new DataManager();
			TextItem[] items = new TextItem[4];
			for (int i = 0; i < items.Length; i++)
				items[i] = new TextItem(new TextSource_String("t" + i, "x"));
			// Inserting items 1 and 2 at index 1 between items 0 and 3 puts all four in order 0 to
			// 3.
			manager.Insert(0, new TextItem[] { items[0], items[3] });
			manager.Insert(1, new TextItem[] { items[1], items[2] });
			string log = "";
			// Each entry records the count, so the log shows four items before removal and two
			// after.
			manager.BeforeRemove += (index, length) => log += "before " + index + "," + length + "," + manager.Count + ";";
			manager.AfterRemove += (index, length) => log += "after " + index + "," + length + "," + manager.Count + ";";

			manager.Remove(1, 2);
			Assert.AreEqual("before 1,2,4;after 1,2,2;", log);
			Assert.AreSame(items[0], manager.GetTextItem(0));
			Assert.AreSame(items[3], manager.GetTextItem(1));
			// After the middle two items are removed, index 0 still holds a TextDiff for the
			// now-adjacent items 0 and 3.
			Assert.IsInstanceOf<TextDiff>(manager.GetDiffItem(0));

			manager.Remove(1, 1);
			Assert.AreEqual(1, manager.Count);
			Assert.AreSame(items[0], manager.GetTextItem(0));
		}

		[Test]
		public void AppUtilityNamesAndFolders()
		{
			// The "(&O)..." suffix and the & mnemonic marker are both stripped.
			Assert.AreEqual("開く", AppUtility.NormalizeCommandName("開く(&O)..."));
			Assert.AreEqual("File", AppUtility.NormalizeCommandName("&File"));
			Assert.AreEqual(AppUtility.JapaneseEncodingList, AppUtility.String_to_EncodingList(null));
			// The "Shift-JIS" spelling resolves to code page 932.
			Assert.AreEqual(932, AppUtility.String_to_EncodingList("Shift-JIS")[0].CodePage);
			Encoding[] back = AppUtility.EncodingName_to_Encoding(
				AppUtility.Encoding_to_EncodingName(AppUtility.JapaneseEncodingList));
			for (int i = 0; i < back.Length; i++)
				Assert.AreEqual(AppUtility.JapaneseEncodingList[i].CodePage, back[i].CodePage);

			// HOME is saved and restored in finally, because the user and config paths are
			// expected to follow it.
			string home = Environment.GetEnvironmentVariable("HOME");
			try {
				Environment.SetEnvironmentVariable("HOME", dir);
				StringAssert.StartsWith(dir, AppUtility.GetUserDirPath());
				Assert.AreEqual(AppUtility.GetUserDirPath(), Path.GetDirectoryName(AppUtility.GetConfigFilePath()));
			} finally {
				Environment.SetEnvironmentVariable("HOME", home);
			}
		}

		[Test]
		public void SingleByteColumnCountsFullWidthAsTwo()
		{
			TextItem item = new TextItem(new TextSource_String("t", "aあｱ\tb"));
			item.Ready();
			// Worked numbers: a counts 1, あ counts 2 and half-width ｱ counts 1, so column 3 lands
			// at single-byte column 4. The expected 3 below matches あ plus ｱ.
			Assert.AreEqual(4, item.ToSingleByteColumn(new TextPos(0, 3)));
			Assert.AreEqual(3, TextUtility.GetColumnSize("aあｱ\tb", 1, 3));
		}
	}
}
