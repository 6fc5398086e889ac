/*
 * Drives the main window, its dialogs and the settings classes end to end. SetUp points HOME at a
 * fresh temporary folder, so config.xml and history.xml are written there, and TearDown restores
 * HOME and deletes the folder. Find walks the control tree, and WaitFor pumps messages until a
 * condition holds or 20 seconds pass. Menu clicks that open modal dialogs are answered by a
 * WinForms timer, whose Tick runs inside the dialog's own message loop while PerformClick waits.
 * Other tests check AppConfig and MenuShortcutConfig round trips, InputFilterEditor moves, and the
 * private state of AppMgr's second-launch handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using Belrovik.Config;
using Belrovik.Forms;

namespace Belrovik.Tests
{
	[Apartment(ApartmentState.STA)]
	public class MainWindowTests
	{
		string home;
		string oldHome;

		[SetUp]
		public void SetUp()
		{
			home = Path.Combine(Path.GetTempPath(), "mainwindow_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			oldHome = Environment.GetEnvironmentVariable("HOME");
			Environment.SetEnvironmentVariable("HOME", home);
		}

		[TearDown]
		public void TearDown()
		{
			Environment.SetEnvironmentVariable("HOME", oldHome);
			Directory.Delete(home, true);
		}

		/// <summary>
		/// Depth-first search: each matching child is yielded before that child's descendants. The
		/// lazy enumeration rescans the current tree every time it is enumerated.
		/// </summary>
		static IEnumerable<T> Find<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T)
					yield return (T)c;
				foreach (T t in Find<T>(c))
					yield return t;
			}
		}

		/// <summary>
		/// Evaluates the condition once more after the loop, so a condition that becomes true right
		/// at the deadline still counts.
		/// </summary>
		static bool WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		[Test]
		public void MainForm_OpensTwoFilesSideBySide_JumpsToDiff_SavesOnClose()
		{
			string a = Path.Combine(home, "a.txt");
			string b = Path.Combine(home, "b.txt");
			File.WriteAllText(a, "same\nleft\nsame2\n");
			File.WriteAllText(b, "same\nright\nsame2\n");
			new AppMgr();

			MainForm form = new MainForm(new string[] { a, b });
			try
			{
				MainView mainView = new List<MainView>(Find<MainView>(form))[0];
				Assert.IsTrue(WaitFor(() => new List<TextView>(Find<TextView>(mainView)).FindAll(v => v.Visible && v.IsReadyEx).Count == 2));
				Assert.AreEqual(2, mainView.ViewManager.ViewCount);

				// 次の相違行 (F3) selects the differing line of the active text.
				mainView.Cmd_FindNext();
				Assert.AreEqual(1, mainView.ViewManager.ActiveTextItem.CaretState.Range.Begin.Line);
				Assert.AreEqual(2, mainView.ViewManager.ActiveTextItem.CaretState.Range.End.Line);
			}
			finally
			{
				form.Close();
				form.Dispose();
			}
			// These checks run after Close and Dispose, so the settings and history must be
			// written while the form shuts down.
			Assert.IsTrue(File.Exists(Path.Combine(home, ".config/Belrovik/config.xml")));
			Assert.IsTrue(File.ReadAllText(Path.Combine(home, ".config/Belrovik/history.xml")).Contains("b.txt"));
		}

		[Test]
		public void FileOutput_TxtNameUnderAllFiles_ReportsTheVisibleFilesAfterARangeMove()
		{
			string[] files = new string[3];
			for (int i = 0; i < 3; i++)
				File.WriteAllText(files[i] = Path.Combine(home, i + ".txt"), i < 2 ? "same\nx\n" : "same\ny\n");
			string report = Path.Combine(home, "report.log");
			new AppMgr();
			MainForm form = new MainForm(files);
			try
			{
				MainView mainView = new List<MainView>(Find<MainView>(form))[0];
				Assert.IsTrue(WaitFor(() => new List<TextView>(Find<TextView>(mainView)).Exists(v => v.Visible && v.IsReadyEx)));
				// Moving the range by one makes files 1 and 2 the visible pair, which are the two
				// files the report below names.
				Assert.AreEqual(1, mainView.ViewManager.MoveViewRange(1));

				// The save dialog opens on 全てのファイル (*.*). Mono's dialog: the name goes in its one
				// editable combo box, and its accept button saves.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				// The timer is stopped before the dialog is answered, so a later tick cannot act
				// on another modal form.
				timer.Tick += delegate
				{
					foreach (Form dialog in Application.OpenForms)
						if (dialog.Modal)
						{
							timer.Stop();
							new List<ComboBox>(Find<ComboBox>(dialog)).Find(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = report;
							dialog.AcceptButton.PerformClick();
							return;
						}
				};
				timer.Start();
				((MenuItem)typeof(MainForm).GetField("menuItem_File_Output", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form)).PerformClick();
				// \r is removed so the comparison works whether the report is written with CRLF or
				// LF line ends.
				Assert.AreEqual(string.Format("**** {0}:0\nsame\nx\n\n**** {1}:0\nsame\ny\n\n****\n\n", files[1], files[2]), File.ReadAllText(report).Replace("\r", ""));
			}
			finally
			{
				form.Close();
				form.Dispose();
			}
		}

		[Test]
		public void OtherEncoding_UnknownNameIsRefusedAndNotStored()
		{
			new AppMgr();
			MainForm form = new MainForm(new string[0]);
			try
			{
				// The name dialog gets an unknown name and OK; the error box that follows is closed.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				// The first tick answers the encoding dialog; a later tick finds the next modal
				// form, the error box, stops the timer and closes it.
				timer.Tick += delegate
				{
					foreach (Form dialog in Application.OpenForms)
						if (dialog.Modal)
						{
							if (dialog is SelectEncodingForm)
							{
								((SelectEncodingForm)dialog).textBox_Encoding.Text = "no-such-encoding";
								dialog.AcceptButton.PerformClick();
							}
							else
							{
								timer.Stop();
								dialog.Close();
							}
							return;
						}
				};
				timer.Start();
				((MenuItem)typeof(MainForm).GetField("menuItem_Config_Encoding_others", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
				AppConfig config = (AppConfig)typeof(MainForm).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				// Null means no open encoding was stored, so the refused name left the setting
				// unchanged.
				Assert.IsNull(config.DataManagerConfig.OpenEncoding);
			}
			finally
			{
				form.Close();
				form.Dispose();
			}
		}

		[Test]
		public void AppConfig_FirstStartDefaults_SaveAndLoadBack()
		{
			// HOME is empty here, so Load has no file and returns the defaults checked below.
			AppConfig config = AppConfig.Load();
			Assert.AreEqual(2, config.ViewManagerConfig.ViewCountMax_Default);
			Assert.AreEqual(5, config.DataManagerConfig.CacheRange);
			Assert.IsTrue(config.MainViewConfig.ShowTitle);
			Assert.AreNotEqual(config.ViewDrawConfig.Background_DiffHalf1, config.ViewDrawConfig.Background_DiffHalf2);

			config.ViewDrawConfig.TabSize = 7;
			config.DataManagerConfig.OpenEncoding = "euc-jp";
			config.MainViewConfig.SyncVScrollMode = SyncVScrollMode.Cursor;
			// Fields are assigned without new, so ShortcutItem is a struct.
			ShortcutItem item;
			item.Command = "ファイル.開く";
			item.Key = new ShortcutKey(Keys.F7, Keys.Control | Keys.Shift);
			config.MenuShortcutConfig.ItemList = new ShortcutItem[] { item };
			config.Save();

			AppConfig loaded = AppConfig.Load();
			Assert.AreEqual(7, loaded.ViewDrawConfig.TabSize);
			Assert.AreEqual("euc-jp", loaded.DataManagerConfig.OpenEncoding);
			Assert.AreEqual(SyncVScrollMode.Cursor, loaded.MainViewConfig.SyncVScrollMode);
			Assert.IsTrue(loaded.MenuShortcutConfig.ItemList[0].Key == item.Key);
			// Control+Shift with F7 maps to the WinForms Shortcut.CtrlShiftF7 value.
			Assert.AreEqual(Shortcut.CtrlShiftF7, loaded.MenuShortcutConfig.ItemList[0].Key.Shortcut);
		}

		[Test]
		public void ConfigForm_CancelLeavesTheSettings()
		{
			new AppMgr();
			MainForm form = new MainForm(new string[0]);
			try
			{
				AppConfig config = (AppConfig)typeof(MainForm).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				// The dialog is built directly and never shown; its event handlers are called
				// through reflection.
				ConfigForm dialog = new ConfigForm(Find<MainView>(form).First(), Find<OutlineView>(form).First(), config, form.Menu);
				Action<string, object[]> call = (name, args) => typeof(ConfigForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, args);
				dialog.Controls.Find("textBox_TabSize", true)[0].Text = "3";
				// The validating handler copies the text box value into the dialog's own
				// AppConfig, which differs from the form's config.
				call("textBox_TabSize_Validating", new object[] { null, new System.ComponentModel.CancelEventArgs() });
				Assert.AreEqual(3, dialog.AppConfig.ViewDrawConfig.TabSize);
				call("button_Cancel_Click", new object[] { null, EventArgs.Empty });
				// After Cancel, the form's config still holds 4, the TabSize it had before the
				// dialog opened.
				Assert.AreEqual(4, config.ViewDrawConfig.TabSize);
			}
			finally
			{
				form.Close();
				form.Dispose();
			}
		}

		[Test]
		public void InputFilterEditor_UpDownKeepEveryFilterAndRule()
		{
			InputFilterConfig config = new InputFilterConfig();
			InputFilterEditor editor = new InputFilterEditor(config);
			editor.Show();
			ListView filters = (ListView)editor.Controls.Find("listViewFilterSet", true)[0];
			ListView rules = (ListView)editor.Controls.Find("listViewRegexList", true)[0];
			Action<string> call = name => typeof(InputFilterEditor).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);

			// Filter trace: XML moves up from index 4 to 3; the filter at 2 then goes up to 1,
			// down to 2, and down to 3, past XML, leaving XML at 2 as asserted below.
			filters.Items[4].Selected = true;	// XML, the last
			// Rule trace in XML: \r goes from 1 to 0, then back to 1, then to 2, ending after \n.
			rules.Items[1].Selected = true;		// \r up, then down past \n
			call("Regex_Up");
			call("Regex_Down");
			call("Regex_Down");
			call("Filter_Up");
			filters.Items[2].Selected = true;	// タブと空白を削除, a middle one
			call("Filter_Up");
			call("Filter_Down");
			call("Filter_Down");
			editor.Close();

			Assert.AreEqual(new[] { "なし", "行末の空白を削除", "XML", "タブと空白を削除", "C++コメントを削除" },
				Array.ConvertAll(config.FilterList, f => f.Title));
			Assert.AreEqual(2, config.FilterList[4].RegexList.Length);
			// filters[2] is XML after the moves, and its first three patterns show the final rule
			// order.
			Assert.AreEqual(new[] { "^[\\t ]+", "\\n", "\\r" },
				config.FilterList[2].RegexList.Take(3).Select(r => r.Pattern));
		}

		[Test]
		public void MenuShortcut_EnumSetInvokeAndRemoveObsolete()
		{
			int clicked = 0;
			MainMenu menu = new MainMenu();
			MenuItem file = new MenuItem("ファイル(&F)");
			MenuItem open = new MenuItem("開く(&O)...", (s, e) => clicked++);
			open.Shortcut = Shortcut.CtrlO;
			file.MenuItems.Add(open);
			file.MenuItems.Add(new MenuItem("-"));
			file.MenuItems.Add(new MenuItem("閉じる(&C)"));
			menu.MenuItems.Add(file);

			MenuShortcutConfig config = new MenuShortcutConfig();
			ShortcutItem obsolete;
			obsolete.Command = "ファイル.消えた";
			obsolete.Key = new ShortcutKey(Keys.F2, Keys.None);
			config.ItemList = new ShortcutItem[] { obsolete };
			// No menu item matches "ファイル.消えた", so the entry is removed.
			config.RemoveObsoleteItems(menu);
			Assert.AreEqual(0, config.ItemList.Length);

			// Only the command with a built-in shortcut is taken over.
			config.GetMenuShortcut(menu);
			Assert.AreEqual(1, config.ItemList.Length);
			// The command name is the menu texts joined by a dot, with access-key markers such as
			// "(&F)" and the trailing "..." left out.
			Assert.AreEqual("ファイル.開く", config.ItemList[0].Command);
			Assert.IsTrue(config.ItemList[0].Key == new ShortcutKey(Keys.O, Keys.Control));

			config.ItemList[0].Key = new ShortcutKey(Keys.F9, Keys.Shift);
			config.SetMenuShortcut(menu);
			Assert.AreEqual(Shortcut.ShiftF9, open.Shortcut);

			// A key saved as none clears the menu's shortcut.
			config.ItemList[0].Key = ShortcutKey.None;
			config.SetMenuShortcut(menu);
			Assert.AreEqual(Shortcut.None, open.Shortcut);

			// Invoke finds the item by its command name and clicks it, which runs the handler
			// once.
			Assert.IsTrue(config.ItemList[0].Invoke(menu));
			Assert.AreEqual(1, clicked);
		}

		[Test]
		public void AppMgr_ServerStartedByInitRunsSettingChangesBeforeReturning()
		{
			Directory.CreateDirectory(Path.Combine(home, ".config/Belrovik/singleton"));
			AppMgr server = new AppMgr();
			// Init runs on its own thread because it only returns after Exit; the Join in the
			// finally block waits for that.
			Thread init = new Thread(() => server.Init(new string[0]));
			init.Start();
			FieldInfo watcher = typeof(AppMgr).GetField("watcher", BindingFlags.NonPublic | BindingFlags.Instance);
			// A non-null mutexTreadEvent shows that Init has set up its server state.
			Assert.IsTrue(WaitFor(() => typeof(AppMgr).GetField("mutexTreadEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server) != null));
			try
			{
				// Each setter call must create or drop the watcher before it returns, with no
				// message pumping in between.
				server.IsExistParamFolder = false;
				Assert.IsNull(watcher.GetValue(server));
				server.IsExistParamFolder = true;
				Assert.IsNotNull(watcher.GetValue(server));
			}
			finally
			{
				server.IsExistParamFolder = false;
				server.Exit();
				Assert.IsTrue(init.Join(10000));
			}
		}

		[Test]
		public void History_SaveFailureReleasesTheFileLock()
		{
			// A folder with the history file's name makes every save fail.
			Directory.CreateDirectory(Path.Combine(home, ".config/Belrovik/history.xml"));
			Assert.Catch(() => new History().Clear());
			// A second History on another thread must get past the lock within 10 seconds, which
			// it can only do if the failed save released it.
			Thread other = new Thread(() => { try { new History().Clear(); } catch (Exception) { } });
			other.Start();
			Assert.IsTrue(other.Join(10000));
		}

		[Test]
		public void AppMgr_HandsSecondLaunchArgumentsToTheFirst()
		{
			string[] received = null;
			ManualResetEvent done = new ManualResetEvent(false);
			AppMgr server = new AppMgr();
			server.MainEvent += args => { received = args; done.Set(); };
			// Setting this to true on the first instance makes it listen for a second launch's
			// arguments.
			server.IsExistParamFolder = true;
			try
			{
				AppMgr client = new AppMgr();
				client.MainEvent += args => Assert.Fail("handled by the second launch");
				client.Init(new string[] { "x.txt", "-ViewCount=3" });

				Assert.IsTrue(done.WaitOne(10000));
				// The relative file name arrives as a full path resolved against the client's
				// current directory, and the option arrives unchanged.
				Assert.AreEqual(new string[] { Path.GetFullPath("x.txt"), "-ViewCount=3" }, received);
			}
			finally
			{
				server.IsExistParamFolder = false;
				server.Exit();
			}
		}
	}
}
