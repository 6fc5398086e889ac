/*
 * Holds the application's persisted settings as a tree of plain objects with public fields.
 * AppConfig.Save and AppConfig.Load write and read them as one XML file through XmlSerializer,
 * guarded by a named mutex so several processes do not touch the file at once. AppConfig.Clone
 * makes a copy whose dialog-edited parts are independent. FindConfig carries the find options and
 * also runs the search over a TextItem's lines, optionally limited to the line ranges between
 * groups of the left and right TextDiff. InputFilterConfig and MenuShortcutConfig tie their
 * settings to WinForms menus: the first builds radio items and tracks the chosen filter ids, the
 * second matches dot-joined menu paths to stored keys.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using SeldaDor.Text;
using SeldaDor.Diff;
using SeldaDor;
using static SeldaDor.ViewManager;
using SeldaDor.Utility;

namespace Belrovik.Config {

	/// <summary>
	/// All fields are value types, so the MemberwiseClone in Clone yields a fully independent copy.
	/// </summary>
	public class WindowState {

		public bool		IsMaximize;
		public Size		Size = new Size(800, 600);
		public Point		Position;
		public bool		RestorePosition = false;

		public int		AllFileViewHeight = 8;
		public bool		AllFileViewHeight_Locked = false;

		public WindowState Clone() {
			return (WindowState)this.MemberwiseClone();
		}
	}

	public class MainFormConfig {
		public enum CaretTextTypes {
			ByCharCount,
			ByWidth
		}
		public CaretTextTypes CaretTextType = CaretTextTypes.ByCharCount;
	}

	public class CmdLineInputFormConfig {
		public string[] LastCommandLine;
		public Size WindowSize = new Size(-1, -1);

		/// <summary>
		/// Starts LastCommandLine as an empty array rather than null, so readers can enumerate it
		/// before anything is saved.
		/// </summary>
		public CmdLineInputFormConfig() {
			this.LastCommandLine = new string[0];
		}
	}

	public class AppConfig {

		public MainFormConfig		MainFormConfig					= new MainFormConfig();
		public WindowState			MainWindowState					= new WindowState();
		public Belrovik.Forms.MainView.MainViewConfig		MainViewConfig					= new Belrovik.Forms.MainView.MainViewConfig();
		public DataManagerConfig	DataManagerConfig				= DataManagerConfig.Default;
		public ViewManagerConfig	ViewManagerConfig				= ViewManagerConfig.Default;
		public ViewDrawConfig		ViewDrawConfig					= new ViewDrawConfig();
		public Belrovik.Forms.OutlineViewConfig	OutlineViewConfig				= new Belrovik.Forms.OutlineViewConfig();
		public Belrovik.Forms.LineCompViewConfig	LineCompViewConfig				= new Belrovik.Forms.LineCompViewConfig();
		public ExternalToolConfig	ExternalToolConfig				= new ExternalToolConfig();
		public Size					ErrorWindowSize					= new Size(-1, -1);
		public DebugConfig			DebugConfig						= new DebugConfig();
		public MenuShortcutConfig	MenuShortcutConfig				= new MenuShortcutConfig();
		public FindConfig			FindConfig						= new FindConfig();
		public InputFilterConfig	InputFilterConfig				= new InputFilterConfig();
		public CmdLineInputFormConfig	CmdLineInputFormConfig			= new CmdLineInputFormConfig();
		public string				ManualPath						= "README.txt";

		/// <summary>
		/// The members the settings dialog edits are copied; the two settings structs are copied by
		/// value. DebugConfig, InputFilterConfig, MainFormConfig, FindConfig and
		/// CmdLineInputFormConfig are shared with this instance.
		/// </summary>
		public AppConfig Clone() {
			// MemberwiseClone copies every field reference, so each member that must not be shared
			// with this instance is replaced by its own Clone on the following lines.
			AppConfig newConfig = (AppConfig)this.MemberwiseClone();

			newConfig.MainWindowState = MainWindowState.Clone();
			newConfig.MainViewConfig = MainViewConfig.Clone();
			newConfig.OutlineViewConfig = OutlineViewConfig.Clone();
			newConfig.LineCompViewConfig = LineCompViewConfig.Clone();

			newConfig.ViewDrawConfig = this.ViewDrawConfig.Clone();

			newConfig.ExternalToolConfig = this.ExternalToolConfig.Clone();
			newConfig.MenuShortcutConfig = this.MenuShortcutConfig.Clone();

			return newConfig;
		}

		/// <summary>
		/// Lazily created named mutex; because the name is system-wide rather than per object,
		/// other running copies of the program that open it wait on the same lock around reading
		/// and writing the config file.
		/// </summary>
		static Mutex fileLockValue = null;
		static Mutex fileLock {
			get {
				// Locking on the type object makes the null check and creation atomic, so two
				// threads cannot each create their own Mutex.
				lock(typeof(AppConfig)) {
					if(fileLockValue == null) {
						fileLockValue = new Mutex(false, "Belrovik_ConfigFileLock");
					}
					return fileLockValue;
				}
			}
		}

		public void Save() {
			try {
				// Blocks until no other holder of the named mutex is reading or writing the file;
				// the outer finally releases it even when serialization throws.
				fileLock.WaitOne();

				string dir = AppUtility.GetUserDirPath();
				// The user directory may not exist on first save, and the writer cannot open a
				// file in a missing directory.
				if(Directory.Exists(dir) == false) {
					Directory.CreateDirectory(dir);
				}
				XmlTextWriter xw = new XmlTextWriter(AppUtility.GetConfigFilePath(), Encoding.UTF8);

				XmlSerializer xs = new XmlSerializer(typeof(AppConfig));

				try {
					// Public fields of the whole object tree are written, so a public field added
					// to any of these config classes becomes part of the file.
					xs.Serialize(xw, this);
				} finally {
					xw.Close();
				}
			} finally {
				fileLock.ReleaseMutex();
			}
		}

		public static AppConfig Load() {
			try {
				fileLock.WaitOne();

				string path = AppUtility.GetConfigFilePath();
				// No file yet means first run: the field initializers of a fresh instance serve as
				// the defaults.
				if(File.Exists(path) == false) {
					return new AppConfig();
				}
				StreamReader sr = new StreamReader(path, Encoding.UTF8);
				XmlTextReader xr = new XmlTextReader(sr);
				// With no resolver, the reader does not fetch external DTDs or entities referenced
				// by the file.
				xr.XmlResolver = null;

				XmlSerializer xs = new XmlSerializer(typeof(AppConfig));

				AppConfig retConfig;
				try {
					// XmlSerializer runs the parameterless constructors first, so a field missing
					// from an older file keeps its initializer default instead of becoming empty.
					retConfig = xs.Deserialize(xr) as AppConfig;
				} finally {
					xr.Close();
				}

				return retConfig;
			} finally {
				fileLock.ReleaseMutex();
			}
		}

	}

	/// <summary>
	/// Color kept as three int channels that serialize as plain elements; ToColor passes them to
	/// Color.FromArgb, which throws ArgumentException for a channel outside 0 to 255.
	/// </summary>
	public struct ColorInfo {
		public int R;
		public int G;
		public int B;

		public ColorInfo(int r, int g, int b){
			this.R = r;
			this.G = g;
			this.B = b;
		}

		public ColorInfo(Color color) : this(color.R, color.G, color.B) {
		}

		public Color ToColor() {
			return Color.FromArgb(R, G, B);
		}
	}

	public class ExternalToolConfig {

		public struct ToolItem {
			public string	Name;
			public string	Path;
			public bool		Visible;
			public string	Args;

			public ToolItem(string name, string path, string args, bool visible) {
				Name = name;
				Path = path;
				Args = args;
				Visible = visible;
			}
		}

		public ToolItem[] ToolList;

		/// <summary>
		/// The defaults are two entries; the one named Subversion is what SvnPath finds.
		/// </summary>
		public ExternalToolConfig() {
			ToolList = new ToolItem[] {
				new ToolItem("エディタで開く(&E)",		@"%SystemRoot%\system32\notepad.exe",	"\"$(PATH)\"",	true),
				new ToolItem("Subversion",				@"svn",									"",				false),
			};
		}

		public ExternalToolConfig Clone() {
			ExternalToolConfig newConfig = new ExternalToolConfig();
			// ToolItem is a struct of strings and a bool, so cloning the array copies each entry's
			// values and the two lists can be edited separately.
			newConfig.ToolList = (ToolItem[])this.ToolList.Clone();
			newConfig.SvnLogEncoding = SvnLogEncoding;
			return newConfig;
		}

		public string SvnLogEncoding  = "";

		/// <summary>
		/// Returns the Path of the first tool whose Name is exactly Subversion, or null when none
		/// matches, so renaming that entry hides it from this property.
		/// </summary>
		public string SvnPath {
			get {
				foreach(ToolItem item in this.ToolList) {
					if(item.Name == "Subversion") {
						return item.Path;
					}
				}
				return null;
			}
		}
	}

	/// <summary>
	/// The public fields are the saved search options; the private regex is rebuilt from them at
	/// the start of each search and is not serialized.
	/// </summary>
	public class FindConfig : Finder {
		public string Text = "";
		public bool NoIgnoreCase = false;
		public bool InDiffRange = false;
		public bool OverFile = false;
		public bool UseRegex = false;

		System.Text.RegularExpressions.Regex regex = null;

		/// <summary>
		/// Returns NotReady when the text or a diff is not loaded, Ok with caret set to the hit, or
		/// a NotFound result whose kind tells the caller whether to go on to another file, as
		/// chosen by OverFile.
		/// </summary>
		public FindResult FindNext(TextItem item, TextDiff left, TextDiff right, bool fromHead, out CaretState caret) {
			caret = CaretState.Empty;
			if(item.IsReady == false) {
				return FindResult.NotReady;
			}

			ReadyRegex(System.Text.RegularExpressions.RegexOptions.None);

			TextPosEx beginPos;
			if(fromHead) {
				beginPos = new TextPosEx(0, 0, 0);
			} else {
				// Starting from the end of the current selection keeps the match already selected
				// from being found again.
				beginPos = item.CaretState.Range.End;
			}

			if(InDiffRange) {
				// A missing neighbour diff is replaced by TextDiff.CreateDummyDiff for this item
				// so both group walks below have data to step through.
				if(left == null) {
					left = TextDiff.CreateDummyDiff(item);
				}
				if(right == null) {
					right = TextDiff.CreateDummyDiff(item);
				}
				if(left.IsReady == false || right.IsReady == false) {
					return FindResult.NotReady;
				}
				// For group g, the lines from line[g].rightPos (or leftPos) plus sameCount up to
				// line[g+1]'s position are searched, which skips the sameCount lines counted for
				// each group.
				int leftGroupId = left.RightInfo.ToGroup(beginPos.Line);
				int rightGroupId = right.LeftInfo.ToGroup(beginPos.Line);
				while(beginPos.Line < item.Text.Length) {
					int leftGroupEndLine = left.line[leftGroupId].rightPos + left.line[leftGroupId].sameCount;
					int rightGroupEndLine = right.line[rightGroupId].leftPos + right.line[rightGroupId].sameCount;

					if(leftGroupEndLine < rightGroupEndLine) {
						beginPos = TextPosEx.Max(beginPos, new TextPosEx(leftGroupEndLine, 0, 0));
						leftGroupId++;
						if(Impl_FindNext(item, beginPos, left.line[leftGroupId].rightPos, out caret)) {
							return FindResult.Ok;
						}
						beginPos = TextPosEx.Max(beginPos, new TextPosEx(left.line[leftGroupId].rightPos, 0, 0));
					} else {
						beginPos = TextPosEx.Max(beginPos, new TextPosEx(rightGroupEndLine, 0, 0));
						rightGroupId++;
						if(Impl_FindNext(item, beginPos, right.line[rightGroupId].leftPos, out caret)) {
							return FindResult.Ok;
						}
						beginPos = TextPosEx.Max(beginPos, new TextPosEx(right.line[rightGroupId].leftPos, 0, 0));
					}
				}
			} else {
				// Without the diff restriction the rest of the text, up to its last line, is
				// searched.
				if(Impl_FindNext(item, beginPos, item.Text.Length, out caret)) {
					return FindResult.Ok;
				}
			}

			if(OverFile) {
				return FindResult.NotFound_Continue;
			} else {
				return FindResult.NotFound_Stop;
			}
		}

		public FindResult FindPrev(TextItem item, TextDiff left, TextDiff right, bool fromFoot, out CaretState caret) {
			caret = CaretState.Empty;
			if(item.IsReady == false) {
				return FindResult.NotReady;
			}

			ReadyRegex(System.Text.RegularExpressions.RegexOptions.RightToLeft);

			TextPosEx beginPos;
			if(fromFoot) {
				beginPos = item.LastTextPos;
			} else {
				// Starting at the selection's beginning keeps the selected match from being found
				// again.
				beginPos = item.CaretState.Range.Begin;
			}

			if(InDiffRange) {
				if(left == null) {
					left = TextDiff.CreateDummyDiff(item);
				}
				if(right == null) {
					right = TextDiff.CreateDummyDiff(item);
				}
				if(left.IsReady == false || right.IsReady == false) {
					return FindResult.NotReady;
				}
				int leftGroupId = left.RightInfo.ToGroup(beginPos.Line);
				int rightGroupId = right.LeftInfo.ToGroup(beginPos.Line);

				// When beginPos lies at or before the end of the current group's run, the range
				// following that group is not behind the caret, so the walk starts one group
				// earlier.
				if(beginPos <= new TextPosEx(left.line[leftGroupId].rightPos + left.line[leftGroupId].sameCount, 0, 0)) {
					leftGroupId--;
				}
				if(beginPos <= new TextPosEx(right.line[rightGroupId].leftPos + right.line[rightGroupId].sameCount, 0, 0)) {
					rightGroupId--;
				}

				while(leftGroupId >= 0 || rightGroupId >= 0) {
					int leftGroupBeginLine = left.line[leftGroupId + 1].rightPos;
					int rightGroupBeginLine = right.line[rightGroupId + 1].leftPos;

					int beginLine;
					// Walking backward, the side whose next group begins later is searched first;
					// once the right index drops below 0 the left side is used.
					if(leftGroupBeginLine > rightGroupBeginLine || rightGroupId < 0) {
						beginPos = TextPosEx.Min(beginPos, new TextPosEx(leftGroupBeginLine, 0, 0));
						beginLine = left.line[leftGroupId].rightPos + left.line[leftGroupId].sameCount;
						leftGroupId--;
					} else {
						beginPos = TextPosEx.Min(beginPos, new TextPosEx(rightGroupBeginLine, 0, 0));
						beginLine = right.line[rightGroupId].leftPos + right.line[rightGroupId].sameCount;
						rightGroupId--;
					}
					if(Impl_FindPrev(item, beginPos, beginLine-1, out caret)) {
						return FindResult.Ok;
					}
					beginPos = new TextPosEx(beginLine, 0, 0);
				}
			} else {
				if(Impl_FindPrev(item, beginPos, -1, out caret)) {
					return FindResult.Ok;
				}
			}

			if(OverFile) {
				return FindResult.NotFound_Continue;
			} else {
				return FindResult.NotFound_Stop;
			}
		}

		/// <summary>
		/// IgnoreCase is added unless NoIgnoreCase is set, and FindPrev passes RightToLeft so the
		/// last match in a line comes first. An invalid pattern makes the Regex constructor throw
		/// ArgumentException out of FindNext or FindPrev.
		/// </summary>
		void ReadyRegex(System.Text.RegularExpressions.RegexOptions opt) {
			if(this.UseRegex) {
				System.Text.RegularExpressions.RegexOptions regexOpt = NoIgnoreCase ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase;
				regex = new System.Text.RegularExpressions.Regex(this.Text, regexOpt | opt);
			} else {
				regex = null;
			}
		}

		/// <summary>
		/// Scans lines from beginPos up to but not including endLine; only the first line starts at
		/// beginPos's column, later lines start at column 0.
		/// </summary>
		bool Impl_FindNext(TextItem item, TextPosEx beginPos, int endLine, out CaretState caret) {
			caret = CaretState.Empty;

			if(regex != null) {
				while(beginPos.Pos.Line < endLine) {
					System.Text.RegularExpressions.Match match = regex.Match(item.Text[beginPos.Pos.Line], beginPos.Pos.Column);
					if(match.Success == true) {
						caret = MakeCaretState(beginPos.Pos.Line, match.Groups[0].Index, match.Groups[0].Length);
						return true;
					}
					beginPos.Pos.Column = 0;
					beginPos.Pos.Line++;
				}
			} else {
				if(NoIgnoreCase) {
					while(beginPos.Pos.Line < endLine) {
						int foundPos = item.Text[beginPos.Pos.Line].IndexOf(this.Text, beginPos.Pos.Column);
						if(foundPos != -1) {
							caret = MakeCaretState(beginPos.Pos.Line, foundPos, this.Text.Length);
							return true;
						}
						beginPos.Pos.Column = 0;
						beginPos.Pos.Line++;
					}
				} else {
					// Case-insensitive plain search lowers both the pattern and each line.
					// Example: Text "ab" against line "xAB" finds index 1 and selects columns 1 to
					// 3.
					string finding = this.Text.ToLower();
					while(beginPos.Pos.Line < endLine) {
						int foundPos = item.Text[beginPos.Pos.Line].ToLower().IndexOf(finding, beginPos.Pos.Column);
						if(foundPos != -1) {
							caret = MakeCaretState(beginPos.Pos.Line, foundPos, finding.Length);
							return true;
						}
						beginPos.Pos.Column = 0;
						beginPos.Pos.Line++;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Searches backward from beginPos and returns false once the line would reach endLine,
		/// which is exclusive.
		/// </summary>
		bool Impl_FindPrev(TextItem item, TextPosEx beginPos, int endLine, out CaretState caret) {
			caret = CaretState.Empty;

			if(regex != null) {
				// Matching with start 0 and length Column limits the first line to the text before
				// the caret; earlier lines are matched whole.
				System.Text.RegularExpressions.Match match = regex.Match(item.Text[beginPos.Pos.Line], 0, beginPos.Pos.Column);
				while(match.Success == false) {
					beginPos.Pos.Line--;
					if(beginPos.Pos.Line <= endLine) {
						return false;
					}
					match = regex.Match(item.Text[beginPos.Pos.Line]);
				}
				var g = match.Groups[0];
				caret = MakeCaretState(beginPos.Pos.Line, g.Index, g.Length);
			} else {
				if(NoIgnoreCase) {
					int foundPos = -1;
					// At column 0 nothing precedes the caret on this line, so the scan moves
					// straight to the previous line; searching back from column-1 only finds hits
					// within the characters before the caret.
					if(beginPos.Pos.Column != 0) {
						foundPos = item.Text[beginPos.Pos.Line].LastIndexOf(this.Text, beginPos.Pos.Column-1);
					}
					while(foundPos == -1) {
						beginPos.Pos.Line--;
						if(beginPos.Pos.Line <= endLine) {
							return false;
						}
						foundPos = item.Text[beginPos.Pos.Line].LastIndexOf(this.Text);
					}
					caret = MakeCaretState(beginPos.Pos.Line, foundPos, this.Text.Length);
				} else {
					string finding = this.Text.ToLower();
					int foundPos = -1;
					if(beginPos.Pos.Column != 0) {
						foundPos = item.Text[beginPos.Pos.Line].ToLower().LastIndexOf(finding, beginPos.Pos.Column-1);
					}
					while(foundPos == -1) {
						beginPos.Pos.Line--;
						if(beginPos.Pos.Line <= endLine) {
							return false;
						}
						foundPos = item.Text[beginPos.Pos.Line].ToLower().LastIndexOf(finding);
					}
					caret = MakeCaretState(beginPos.Pos.Line, foundPos, this.Text.Length);
				}
			}
			return true;
		}

		/// <summary>
		/// The hit is selected, with the caret at its end.
		/// </summary>
		static CaretState MakeCaretState(int line, int column, int length) {
			return new CaretState(new TextPosEx(line, column + length, 0), new TextPosEx(line, column, 0));
		}
	}

	/// <summary>
	/// Holds the filter list and the ids chosen for input and for comparison, and keeps two radio
	/// menus in step with those ids.
	/// </summary>
	public class InputFilterConfig {
		public string InputFilterId;
		public string CompareFilterId;

		public InputFilter[] FilterList;

		System.EventHandler filterListModified;
		System.EventHandler compareFilterModified;

		Menu.MenuItemCollection inputFilterMenus;
		Menu.MenuItemCollection compareFilterMenus;

		public InputFilterConfig() {
			this.FilterList = new InputFilter[] {
				new InputFilter("なし",			new ReplaceRegex[] {
				}),
				new InputFilter("行末の空白を削除",	new ReplaceRegex[] {
					new ReplaceRegex("[ \\t]+$",			"")
				}),
				new InputFilter("タブと空白を削除",		new ReplaceRegex[] {
					new ReplaceRegex("[ \\t]*",			"")
				}),
				new InputFilter("C++コメントを削除",	new ReplaceRegex[] {
					new ReplaceRegex("//.*$",			""),
					new ReplaceRegex("[ \\t]+$",			""),
				}),
				new InputFilter("XML",			new ReplaceRegex[] {
					new ReplaceRegex("^[\\t ]+",                          ""),
					new ReplaceRegex("\\r",                               ""),
					new ReplaceRegex("\\n",                               ""),
					new ReplaceRegex("(<[^/][^>]*>)(<[^/][^>]*>)",        "\\1\\n\\2"),
					new ReplaceRegex("(<[^/][^>]*>)(<[^/][^>]*>)",        "\\1\\n\\2"),
					new ReplaceRegex("(</[^>]*>)(</[^>]*>)",              "\\1\\n\\2"),
					new ReplaceRegex("(</[^>]*>)(</[^>]*>)",              "\\1\\n\\2"),
					new ReplaceRegex("(</[^>]*>)(<[^/][^>]*>)",           "\\1\\n\\2"),
					new ReplaceRegex("(<[^/][^>]*>)[^<\\n]*(</[^>]*>)",   "\\t\\0"),
				}),
			};

			// Null ids make both lookup properties return InputFilter.Empty, so no filter applies
			// until a menu item is clicked.
			this.InputFilterId = null;
			this.CompareFilterId = null;
		}

		/// <summary>
		/// A null or unmatched id yields InputFilter.Empty rather than null; the first filter with
		/// an equal Id wins.
		/// </summary>
		public InputFilter InputFilter {
			get {
				if(this.InputFilterId != null) {
					foreach(var item in this.FilterList) {
						if(item.Id == this.InputFilterId) {
							return item;
						}
					}
				}
				return InputFilter.Empty;
			}
		}

		public InputFilter CompareFilter {
			get {
				if(this.CompareFilterId != null) {
					foreach(var item in this.FilterList) {
						if(item.Id == this.CompareFilterId) {
							return item;
						}
					}
				}
				return InputFilter.Empty;
			}
		}

		/// <summary>
		/// Must run before any of these menu items is clicked: the click handlers use the
		/// collections stored here to move the check marks.
		/// </summary>
		public void SetMenu(Menu.MenuItemCollection inputFilterMenus, Menu.MenuItemCollection compareFilterMenus) {
			SetMenuItems(inputFilterMenus, new System.EventHandler(SetInputFilter_OnClick));
			this.inputFilterMenus = inputFilterMenus;
			SetMenuCheck(inputFilterMenus, this.InputFilterId);
			SetMenuItems(compareFilterMenus, new System.EventHandler(SetCompareFilter_OnClick));
			this.compareFilterMenus = compareFilterMenus;
			SetMenuCheck(compareFilterMenus, this.CompareFilterId);
		}

		public void SetMenuItems(Menu.MenuItemCollection menus, System.EventHandler eventHandler) {
			// Clearing first lets this run again after the list changes without duplicating items;
			// items follow FilterList order.
			menus.Clear();
			for(int i = 0; i<this.FilterList.Length ; i++) {
				MenuItem item = new MenuItem(this.FilterList[i].Title, eventHandler);
				item.RadioCheck = true;
				menus.Add(item);
			}
		}

		public void SetMenuCheck(Menu.MenuItemCollection menus, string activeFilterId) {
			foreach(MenuItem item in menus) {
				// An item is checked when its normalized text equals the id, the same form the
				// click handlers store, so one item is checked unless two titles normalize alike.
				item.Checked = AppUtility.NormalizeCommandName(item.Text) == activeFilterId;
			}
		}

		/// <summary>
		/// Choosing an input filter updates only the id and check marks; unlike the compare filter,
		/// no event is raised.
		/// </summary>
		void SetInputFilter_OnClick(object sender, EventArgs e) {
			MenuItem item = (MenuItem)sender;
			InputFilterId = AppUtility.NormalizeCommandName(item.Text);
			SetMenuCheck(inputFilterMenus, this.InputFilterId);
		}

		void SetCompareFilter_OnClick(object sender, EventArgs e) {
			MenuItem item = (MenuItem)sender;
			CompareFilterId = AppUtility.NormalizeCommandName(item.Text);
			SetMenuCheck(compareFilterMenus, this.CompareFilterId);
			if(this.compareFilterModified != null) {
				this.compareFilterModified(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Opens the editor modally on this same object, then raises both change events whether or
		/// not anything was edited.
		/// </summary>
		public void ShowConfig_OnClick(object sender, EventArgs e) {
			var configWindow = new Belrovik.Forms.InputFilterEditor(this);
			configWindow.ShowDialog();
			if(this.filterListModified != null) {
				this.filterListModified(this, EventArgs.Empty);
			}
			if(this.compareFilterModified != null) {
				this.compareFilterModified(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Explicit accessors over private delegates let this class invoke the handlers itself.
		/// </summary>
		public event EventHandler FilterListModified {
			add {
				this.filterListModified += value;
			}
			remove {
				this.filterListModified -= value;
			}
		}
		public event EventHandler CompareFilterModified {
			add {
				this.compareFilterModified += value;
			}
			remove {
				this.compareFilterModified -= value;
			}
		}
	}

	/// <summary>
	/// Binds a dot-separated menu path, built from normalized item texts, to a key.
	/// </summary>
	public struct ShortcutItem {
		public string Command;
		public ShortcutKey Key;

		public bool Invoke(Menu menu) {
			return this.Invoke_Impl(menu, this.Command);
		}
		
		/// <summary>
		/// Walks the menu tree one path segment per level. Example: "File.Open" matches item "File"
		/// followed by '.', recurses into its submenu with "Open", and clicks the item with exactly
		/// that text; an item "Fi" is skipped because 'l' follows it. The first item followed by
		/// '.' decides the branch.
		/// </summary>
		bool Invoke_Impl(Menu menu, string cmd) {
			foreach(MenuItem item in menu.MenuItems) {
				string itemStr = AppUtility.NormalizeCommandName(item.Text);
				if(cmd.StartsWith(itemStr) == false) {
					continue;
				}
				if(cmd.Length == itemStr.Length) {
					item.PerformClick();
					return true;
				}
				if(cmd[itemStr.Length] == '.') {
					return this.Invoke_Impl(item, cmd.Substring(itemStr.Length + 1));
				}
			}
			return false;
		}

		/// <summary>
		/// Orders by Command using string.CompareTo; RemoveObsoleteItems sorts and compares with
		/// the same method, which keeps its merge walk consistent.
		/// </summary>
		public class Comparer_ByCommand : System.Collections.IComparer {
			public int Compare(object x, object y) {
				var itemX = (ShortcutItem)x;
				var itemY = (ShortcutItem)y;
				return itemX.Command.CompareTo(itemY.Command);
			}
		}
	}

	public partial class MenuShortcutConfig {
		public ShortcutItem[] ItemList;

		public MenuShortcutConfig() {
			this.ItemList = new ShortcutItem[]{ };
		}

		public MenuShortcutConfig Clone() {
			var config = new MenuShortcutConfig();
			config.ItemList = (ShortcutItem[])this.ItemList.Clone();
			return config;
		}

		/// <summary>
		/// Keeps only entries whose Command exists in the menu, by sorting both lists and walking
		/// them together. Example: stored [A, C, X] and menu [A, B, C] leave [A, C]. ItemList is
		/// reordered in place, and duplicate stored entries for one command all survive because k
		/// advances only on a mismatch.
		/// </summary>
		public void RemoveObsoleteItems(Menu menu) {
			ShortcutItem[] templateItems = EnumMenuShortcut(menu);
			Array.Sort(this.ItemList, new ShortcutItem.Comparer_ByCommand());
			Array.Sort(templateItems, new ShortcutItem.Comparer_ByCommand());

			int j = 0;
			int k = 0;
			int r = 0;
			while(j < this.ItemList.Length && k < templateItems.Length) {
				ShortcutItem item = ItemList[j];
				ShortcutItem titem = templateItems[k];
				int cmp = item.Command.CompareTo(titem.Command);

				if(cmp < 0) {
					j++;
				} else if(cmp > 0) {
					k++;
				} else {
					// r never exceeds j, so compacting into the same array never overwrites an
					// entry not yet read.
					ItemList[r] = item;
					r++;
					j++;
				}
			}
			var newList = new ShortcutItem[r];
			Array.Copy(this.ItemList, 0, newList, 0, r);
			this.ItemList = newList;
		}

		static ShortcutItem[] EnumMenuShortcut(Menu menu) {
			var itemList = new System.Collections.ArrayList();
			EnumMenuShortcut(menu, "", itemList);
			return (ShortcutItem[])itemList.ToArray(typeof(ShortcutItem));
		}

		/// <summary>
		/// Appends the menu's own shortcuts not already covered: an entry is skipped when it has no
		/// key or a stored item has the same command or key. Accepted entries are packed to the
		/// front of templateItems, as j never exceeds i, then placed after the stored items.
		/// </summary>
		public void GetMenuShortcut(Menu menu) {
			ShortcutItem[] templateItems = EnumMenuShortcut(menu);

			int j = 0;
			for(int i=0 ; i<templateItems.Length ; i++) {
				ShortcutItem item = templateItems[i];
				if(item.Key.Shortcut != Shortcut.None) {
					bool Valid = true;
					for(int k=0 ; k<this.ItemList.Length ; k++) {
						ShortcutItem listItem = this.ItemList[k];
						if( listItem.Command.Equals(item.Command) ||
							listItem.Key.Equals (item.Key)) {
							Valid = false;
							break;
						}
					}
					if(Valid) {
						templateItems[j] = item;
						j++;
					}
				}
			}

			var newList = new ShortcutItem[this.ItemList.Length + j];
			Array.Copy(this.ItemList, 0, newList, 0, this.ItemList.Length);
			Array.Copy(templateItems, 0, newList, this.ItemList.Length, j);
			this.ItemList = newList;
		}

		/// <summary>
		/// Applies stored keys recursively, building each item's path from its parent's path, a
		/// dot, and its normalized text.
		/// </summary>
		public void SetMenuShortcut(Menu menu) {
			this.SetMenuShortcut(menu, "");
		}

		void SetMenuShortcut(Menu menu, string baseName) {
			foreach(MenuItem item in menu.MenuItems) {
				string cmd = baseName + AppUtility.NormalizeCommandName(item.Text);
				for(int i=0 ; i<this.ItemList.Length ; i++) {
					if(this.ItemList[i].Command.Equals(cmd) == false) continue;

					Shortcut sc = this.ItemList[i].Key.Shortcut;
					// The first stored entry for this command with a real key, or with Key.IsNone
					// set, is applied, the latter clearing the shortcut; other entries leave the
					// item's shortcut unchanged.
					if(sc != Shortcut.None || this.ItemList[i].Key.IsNone) {
						item.Shortcut = sc;
						break;
					}
				}
				// Recursion visits every item; a leaf has no MenuItems, so the call returns at
				// once.
				this.SetMenuShortcut(item, cmd + ".");
			}
		}
	}

	public struct PenInfo {
		public ColorInfo	color;
		public float		width;

		public PenInfo(ColorInfo color, float width) {
			this.color = color;
			this.width = width;
		}

		/// <summary>
		/// Creates a new Pen on each call; Pen is IDisposable, so the caller must dispose it.
		/// </summary>
		public Pen ToPen() {
			return new Pen(color.ToColor(), width);
		}
	}
}
