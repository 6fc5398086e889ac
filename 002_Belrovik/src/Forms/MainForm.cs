/*
 * Provides the main window of a program that loads several texts side by side and moves between
 * the places where they differ. Each window runs its own message loop on a new STA thread. A
 * static window list, guarded by a lock on the MainForm type, tracks the open windows, and the
 * application manager is told to exit when the last one closes. The constructor loads the
 * configuration and parses the command line into a window placement and an open request. It then
 * builds the data manager, view manager and views, subscribes to their events, opens the requested
 * files, refreshes the menus and starts the data manager. Menu handlers mostly forward to the
 * managers or views, and the Update* helpers keep check marks and enabled states in step with the
 * configuration.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Threading;
using NativeUtility;
using SeldaDor;
using SeldaDor.Utility;
using SeldaDor.Text;
using SeldaDor.Svn;
using Belrovik.Config;

namespace Belrovik.Forms
{
	/// <summary>
	/// Top-level window tying the data manager, view manager and views to the menus and status bar;
	/// ISyncInvoke is implemented by forwarding to this control's Invoke and BeginInvoke, so the
	/// managers can marshal work onto this window's thread.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form, ISyncInvoke
	{
        /// <summary>
        /// 新しいメインウィンドウを生成します。
        /// </summary>
        class CreateMainWindow_InNewThread
        {
            /// <summary>
            /// Command-line arguments held until the new thread runs ThreadStart, which passes them
            /// to CreateMainWindow.
            /// </summary>
            string[] args;

            /// <summary>
            /// Creating the object starts the thread at once; the caller keeps no reference, so the
            /// running thread's delegate is what keeps this instance reachable.
            /// </summary>
            private CreateMainWindow_InNewThread(string[] args)
            {
                this.args = args;
                Thread t = new Thread(new ThreadStart(ThreadStart));
                // Windows Forms dialogs and the clipboard need a single-threaded apartment, and
                // the apartment state must be set before Start.
                t.ApartmentState = ApartmentState.STA;
                t.Start();
            }

            void ThreadStart()
            {
                MainForm.CreateMainWindow(args);
            }

            /// <summary>
            /// Entry used both as the handler of the application manager's MainEvent and by the New
            /// Window menu, so every window gets its own thread and message loop.
            /// </summary>
            public static void Invoke(string[] args)
            {
                new CreateMainWindow_InNewThread(args);
            }
        }

        /// <summary>
        /// All open MainForm instances across every window thread; it is only touched inside
        /// lock(typeof(MainForm)), added to in MainForm_Load and removed from in MainForm_Closed.
        /// </summary>
        static ArrayList windowList = new ArrayList();

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItem_File;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.MenuItem menuItem_File_Open;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem_File_Exit;
		private System.Windows.Forms.MenuItem menuItem_Config;
		private System.Windows.Forms.MenuItem menuItem_Config_ViewADD;
		private System.Windows.Forms.MenuItem menuItem_Config_ViewRemove;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem_File_CloseAll;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.MenuItem menuItem_View;
		private System.Windows.Forms.MenuItem menuItem_View_LeftRange;
		private System.Windows.Forms.MenuItem menuItem_View_RightRange;
		private System.Windows.Forms.MenuItem menuItem_Edit;
		private System.Windows.Forms.MenuItem menuItem_Edit_Copy;
		private System.Windows.Forms.MenuItem menuItem_Edit_SelectAll;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem_Config_Config;
        private System.Windows.Forms.MenuItem menuItem_File_InputOpen;
        private System.Windows.Forms.MenuItem menuItem_File_Close;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem_Edit_Next;
        private System.Windows.Forms.MenuItem menuItem_Edit_Prev;
        private System.Windows.Forms.MenuItem menuItem_File_History;
        private System.Windows.Forms.MenuItem menuItem_Config_SyncMode;
        private System.Windows.Forms.MenuItem menuItem_Config_SyncMode_Cursor;
        private System.Windows.Forms.MenuItem menuItem_Config_SyncMode_DiffGroup;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem_Edit_FindDiff_Left;
        private System.Windows.Forms.MenuItem menuItem_Edit_FindDiff_Right;
        private System.Windows.Forms.MenuItem menuItem_Edit_FindStop;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem_View_LeftPage;
		private System.Windows.Forms.MenuItem menuItem_View_RightPage;
		private System.Windows.Forms.MenuItem menuItem13;

		/// <summary>
		/// Created on the first Find command and reused afterwards; MainForm_Closed asks it to save
		/// its state if it exists.
		/// </summary>
		private FindForm findForm = null;

		private AllFileView allFileView;
		private MainView mainView;
		private OutlineView outlineView;
		private LineCompView lineCompView;
		private ErrorForm errorWindow;

        private ViewManagerEx viewManagerEx;
        private ViewManager viewManager;
        private DataManager dataManager;

        private Belrovik.Config.AppConfig config;
        private History history;
        private bool Modify;
        /// <summary>
        /// Encodings tried when opening files from the dialog or the clipboard; rebuilt by
        /// UpdateEncodingCheck from the OpenEncoding setting.
        /// </summary>
        private Encoding[] openEncodings;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// The text item whose ReadyTextEvent and CaretStateChanged this form is subscribed to;
        /// OnActiveViewChanged swaps it so at most one item holds these handlers.
        /// </summary>
        private TextItem oldActiveTextItem = null;
        private StatusBarPanel statusBarPanel_Title;
        private StatusBarPanel statusBarPanel_Encoding;
        private MenuItem menuItem_Config_Encoding;
        private MenuItem menuItem12;
		private MenuItem menuItem7;
		private MenuItem menuItem_Config_Encoding_ShiftJIS;
		private MenuItem menuItem_Config_Encoding_JIS;
		private MenuItem menuItem_Config_Encoding_EUC_JP;
		private MenuItem menuItem_Config_Encoding_utf8;
		private MenuItem menuItem_Config_Encoding_utf16;
		private MenuItem menuItem_Config_Encoding_Auto;
		private MenuItem menuItem20;
		private MenuItem menuItem_Config_Encoding_others;
		private MenuItem menuItem_Config_ShowLineNumber;
        private Panel panel_AllFileView;
        private ContextMenu contextMenu_AllFileView;
        private MenuItem menuItem_AllFileView_LockSize;
        private Splitter splitter_AllFileView;
        private Panel panel_Left;
        private Splitter splitter_Left;
        private MenuItem menuItem_Config_ShowOutlineView;
        private MenuItem menuItem_File_FileInfo;
        private MenuItem menuItem14;
        private MenuItem menuItem_Config_FixViewRangeView;
        private MenuItem menuItem11;
        private MenuItem menuItem_File_Reload;
        private MenuItem menuItem16;
        private MenuItem menuItem_File_ReloadAll;
        private MenuItem menuItem_Edit_Find;
        private MenuItem menuItem15;
        private MenuItem menuItem_View_LeftAll;
        private MenuItem menuItem_View_RightAll;
        private MenuItem menuItem_Config_ShowTitle;
		private MenuItem menuItem_Config_SyncHorizontal;
		private MenuItem menuItem19;
		private MenuItem menuItem_Edit_NextDiffChars;
		private MenuItem menuItem_Edit_PrevDiffChars;
		private MenuItem menuItem_Config_InputFilter;
		private MenuItem menuItem_Help;
		private MenuItem menuItem_Help_Manual;
		private MenuItem menuItem_Help_Version;
		private MenuItem menuItem_Config_FindDiff;
		private MenuItem menuItem_Config_FindDiff_Both;
		private MenuItem menuItem_Config_FindDiff_Left;
		private MenuItem menuItem_Config_FindDiff_Right;
		private MenuItem menuItem17;
        private MenuItem menuItem_File_Output;
        private MenuItem menuItem_Config_CompareFilter;
        private MenuItem menuItem_Tool;
        private MenuItem menuItem_Config_Encoding_utf16be;
        private MenuItem menuItem_File_ReloadNew;
        private MenuItem menuItem_Config_EditFilter;
        /// <summary>
        /// Created lazily on the first output command and kept, so the chosen filter and folder
        /// carry over to later uses.
        /// </summary>
        private SaveFileDialog outputFileDialog = null;
        private MenuItem menuItem10;
        private MenuItem menuItem_File_NewWindow;
		private MenuItem menuItem_File_ExitAll;
        private Panel panel_Right;
        private Panel panel_Bottom;
        private Splitter splitter_Bottom;
        private Panel panel_Main;
		private MenuItem menuItem_File_ReloadNewAll;
        private MenuItem menuItem18;
        private MenuItem menuItem_View_ActiveLeft;
        private MenuItem menuItem_View_ActiveRight;
        private MenuItem menuItem_File_Paste;
        private StatusBarPanel statusBarPanel_Cursel;
        private MenuItem menuItem21;
        private MenuItem menuItem_Config_CaretText;
        private MenuItem menuItem_Config_CaretText_ByCharCount;
        private MenuItem menuItem_Config_CaretText_ByWidth;

		public MainForm(string[] args)
		{
			// デザイン
			InitializeComponent();
            // Runs after InitializeComponent so the views created below draw with the form's own
            // font.
            ViewDrawResource.DefaultFont = this.Font;

            // 設定ファイルの読み込み
            try
            {
                // A configuration that fails to load is replaced by defaults, and the window still
                // opens.
                config = AppConfig.Load();
            }
            catch (Exception ex)
            {
                config = new AppConfig();
                MessageBox.Show(this, "設定ファイルの読み込みに失敗しました。\n既定の設定を使用します。\n\n原因：\n" + ex.Message, "エラー");
            }

            if (config.MainWindowState.IsMaximize)
            {
                this.WindowState = FormWindowState.Maximized;
            }
            else
            {
                this.WindowState = FormWindowState.Normal;
            }


            // FindDiff設定のチェック
            if (config.MainViewConfig.FindDiffOption == TextView.FindDiffOption.Invalid)
                config.MainViewConfig.FindDiffOption = TextView.FindDiffOption.Both;


            // 入出力フィルタ設定
            config.InputFilterConfig.SetMenu(menuItem_Config_InputFilter.MenuItems, menuItem_Config_CompareFilter.MenuItems);
            // When the filter list changes, OnFilterListModified rebuilds both filter submenus.
            config.InputFilterConfig.FilterListModified += new EventHandler(OnFilterListModified);

            // svn環境設定
            SvnWrapper.DefaultSvnPath = config.ExternalToolConfig.SvnPath;
            // These are static settings on SvnWrapper, so they affect every window in the process;
            // the config dialog sets them again after a change.
            SvnWrapper.DefaultSvnLogEncoding = config.ExternalToolConfig.SvnLogEncoding;


            // コマンドライン解析
            string parseCmdError = null;
            ArgumentParser parser = null;
            // int.MinValue in X or Width marks "not given on the command line"; below, MinValue+1
            // means "restore from config" and MinValue+2 means "let Windows choose".
            Point wPoint = new Point(int.MinValue, 0);
            Size wSize = new Size(int.MinValue, 0);
            try
            {
                // The raw arguments can be saved for debugging before parsing, so even arguments
                // that fail to parse are recorded.
                if (config.DebugConfig.SaveCmdLine) DebugUtility.SaveCmdLine(args);
                // Only a non-empty command line replaces the one offered later by the command-line
                // input dialog.
                if (args.Length != 0)
                    config.CmdLineInputFormConfig.LastCommandLine = args;

                parser = new ArgumentParser(args, config.DataManagerConfig.OpenEncoding,
                    config.InputFilterConfig.InputFilter.Id,
                    config.InputFilterConfig.CompareFilter.Id,
                    config.InputFilterConfig.FilterList);
                // If the parser throws, these lines are skipped and the sentinels stay, so the
                // window is still placed from the config; the error message is shown only after
                // the window is visible.
                wPoint = parser.windowPosition;
                wSize = parser.windowSize;
            }
            catch (Exception e)
            {
                parseCmdError = e.Message;
            }
            // With no position given, the RestorePosition setting picks between the saved position
            // (MinValue+1) and the system default (MinValue+2).
            if (wPoint.X == int.MinValue)
            {
                if (config.MainWindowState.RestorePosition)
                    wPoint.X = int.MinValue + 1;
                else
                    wPoint.X = int.MinValue + 2;
            }

            // ウィンドウサイズの決定
            if (wSize.Width == int.MinValue) wSize.Width = int.MinValue + 1;
            // A width not given on the command line falls back to the saved size, which
            // SaveWindowSize stores as outer or client size depending on RestorePosition.
            if (wSize.Width == int.MinValue + 1) wSize = config.MainWindowState.Size;

            // ウィンドウ位置の決定
            if (wPoint.X == int.MinValue + 1)
            {
                // The saved position is pulled back on screen whenever more than half the window
                // would lie outside the working area.
                wPoint = config.MainWindowState.Position;
                // 見える位置に修正
                Rectangle wa = Screen.GetWorkingArea(this);
                // Example: working area 0..1920, X 1800, width 400; 1800+200 exceeds 1920, so X
                // becomes max(0, 1920-400) = 1520.
                if(wa.Right < wPoint.X+wSize.Width/2) wPoint.X = Math.Max(wa.Left, wa.Right - wSize.Width);
                if(wa.Left > wPoint.X+wSize.Width/2) wPoint.X = wa.Left;
                if(wa.Bottom < wPoint.Y+wSize.Height/2) wPoint.Y = Math.Max(wa.Top, wa.Bottom - wSize.Height);
                if(wa.Top > wPoint.Y+wSize.Height/2) wPoint.Y = wa.Top;
            }

            // 画面の生成
			// ウィンドウ位置（指定なしは適応されない）
			if (wPoint.X != int.MinValue + 2)
                Location = wPoint;
			// サイズ
			if (wSize.Width == int.MinValue + 2)
				StartPosition = FormStartPosition.WindowsDefaultBounds;
			else if (wPoint.X == int.MinValue + 2)
			{
				// Default location with a known size: the size is applied as ClientSize, matching
				// SaveWindowSize, which stores ClientSize when RestorePosition is off.
				StartPosition = FormStartPosition.WindowsDefaultLocation;
				ClientSize = wSize;
			}
			else
			{
				// Explicit position: the outer Size is applied, matching SaveWindowSize, which
				// stores Size when RestorePosition is on.
				StartPosition = FormStartPosition.Manual;
				Size = wSize;
			}

			// The size above is the size the window had, so it is not scaled again for the font
			// (AutoScaleBaseSize) when the window loads.
			AutoScale = false;

			// The window is shown before the managers are built and files opened, so startup
			// errors appear in message boxes owned by a visible window.
			Show();

            NativeMethod.ControlFP(FPUState.MCW_EM, FPUState.EM_INVALID);

            // 大本の管理クラスの生成
            dataManager = new DataManager();
            // The same ranges are applied again after the config dialog closes with OK.
            dataManager.SetReadyRange(config.DataManagerConfig.ReadyRange, config.DataManagerConfig.CacheRange);
            viewManager = new ViewManager(dataManager, this);
            viewManager.ViewCountMax = config.ViewManagerConfig.ViewCountMax_Default;
            viewManager.ColorIndexEnd = 2;
            // viewManagerEx wraps viewManager and is what the main, outline and line-comparison
            // views are given.
            viewManagerEx = new ViewManagerEx(viewManager);

            // 全体ビューの生成
            allFileView = new AllFileView();
            allFileView.Parent = panel_AllFileView;
            allFileView.Dock = DockStyle.Fill;
            allFileView.ContextMenu = contextMenu_AllFileView;
            allFileView.Init(viewManager);
            // The splitter being disabled means the top view's height is locked; both menu check
            // marks mirror that state.
            splitter_AllFileView.Enabled = !config.MainWindowState.AllFileViewHeight_Locked;
            menuItem_AllFileView_LockSize.Checked = !splitter_AllFileView.Enabled;
            menuItem_Config_FixViewRangeView.Checked = !splitter_AllFileView.Enabled;

            // アウトラインビューの生成
            outlineView = new OutlineView();
            outlineView.Parent = panel_Left;
            outlineView.Dock = DockStyle.Fill;

            // メインビューの生成
            mainView = new MainView();
            mainView.Parent = panel_Main;
            mainView.Dock = DockStyle.Fill;
            mainView.Init(viewManagerEx, config.ViewDrawConfig);
            mainView.ViewConfig = config.MainViewConfig;
            mainView.InputFilterConfig = config.InputFilterConfig;

            // The outline view is initialised after the main view because it takes the main view
            // as an argument.
            outlineView.Init(viewManagerEx, config.OutlineViewConfig, mainView);
            outlineView.Visible = config.OutlineViewConfig.Visible;
            // 行比較ビューの生成(Initの後で親に入れる。親の高さはビュー自身が決める)
            lineCompView = new LineCompView();
            lineCompView.Init(viewManagerEx, config.LineCompViewConfig, mainView);
            lineCompView.Parent = panel_Bottom;
            lineCompView.Dock = DockStyle.Fill;
            // The saved height of the top panel is applied after its view has been docked inside
            // it.
            panel_AllFileView.Height = config.MainWindowState.AllFileViewHeight;
            allFileView.Show();
            mainView.Show();

            // エラーウィンドウの生成
            errorWindow = new ErrorForm(this, dataManager);
            // (-1, -1) marks a size that has not been saved.
            if (config.ErrorWindowSize.Width != -1)
            {
                // AutoScale is turned off so the saved size is used as it is and not rescaled for
                // the font.
                errorWindow.Size = config.ErrorWindowSize;
                errorWindow.AutoScale = false;
            }


            // Paints the window before the history menu is built and any files are opened.
            Update();

            history = new History();
            // The handler is called directly once to fill the recent-files menu before its update
            // event is subscribed.
            this.OnUpdateHistory(this, EventArgs.Empty);

            // イベントハンドラの設定
            dataManager.AfterInsert += new DataManager.ModifyItem_EventHandler(OnItemModify);
            dataManager.AfterRemove += new DataManager.ModifyItem_EventHandler(OnItemModify);
            dataManager.ErrorOccured += new NoParamMethod(OnErrorOccured);
            viewManager.ActiveViewChanged += new ViewManager.ActiveViewChanged_EventHandler(OnActiveViewChanged);
            viewManager.SearchStateChanged += new NoParamMethod(UpdateSearchMenu);
            viewManager.WorkFinished += new NoParamMethod(OnWorkFinished);
            history.NotifyUpdate += new EventHandler(OnUpdateHistory);

            // ファイルオープン命令
            try
            {
                // parser is non-null whenever parseCmdError is null, because any failure while
                // building it sets the error.
                if (parseCmdError == null)
                    Open(parser.OpenInfo);
            }
            catch (Exception ex)
            {
                parseCmdError = ex.Message;
            }
            // Parse errors and open errors share this single message box.
            if (parseCmdError != null) MessageBox.Show(this, parseCmdError, "エラー");

            // メニュー有効化の最終更新
            UpdateControlEnable();
            UpdateSyncModeCheck();
            UpdateSearchMenu();
            UpdateEncodingCheck();
            UpdateCaretTextCheck();
            UpdateFindDiffOptionCheck();
            UpdateToolMenu();

            // ショートカットキー
            config.MenuShortcutConfig.RemoveObsoleteItems(this.mainMenu);
            config.MenuShortcutConfig.GetMenuShortcut(this.mainMenu);
            config.MenuShortcutConfig.SetMenuShortcut(this.mainMenu);

            menuItem_Config_ShowLineNumber.Checked = config.ViewDrawConfig.ShowLineNumber;
            menuItem_Config_ShowOutlineView.Checked = config.OutlineViewConfig.Visible;
            menuItem_Config_ShowTitle.Checked = config.MainViewConfig.ShowTitle;
            menuItem_Config_SyncHorizontal.Checked = config.MainViewConfig.SyncHScroll;

            // Started last, once every view exists and every handler is attached.
            dataManager.Start();
		}

		/// <summary>
		/// Removing a new delegate works because delegates compare equal by target and method; the
		/// managers are disposed whether or not disposing is true.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            dataManager.AfterInsert -= new DataManager.ModifyItem_EventHandler(OnItemModify);
			dataManager.AfterRemove -= new DataManager.ModifyItem_EventHandler(OnItemModify);
			viewManager.ActiveViewChanged -= new ViewManager.ActiveViewChanged_EventHandler(OnActiveViewChanged);
			viewManager.SearchStateChanged -= new NoParamMethod(UpdateSearchMenu);
			viewManager.WorkFinished -= new NoParamMethod(OnWorkFinished);
			history.NotifyUpdate -= new EventHandler(OnUpdateHistory);

			// The wrapper is disposed before the data manager it ultimately sits on.
			viewManagerEx.Dispose();
			dataManager.Dispose();

			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItem_File = new System.Windows.Forms.MenuItem();
            this.menuItem_File_NewWindow = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem_File_Open = new System.Windows.Forms.MenuItem();
            this.menuItem_File_InputOpen = new System.Windows.Forms.MenuItem();
            this.menuItem_File_Paste = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem_File_Reload = new System.Windows.Forms.MenuItem();
            this.menuItem_File_ReloadNew = new System.Windows.Forms.MenuItem();
            this.menuItem_File_ReloadAll = new System.Windows.Forms.MenuItem();
            this.menuItem_File_ReloadNewAll = new System.Windows.Forms.MenuItem();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.menuItem_File_Close = new System.Windows.Forms.MenuItem();
            this.menuItem_File_CloseAll = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem_File_Output = new System.Windows.Forms.MenuItem();
            this.menuItem_File_FileInfo = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuItem_File_History = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem_File_Exit = new System.Windows.Forms.MenuItem();
            this.menuItem_File_ExitAll = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_Copy = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_SelectAll = new System.Windows.Forms.MenuItem();
            this.menuItem15 = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_Find = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_NextDiffChars = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_PrevDiffChars = new System.Windows.Forms.MenuItem();
            this.menuItem19 = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_Next = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_Prev = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_FindDiff_Left = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_FindDiff_Right = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem_Edit_FindStop = new System.Windows.Forms.MenuItem();
            this.menuItem_View = new System.Windows.Forms.MenuItem();
            this.menuItem_View_LeftRange = new System.Windows.Forms.MenuItem();
            this.menuItem_View_RightRange = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem_View_LeftPage = new System.Windows.Forms.MenuItem();
            this.menuItem_View_RightPage = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.menuItem_View_LeftAll = new System.Windows.Forms.MenuItem();
            this.menuItem_View_RightAll = new System.Windows.Forms.MenuItem();
            this.menuItem18 = new System.Windows.Forms.MenuItem();
            this.menuItem_View_ActiveLeft = new System.Windows.Forms.MenuItem();
            this.menuItem_View_ActiveRight = new System.Windows.Forms.MenuItem();
            this.menuItem_Tool = new System.Windows.Forms.MenuItem();
            this.menuItem_Config = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_ViewADD = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_ViewRemove = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_FixViewRangeView = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_ShowOutlineView = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_ShowTitle = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_ShowLineNumber = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_SyncHorizontal = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_SyncMode = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_SyncMode_Cursor = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_SyncMode_DiffGroup = new System.Windows.Forms.MenuItem();
            this.menuItem17 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_FindDiff = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_FindDiff_Both = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_FindDiff_Left = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_FindDiff_Right = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_InputFilter = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_CompareFilter = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding_Auto = new System.Windows.Forms.MenuItem();
            this.menuItem20 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding_ShiftJIS = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding_JIS = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding_EUC_JP = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding_utf8 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding_utf16 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding_utf16be = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Encoding_others = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_EditFilter = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_Config = new System.Windows.Forms.MenuItem();
            this.menuItem_Help = new System.Windows.Forms.MenuItem();
            this.menuItem_Help_Manual = new System.Windows.Forms.MenuItem();
            this.menuItem_Help_Version = new System.Windows.Forms.MenuItem();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.statusBarPanel_Title = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel_Cursel = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel_Encoding = new System.Windows.Forms.StatusBarPanel();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.panel_AllFileView = new System.Windows.Forms.Panel();
            this.splitter_AllFileView = new System.Windows.Forms.Splitter();
            this.contextMenu_AllFileView = new System.Windows.Forms.ContextMenu();
            this.menuItem_AllFileView_LockSize = new System.Windows.Forms.MenuItem();
            this.panel_Left = new System.Windows.Forms.Panel();
            this.splitter_Left = new System.Windows.Forms.Splitter();
            this.panel_Right = new System.Windows.Forms.Panel();
            this.panel_Main = new System.Windows.Forms.Panel();
            this.splitter_Bottom = new System.Windows.Forms.Splitter();
            this.panel_Bottom = new System.Windows.Forms.Panel();
            this.menuItem21 = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_CaretText = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_CaretText_ByCharCount = new System.Windows.Forms.MenuItem();
            this.menuItem_Config_CaretText_ByWidth = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel_Title)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel_Cursel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel_Encoding)).BeginInit();
            this.panel_Right.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_File,
            this.menuItem_Edit,
            this.menuItem_View,
            this.menuItem_Tool,
            this.menuItem_Config,
            this.menuItem_Help});
            // 
            // menuItem_File
            // 
            this.menuItem_File.Index = 0;
            this.menuItem_File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_File_NewWindow,
            this.menuItem10,
            this.menuItem_File_Open,
            this.menuItem_File_InputOpen,
            this.menuItem_File_Paste,
            this.menuItem3,
            this.menuItem_File_Reload,
            this.menuItem_File_ReloadNew,
            this.menuItem_File_ReloadAll,
            this.menuItem_File_ReloadNewAll,
            this.menuItem16,
            this.menuItem_File_Close,
            this.menuItem_File_CloseAll,
            this.menuItem12,
            this.menuItem_File_Output,
            this.menuItem_File_FileInfo,
            this.menuItem14,
            this.menuItem_File_History,
            this.menuItem6,
            this.menuItem_File_Exit,
            this.menuItem_File_ExitAll});
            this.menuItem_File.Text = "ファイル(&F)";
            // 
            // menuItem_File_NewWindow
            // 
            this.menuItem_File_NewWindow.Index = 0;
            this.menuItem_File_NewWindow.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.menuItem_File_NewWindow.Text = "新しいウィンドウ(&N)";
            this.menuItem_File_NewWindow.Click += new System.EventHandler(this.menuItem_File_NewWindow_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 1;
            this.menuItem10.Text = "-";
            // 
            // menuItem_File_Open
            // 
            this.menuItem_File_Open.Index = 2;
            this.menuItem_File_Open.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuItem_File_Open.Text = "開く(&O)...";
            this.menuItem_File_Open.Click += new System.EventHandler(this.menuItem_File_Open_Click);
            // 
            // menuItem_File_InputOpen
            // 
            this.menuItem_File_InputOpen.Index = 3;
            this.menuItem_File_InputOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftO;
            this.menuItem_File_InputOpen.Text = "名前を入力して開く(&I)...";
            this.menuItem_File_InputOpen.Click += new System.EventHandler(this.menuItem_File_InputOpen_Click);
            // 
            // menuItem_File_Paste
            // 
            this.menuItem_File_Paste.Index = 4;
            this.menuItem_File_Paste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.menuItem_File_Paste.Text = "クリップボードから開く(&B)";
            this.menuItem_File_Paste.Click += new System.EventHandler(this.menuItem_File_Paste_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 5;
            this.menuItem3.Text = "-";
            // 
            // menuItem_File_Reload
            // 
            this.menuItem_File_Reload.Index = 6;
            this.menuItem_File_Reload.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.menuItem_File_Reload.Text = "再読込(&R)";
            this.menuItem_File_Reload.Click += new System.EventHandler(this.menuItem_File_Reload_Click);
            // 
            // menuItem_File_ReloadNew
            // 
            this.menuItem_File_ReloadNew.Index = 7;
            this.menuItem_File_ReloadNew.Shortcut = System.Windows.Forms.Shortcut.CtrlF5;
            this.menuItem_File_ReloadNew.Text = "現在の設定で再読込(&U)";
            this.menuItem_File_ReloadNew.Click += new System.EventHandler(this.menuItem_File_ReloadNew_Click);
            // 
            // menuItem_File_ReloadAll
            // 
            this.menuItem_File_ReloadAll.Index = 8;
            this.menuItem_File_ReloadAll.Shortcut = System.Windows.Forms.Shortcut.ShiftF5;
            this.menuItem_File_ReloadAll.Text = "全て再読込(&L)";
            this.menuItem_File_ReloadAll.Click += new System.EventHandler(this.menuItem_File_ReloadAll_Click);
            // 
            // menuItem_File_ReloadNewAll
            // 
            this.menuItem_File_ReloadNewAll.Index = 9;
            this.menuItem_File_ReloadNewAll.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftF5;
            this.menuItem_File_ReloadNewAll.Text = "現在の設定で全て再読込(&E)";
            this.menuItem_File_ReloadNewAll.Click += new System.EventHandler(this.menuItem_File_ReloadNewAll_Click);
            // 
            // menuItem16
            // 
            this.menuItem16.Index = 10;
            this.menuItem16.Text = "-";
            // 
            // menuItem_File_Close
            // 
            this.menuItem_File_Close.Index = 11;
            this.menuItem_File_Close.Shortcut = System.Windows.Forms.Shortcut.CtrlW;
            this.menuItem_File_Close.Text = "閉じる(&C)";
            this.menuItem_File_Close.Click += new System.EventHandler(this.menuItem_File_Close_Click);
            // 
            // menuItem_File_CloseAll
            // 
            this.menuItem_File_CloseAll.Index = 12;
            this.menuItem_File_CloseAll.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftW;
            this.menuItem_File_CloseAll.Text = "全てのファイルを閉じる(&A)";
            this.menuItem_File_CloseAll.Click += new System.EventHandler(this.menuItem_File_CloseAll_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 13;
            this.menuItem12.Text = "-";
            // 
            // menuItem_File_Output
            // 
            this.menuItem_File_Output.Index = 14;
            this.menuItem_File_Output.Text = "ファイル出力(&S)...";
            this.menuItem_File_Output.Click += new System.EventHandler(this.menuItem_File_Output_Click);
            // 
            // menuItem_File_FileInfo
            // 
            this.menuItem_File_FileInfo.Index = 15;
            this.menuItem_File_FileInfo.Text = "ファイル情報(&P)...";
            this.menuItem_File_FileInfo.Click += new System.EventHandler(this.menuItem_File_FileInfo_Click);
            // 
            // menuItem14
            // 
            this.menuItem14.Index = 16;
            this.menuItem14.Text = "-";
            // 
            // menuItem_File_History
            // 
            this.menuItem_File_History.Index = 17;
            this.menuItem_File_History.Text = "最近使用したファイル(&F)";
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 18;
            this.menuItem6.Text = "-";
            // 
            // menuItem_File_Exit
            // 
            this.menuItem_File_Exit.Index = 19;
            this.menuItem_File_Exit.Text = "ウィンドウを閉じる(&W)";
            this.menuItem_File_Exit.Click += new System.EventHandler(this.menuItem_File_Exit_Click);
            // 
            // menuItem_File_ExitAll
            // 
            this.menuItem_File_ExitAll.Index = 20;
            this.menuItem_File_ExitAll.Text = "全てのウィンドウを閉じる(&X)";
            this.menuItem_File_ExitAll.Click += new System.EventHandler(this.menuItem_File_ExitAll_Click);
            // 
            // menuItem_Edit
            // 
            this.menuItem_Edit.Index = 1;
            this.menuItem_Edit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Edit_Copy,
            this.menuItem_Edit_SelectAll,
            this.menuItem15,
            this.menuItem_Edit_Find,
            this.menuItem2,
            this.menuItem_Edit_NextDiffChars,
            this.menuItem_Edit_PrevDiffChars,
            this.menuItem19,
            this.menuItem_Edit_Next,
            this.menuItem_Edit_Prev,
            this.menuItem8,
            this.menuItem_Edit_FindDiff_Left,
            this.menuItem_Edit_FindDiff_Right,
            this.menuItem4,
            this.menuItem_Edit_FindStop});
            this.menuItem_Edit.Text = "編集(&E)";
            // 
            // menuItem_Edit_Copy
            // 
            this.menuItem_Edit_Copy.Index = 0;
            this.menuItem_Edit_Copy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.menuItem_Edit_Copy.Text = "コピー(&C)";
            this.menuItem_Edit_Copy.Click += new System.EventHandler(this.menuItem_Edit_Copy_Click);
            // 
            // menuItem_Edit_SelectAll
            // 
            this.menuItem_Edit_SelectAll.Index = 1;
            this.menuItem_Edit_SelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.menuItem_Edit_SelectAll.Text = "すべて選択(&A)";
            this.menuItem_Edit_SelectAll.Click += new System.EventHandler(this.menuItem_Edit_SelectAll_Click);
            // 
            // menuItem15
            // 
            this.menuItem15.Index = 2;
            this.menuItem15.Text = "-";
            // 
            // menuItem_Edit_Find
            // 
            this.menuItem_Edit_Find.Index = 3;
            this.menuItem_Edit_Find.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.menuItem_Edit_Find.Text = "検索(&F)...";
            this.menuItem_Edit_Find.Click += new System.EventHandler(this.menuItem_Edit_Find_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 4;
            this.menuItem2.Text = "-";
            // 
            // menuItem_Edit_NextDiffChars
            // 
            this.menuItem_Edit_NextDiffChars.Index = 5;
            this.menuItem_Edit_NextDiffChars.Shortcut = System.Windows.Forms.Shortcut.F4;
            this.menuItem_Edit_NextDiffChars.Text = "次の相違文字列に移動(&I)";
            this.menuItem_Edit_NextDiffChars.Click += new System.EventHandler(this.menuItem_Edit_NextDiffChars_Click);
            // 
            // menuItem_Edit_PrevDiffChars
            // 
            this.menuItem_Edit_PrevDiffChars.Index = 6;
            this.menuItem_Edit_PrevDiffChars.Shortcut = System.Windows.Forms.Shortcut.ShiftF4;
            this.menuItem_Edit_PrevDiffChars.Text = "前の相違文字列に移動(&U)";
            this.menuItem_Edit_PrevDiffChars.Click += new System.EventHandler(this.menuItem_Edit_PrevDiffChars_Click);
            // 
            // menuItem19
            // 
            this.menuItem19.Index = 7;
            this.menuItem19.Text = "-";
            // 
            // menuItem_Edit_Next
            // 
            this.menuItem_Edit_Next.Index = 8;
            this.menuItem_Edit_Next.Shortcut = System.Windows.Forms.Shortcut.F3;
            this.menuItem_Edit_Next.Text = "次の相違行に移動(&N)";
            this.menuItem_Edit_Next.Click += new System.EventHandler(this.menuItem_Edit_Next_Click);
            // 
            // menuItem_Edit_Prev
            // 
            this.menuItem_Edit_Prev.Index = 9;
            this.menuItem_Edit_Prev.Shortcut = System.Windows.Forms.Shortcut.ShiftF3;
            this.menuItem_Edit_Prev.Text = "前の相違行に移動(&P)";
            this.menuItem_Edit_Prev.Click += new System.EventHandler(this.menuItem_Edit_Prev_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 10;
            this.menuItem8.Text = "-";
            // 
            // menuItem_Edit_FindDiff_Left
            // 
            this.menuItem_Edit_FindDiff_Left.Index = 11;
            this.menuItem_Edit_FindDiff_Left.Text = "左の相違点に移動(&L)";
            this.menuItem_Edit_FindDiff_Left.Click += new System.EventHandler(this.menuItem_Edit_FindDiff_Left_Click);
            // 
            // menuItem_Edit_FindDiff_Right
            // 
            this.menuItem_Edit_FindDiff_Right.Index = 12;
            this.menuItem_Edit_FindDiff_Right.Text = "右の相違点に移動(&R)";
            this.menuItem_Edit_FindDiff_Right.Click += new System.EventHandler(this.menuItem_Edit_FindDiff_Right_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 13;
            this.menuItem4.Text = "-";
            // 
            // menuItem_Edit_FindStop
            // 
            this.menuItem_Edit_FindStop.Index = 14;
            this.menuItem_Edit_FindStop.Text = "検索の中断(&S)";
            this.menuItem_Edit_FindStop.Click += new System.EventHandler(this.menuItem_Edit_FindStop_Click);
            // 
            // menuItem_View
            // 
            this.menuItem_View.Index = 2;
            this.menuItem_View.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_View_LeftRange,
            this.menuItem_View_RightRange,
            this.menuItem9,
            this.menuItem_View_LeftPage,
            this.menuItem_View_RightPage,
            this.menuItem13,
            this.menuItem_View_LeftAll,
            this.menuItem_View_RightAll,
            this.menuItem18,
            this.menuItem_View_ActiveLeft,
            this.menuItem_View_ActiveRight});
            this.menuItem_View.Text = "表示範囲(&V)";
            // 
            // menuItem_View_LeftRange
            // 
            this.menuItem_View_LeftRange.Index = 0;
            this.menuItem_View_LeftRange.Text = "表示範囲を一つ左に移動(&L)";
            this.menuItem_View_LeftRange.Click += new System.EventHandler(this.menuItem_View_LeftRange_Click);
            // 
            // menuItem_View_RightRange
            // 
            this.menuItem_View_RightRange.Index = 1;
            this.menuItem_View_RightRange.Text = "表示範囲を一つ右に移動(&R)";
            this.menuItem_View_RightRange.Click += new System.EventHandler(this.menuItem_View_RightRange_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 2;
            this.menuItem9.Text = "-";
            // 
            // menuItem_View_LeftPage
            // 
            this.menuItem_View_LeftPage.Index = 3;
            this.menuItem_View_LeftPage.Text = "表示画面を一画面分左に移動(&U)";
            this.menuItem_View_LeftPage.Click += new System.EventHandler(this.menuItem_View_LeftPage_Click);
            // 
            // menuItem_View_RightPage
            // 
            this.menuItem_View_RightPage.Index = 4;
            this.menuItem_View_RightPage.Text = "表示範囲を一画面分右に移動(&D)";
            this.menuItem_View_RightPage.Click += new System.EventHandler(this.menuItem_View_RightPage_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 5;
            this.menuItem13.Text = "-";
            // 
            // menuItem_View_LeftAll
            // 
            this.menuItem_View_LeftAll.Index = 6;
            this.menuItem_View_LeftAll.Text = "表示範囲を一番左に移動(&H)";
            this.menuItem_View_LeftAll.Click += new System.EventHandler(this.menuItem_LeftAll_Click);
            // 
            // menuItem_View_RightAll
            // 
            this.menuItem_View_RightAll.Index = 7;
            this.menuItem_View_RightAll.Text = "表示範囲を一番右に移動(&E)";
            this.menuItem_View_RightAll.Click += new System.EventHandler(this.menuItem_RightAll_Click);
            // 
            // menuItem18
            // 
            this.menuItem18.Index = 8;
            this.menuItem18.Text = "-";
            // 
            // menuItem_View_ActiveLeft
            // 
            this.menuItem_View_ActiveLeft.Index = 9;
            this.menuItem_View_ActiveLeft.Text = "一つ左のファイルを選択(&P)";
            this.menuItem_View_ActiveLeft.Click += new System.EventHandler(this.menuItem_View_ActiveLeft_Click);
            // 
            // menuItem_View_ActiveRight
            // 
            this.menuItem_View_ActiveRight.Index = 10;
            this.menuItem_View_ActiveRight.Text = "一つ右のファイルを選択(&N)";
            this.menuItem_View_ActiveRight.Click += new System.EventHandler(this.menuItem_View_ActiveRight_Click);
            // 
            // menuItem_Tool
            // 
            this.menuItem_Tool.Index = 3;
            this.menuItem_Tool.Text = "ツール(&T)";
            this.menuItem_Tool.Popup += new System.EventHandler(this.menuItem_Tool_Popup);
            // 
            // menuItem_Config
            // 
            this.menuItem_Config.Index = 4;
            this.menuItem_Config.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Config_ViewADD,
            this.menuItem_Config_ViewRemove,
            this.menuItem5,
            this.menuItem_Config_FixViewRangeView,
            this.menuItem11,
            this.menuItem_Config_ShowOutlineView,
            this.menuItem_Config_ShowTitle,
            this.menuItem_Config_ShowLineNumber,
            this.menuItem_Config_SyncHorizontal,
            this.menuItem_Config_SyncMode,
            this.menuItem21,
            this.menuItem_Config_CaretText,
            this.menuItem17,
            this.menuItem_Config_FindDiff,
            this.menuItem1,
            this.menuItem_Config_InputFilter,
            this.menuItem_Config_CompareFilter,
            this.menuItem_Config_Encoding,
            this.menuItem7,
            this.menuItem_Config_EditFilter,
            this.menuItem_Config_Config});
            this.menuItem_Config.Text = "設定(&C)";
            // 
            // menuItem_Config_ViewADD
            // 
            this.menuItem_Config_ViewADD.Index = 0;
            this.menuItem_Config_ViewADD.Text = "表示ファイル数を増やす(&A)";
            this.menuItem_Config_ViewADD.Click += new System.EventHandler(this.menuItem_Config_ViewADD_Click);
            // 
            // menuItem_Config_ViewRemove
            // 
            this.menuItem_Config_ViewRemove.Index = 1;
            this.menuItem_Config_ViewRemove.Text = "表示ファイル数を減らす(&D)";
            this.menuItem_Config_ViewRemove.Click += new System.EventHandler(this.menuItem_Config_ViewRemove_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 2;
            this.menuItem5.Text = "-";
            // 
            // menuItem_Config_FixViewRangeView
            // 
            this.menuItem_Config_FixViewRangeView.Index = 3;
            this.menuItem_Config_FixViewRangeView.Text = "表示範囲ビューを固定する(&R)";
            this.menuItem_Config_FixViewRangeView.Click += new System.EventHandler(this.menuItem_Config_FixViewRangeView_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 4;
            this.menuItem11.Text = "-";
            // 
            // menuItem_Config_ShowOutlineView
            // 
            this.menuItem_Config_ShowOutlineView.Index = 5;
            this.menuItem_Config_ShowOutlineView.Text = "差分概要を表示する(&O)";
            this.menuItem_Config_ShowOutlineView.Click += new System.EventHandler(this.menuItem_Config_ShowOutlineView_Click);
            // 
            // menuItem_Config_ShowTitle
            // 
            this.menuItem_Config_ShowTitle.Index = 6;
            this.menuItem_Config_ShowTitle.Text = "タイトルを表示する(&T)";
            this.menuItem_Config_ShowTitle.Click += new System.EventHandler(this.menuItem_Config_ShowTitle_Click);
            // 
            // menuItem_Config_ShowLineNumber
            // 
            this.menuItem_Config_ShowLineNumber.Index = 7;
            this.menuItem_Config_ShowLineNumber.Text = "行番号を表示する(&L)";
            this.menuItem_Config_ShowLineNumber.Click += new System.EventHandler(this.menuItem_Config_ShowLineNumber_Click);
            // 
            // menuItem_Config_SyncHorizontal
            // 
            this.menuItem_Config_SyncHorizontal.Index = 8;
            this.menuItem_Config_SyncHorizontal.Text = "横スクロール連動(&H)";
            this.menuItem_Config_SyncHorizontal.Click += new System.EventHandler(this.menuItem_Config_SyncHorizontal_Click);
            // 
            // menuItem_Config_SyncMode
            // 
            this.menuItem_Config_SyncMode.Index = 9;
            this.menuItem_Config_SyncMode.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Config_SyncMode_Cursor,
            this.menuItem_Config_SyncMode_DiffGroup});
            this.menuItem_Config_SyncMode.Text = "縦スクロール連動(&V)";
            // 
            // menuItem_Config_SyncMode_Cursor
            // 
            this.menuItem_Config_SyncMode_Cursor.Index = 0;
            this.menuItem_Config_SyncMode_Cursor.RadioCheck = true;
            this.menuItem_Config_SyncMode_Cursor.Text = "カーソル位置(&C)";
            this.menuItem_Config_SyncMode_Cursor.Click += new System.EventHandler(this.menuItem_Config_SyncMode_Cursor_Click);
            // 
            // menuItem_Config_SyncMode_DiffGroup
            // 
            this.menuItem_Config_SyncMode_DiffGroup.Index = 1;
            this.menuItem_Config_SyncMode_DiffGroup.RadioCheck = true;
            this.menuItem_Config_SyncMode_DiffGroup.Text = "差分の先頭(&D)";
            this.menuItem_Config_SyncMode_DiffGroup.Click += new System.EventHandler(this.menuItem_Config_SyncMode_DiffGroup_Click);
            // 
            // menuItem17
            // 
            this.menuItem17.Index = 12;
            this.menuItem17.Text = "-";
            // 
            // menuItem_Config_FindDiff
            // 
            this.menuItem_Config_FindDiff.Index = 13;
            this.menuItem_Config_FindDiff.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Config_FindDiff_Both,
            this.menuItem_Config_FindDiff_Left,
            this.menuItem_Config_FindDiff_Right});
            this.menuItem_Config_FindDiff.Text = "相違点検索設定(&S)";
            // 
            // menuItem_Config_FindDiff_Both
            // 
            this.menuItem_Config_FindDiff_Both.Checked = true;
            this.menuItem_Config_FindDiff_Both.Index = 0;
            this.menuItem_Config_FindDiff_Both.RadioCheck = true;
            this.menuItem_Config_FindDiff_Both.Text = "両方の相違点を検索(&B)";
            this.menuItem_Config_FindDiff_Both.Click += new System.EventHandler(this.menuItem_Config_FindDiff_Both_Click);
            // 
            // menuItem_Config_FindDiff_Left
            // 
            this.menuItem_Config_FindDiff_Left.Index = 1;
            this.menuItem_Config_FindDiff_Left.RadioCheck = true;
            this.menuItem_Config_FindDiff_Left.Text = "左の相違点を検索(&L)";
            this.menuItem_Config_FindDiff_Left.Click += new System.EventHandler(this.menuItem_Config_FindDiff_Left_Click);
            // 
            // menuItem_Config_FindDiff_Right
            // 
            this.menuItem_Config_FindDiff_Right.Index = 2;
            this.menuItem_Config_FindDiff_Right.RadioCheck = true;
            this.menuItem_Config_FindDiff_Right.Text = "右の相違点を検索(&R)";
            this.menuItem_Config_FindDiff_Right.Click += new System.EventHandler(this.menuItem_Config_FindDiff_Right_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 14;
            this.menuItem1.Text = "-";
            // 
            // menuItem_Config_InputFilter
            // 
            this.menuItem_Config_InputFilter.Index = 15;
            this.menuItem_Config_InputFilter.Text = "入力フィルタ(&I)";
            // 
            // menuItem_Config_CompareFilter
            // 
            this.menuItem_Config_CompareFilter.Index = 16;
            this.menuItem_Config_CompareFilter.Text = "比較フィルタ(&M)";
            // 
            // menuItem_Config_Encoding
            // 
            this.menuItem_Config_Encoding.Index = 17;
            this.menuItem_Config_Encoding.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Config_Encoding_Auto,
            this.menuItem20,
            this.menuItem_Config_Encoding_ShiftJIS,
            this.menuItem_Config_Encoding_JIS,
            this.menuItem_Config_Encoding_EUC_JP,
            this.menuItem_Config_Encoding_utf8,
            this.menuItem_Config_Encoding_utf16,
            this.menuItem_Config_Encoding_utf16be,
            this.menuItem_Config_Encoding_others});
            this.menuItem_Config_Encoding.Text = "開くファイルの文字コード(&E)";
            // 
            // menuItem_Config_Encoding_Auto
            // 
            this.menuItem_Config_Encoding_Auto.Checked = true;
            this.menuItem_Config_Encoding_Auto.Index = 0;
            this.menuItem_Config_Encoding_Auto.RadioCheck = true;
            this.menuItem_Config_Encoding_Auto.Text = "自動選択(&A)";
            this.menuItem_Config_Encoding_Auto.Click += new System.EventHandler(this.menuItem_Config_Encoding_Auto_Click);
            // 
            // menuItem20
            // 
            this.menuItem20.Index = 1;
            this.menuItem20.Text = "-";
            // 
            // menuItem_Config_Encoding_ShiftJIS
            // 
            this.menuItem_Config_Encoding_ShiftJIS.Index = 2;
            this.menuItem_Config_Encoding_ShiftJIS.RadioCheck = true;
            this.menuItem_Config_Encoding_ShiftJIS.Text = "&shift-jis";
            this.menuItem_Config_Encoding_ShiftJIS.Click += new System.EventHandler(this.menuItem_Config_Encoding_ShiftJIS_Click);
            // 
            // menuItem_Config_Encoding_JIS
            // 
            this.menuItem_Config_Encoding_JIS.Index = 3;
            this.menuItem_Config_Encoding_JIS.RadioCheck = true;
            this.menuItem_Config_Encoding_JIS.Text = "iso-2022-jp(&jis)";
            this.menuItem_Config_Encoding_JIS.Click += new System.EventHandler(this.menuItem_Config_Encoding_JIS_Click);
            // 
            // menuItem_Config_Encoding_EUC_JP
            // 
            this.menuItem_Config_Encoding_EUC_JP.Index = 4;
            this.menuItem_Config_Encoding_EUC_JP.RadioCheck = true;
            this.menuItem_Config_Encoding_EUC_JP.Text = "&euc-jp";
            this.menuItem_Config_Encoding_EUC_JP.Click += new System.EventHandler(this.menuItem_Config_Encoding_EUC_JP_Click);
            // 
            // menuItem_Config_Encoding_utf8
            // 
            this.menuItem_Config_Encoding_utf8.Index = 5;
            this.menuItem_Config_Encoding_utf8.RadioCheck = true;
            this.menuItem_Config_Encoding_utf8.Text = "&utf-8";
            this.menuItem_Config_Encoding_utf8.Click += new System.EventHandler(this.menuItem_Config_Encoding_utf8_Click);
            // 
            // menuItem_Config_Encoding_utf16
            // 
            this.menuItem_Config_Encoding_utf16.Index = 6;
            this.menuItem_Config_Encoding_utf16.RadioCheck = true;
            this.menuItem_Config_Encoding_utf16.Text = "u&tf-16";
            this.menuItem_Config_Encoding_utf16.Click += new System.EventHandler(this.menuItem_Config_Encoding_utf16_Click);
            // 
            // menuItem_Config_Encoding_utf16be
            // 
            this.menuItem_Config_Encoding_utf16be.Index = 7;
            this.menuItem_Config_Encoding_utf16be.RadioCheck = true;
            this.menuItem_Config_Encoding_utf16be.Text = "utf-16&be";
            this.menuItem_Config_Encoding_utf16be.Click += new System.EventHandler(this.menuItem_Config_Encoding_utf16be_Click);
            // 
            // menuItem_Config_Encoding_others
            // 
            this.menuItem_Config_Encoding_others.Index = 8;
            this.menuItem_Config_Encoding_others.RadioCheck = true;
            this.menuItem_Config_Encoding_others.Text = "その他(&O)...";
            this.menuItem_Config_Encoding_others.Click += new System.EventHandler(this.menuItem_Config_Encoding_others_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 18;
            this.menuItem7.Text = "-";
            // 
            // menuItem_Config_EditFilter
            // 
            this.menuItem_Config_EditFilter.Index = 19;
            this.menuItem_Config_EditFilter.Text = "フィルタの編集(&F)...";
            this.menuItem_Config_EditFilter.Click += new System.EventHandler(this.menuItem_Config_EditFilter_Click);
            // 
            // menuItem_Config_Config
            // 
            this.menuItem_Config_Config.Index = 20;
            this.menuItem_Config_Config.Text = "設定(&C)...";
            this.menuItem_Config_Config.Click += new System.EventHandler(this.menuItem_Config_Config_Click);
            // 
            // menuItem_Help
            // 
            this.menuItem_Help.Index = 5;
            this.menuItem_Help.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Help_Manual,
            this.menuItem_Help_Version});
            this.menuItem_Help.Text = "ヘルプ(&H)";
            // 
            // menuItem_Help_Manual
            // 
            this.menuItem_Help_Manual.Index = 0;
            this.menuItem_Help_Manual.Text = "取扱説明書(&M)...";
            this.menuItem_Help_Manual.Click += new System.EventHandler(this.menuItem_Help_Manual_Click);
            // 
            // menuItem_Help_Version
            // 
            this.menuItem_Help_Version.Index = 1;
            this.menuItem_Help_Version.Text = "バージョン情報(&A)...";
            this.menuItem_Help_Version.Click += new System.EventHandler(this.menuItem_Help_Version_Click);
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 371);
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel_Title,
            this.statusBarPanel_Cursel,
            this.statusBarPanel_Encoding});
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = new System.Drawing.Size(576, 22);
            this.statusBar.TabIndex = 0;
            this.statusBar.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.statusBar_PanelClick);
            // 
            // statusBarPanel_Title
            // 
            this.statusBarPanel_Title.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanel_Title.Width = 360;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "全てのファイル|*.*";
            this.openFileDialog.Multiselect = true;
            // 
            // panel_AllFileView
            // 
            this.panel_AllFileView.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel_AllFileView.Location = new System.Drawing.Point(0, 0);
            this.panel_AllFileView.Name = "panel_AllFileView";
            this.panel_AllFileView.Size = new System.Drawing.Size(576, 8);
            this.panel_AllFileView.TabIndex = 1;
            // 
            // splitter_AllFileView
            // 
            this.splitter_AllFileView.ContextMenu = this.contextMenu_AllFileView;
            this.splitter_AllFileView.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter_AllFileView.Location = new System.Drawing.Point(0, 8);
            this.splitter_AllFileView.MinSize = 0;
            this.splitter_AllFileView.Name = "splitter_AllFileView";
            this.splitter_AllFileView.Size = new System.Drawing.Size(576, 3);
            this.splitter_AllFileView.TabIndex = 2;
            this.splitter_AllFileView.TabStop = false;
            // 
            // contextMenu_AllFileView
            // 
            this.contextMenu_AllFileView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_AllFileView_LockSize});
            // 
            // menuItem_AllFileView_LockSize
            // 
            this.menuItem_AllFileView_LockSize.Index = 0;
            this.menuItem_AllFileView_LockSize.Text = "サイズを固定する(&F)";
            this.menuItem_AllFileView_LockSize.Click += new System.EventHandler(this.menuItem_AllFileView_LockSize_Click);
            // 
            // panel_Left
            // 
            this.panel_Left.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel_Left.Location = new System.Drawing.Point(0, 11);
            this.panel_Left.Name = "panel_Left";
            this.panel_Left.Size = new System.Drawing.Size(0, 360);
            this.panel_Left.TabIndex = 4;
            // 
            // splitter_Left
            // 
            this.splitter_Left.Enabled = false;
            this.splitter_Left.Location = new System.Drawing.Point(0, 11);
            this.splitter_Left.MinExtra = 0;
            this.splitter_Left.MinSize = 0;
            this.splitter_Left.Name = "splitter_Left";
            this.splitter_Left.Size = new System.Drawing.Size(3, 360);
            this.splitter_Left.TabIndex = 5;
            this.splitter_Left.TabStop = false;
            // 
            // panel_Right
            // 
            this.panel_Right.Controls.Add(this.panel_Main);
            this.panel_Right.Controls.Add(this.splitter_Bottom);
            this.panel_Right.Controls.Add(this.panel_Bottom);
            this.panel_Right.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Right.Location = new System.Drawing.Point(3, 11);
            this.panel_Right.Name = "panel_Right";
            this.panel_Right.Size = new System.Drawing.Size(573, 360);
            this.panel_Right.TabIndex = 6;
            // 
            // panel_Main
            // 
            this.panel_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Main.Location = new System.Drawing.Point(0, 0);
            this.panel_Main.Name = "panel_Main";
            this.panel_Main.Size = new System.Drawing.Size(573, 357);
            this.panel_Main.TabIndex = 2;
            // 
            // splitter_Bottom
            // 
            this.splitter_Bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter_Bottom.Enabled = false;
            this.splitter_Bottom.Location = new System.Drawing.Point(0, 357);
            this.splitter_Bottom.MinExtra = 0;
            this.splitter_Bottom.MinSize = 0;
            this.splitter_Bottom.Name = "splitter_Bottom";
            this.splitter_Bottom.Size = new System.Drawing.Size(573, 3);
            this.splitter_Bottom.TabIndex = 1;
            this.splitter_Bottom.TabStop = false;
            // 
            // panel_Bottom
            // 
            this.panel_Bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_Bottom.Location = new System.Drawing.Point(0, 360);
            this.panel_Bottom.Name = "panel_Bottom";
            this.panel_Bottom.Size = new System.Drawing.Size(573, 0);
            this.panel_Bottom.TabIndex = 0;
            // 
            // menuItem21
            // 
            this.menuItem21.Index = 10;
            this.menuItem21.Text = "-";
            // 
            // menuItem_Config_CaretText
            // 
            this.menuItem_Config_CaretText.Index = 11;
            this.menuItem_Config_CaretText.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Config_CaretText_ByCharCount,
            this.menuItem_Config_CaretText_ByWidth});
            this.menuItem_Config_CaretText.Text = "カーソル位置表示(&U)";
            // 
            // menuItem_Config_CaretText_ByCharCount
            // 
            this.menuItem_Config_CaretText_ByCharCount.Index = 0;
            this.menuItem_Config_CaretText_ByCharCount.Text = "文字数単位(&C)";
            this.menuItem_Config_CaretText_ByCharCount.Click += new System.EventHandler(this.menuItem_Config_CaretText_ByCharCount_Click);
            // 
            // menuItem_Config_CaretText_ByWidth
            // 
            this.menuItem_Config_CaretText_ByWidth.Index = 1;
            this.menuItem_Config_CaretText_ByWidth.Text = "半角文字の幅単位(&W)";
            this.menuItem_Config_CaretText_ByWidth.Click += new System.EventHandler(this.menuItem_Config_CaretText_ByWidth_Click);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(576, 393);
            this.Controls.Add(this.panel_Right);
            this.Controls.Add(this.splitter_Left);
            this.Controls.Add(this.panel_Left);
            this.Controls.Add(this.splitter_AllFileView);
            this.Controls.Add(this.panel_AllFileView);
            this.Controls.Add(this.statusBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.MinimumSize = new System.Drawing.Size(280, 200);
            this.Name = "MainForm";
            this.Text = "Belrovik 差分表示アプリケーション";
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Move += new System.EventHandler(this.MainForm_Move);
            this.Closed += new System.EventHandler(this.MainForm_Closed);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel_Title)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel_Cursel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel_Encoding)).EndInit();
            this.panel_Right.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// 例外をキャッチしないか
			// まず、いったん設定ファイルを読む

			bool nocatch = false;
				
			// If NoCatch.txt exists in the user directory, exceptions are not caught here and go
			// straight to the runtime or debugger.
			try
			{
                string path = Path.Combine(AppUtility.GetUserDirPath(), "NoCatch.txt");
				nocatch = File.Exists(path);
			}
			catch(Exception e)
			{
				// A failure while checking for the file is reported, and startup continues with
				// catching enabled.
				MessageBox.Show(null, e.Message, "エラー");
				// 気にせず進む
			}

			if(nocatch)
				MainImpl(args);
			else
			{
				try
				{
					MainImpl(args);
				}
				catch(Exception e)
				{
					// The full exception text is shown before rethrowing, so the process still
					// ends with the error.
					MessageBox.Show(e.ToString());
					throw;
				}
			}
		}

		/// <summary>
		/// Hands the arguments to the application manager; each MainEvent it raises opens a window
		/// on its own thread through CreateMainWindow_InNewThread.Invoke.
		/// </summary>
		static void MainImpl(string[] args)
		{
			AppMgr mgr = new AppMgr();
			mgr.MainEvent += new AppMgr.MainHandler(CreateMainWindow_InNewThread.Invoke);
			mgr.Init(args);
		}

		/// <summary>
		/// Runs on the window's own STA thread; Application.Run returns when that form closes,
		/// ending the thread.
		/// </summary>
		static void CreateMainWindow(string[] args)
		{
			bool nocatch = false;

			// The same NoCatch.txt check as in Main is repeated here because this runs on a
			// different thread, outside Main's try block.
			try
			{
                string path = Path.Combine(AppUtility.GetUserDirPath(), "NoCatch.txt");
				nocatch = File.Exists(path);
			}
			catch(Exception e)
			{
				MessageBox.Show(null, e.Message, "エラー");
				// 気にせず進む
			}

			if(nocatch)
				Application.Run(new MainForm(args));
			else
			{
				try
				{
					// A failure inside this window's message loop is shown and rethrown on this
					// thread only.
					Application.Run(new MainForm(args));
				}
				catch(Exception e)
				{
					MessageBox.Show(e.ToString());
					throw;
				}
			}
		}

		// このフォームを開いた時の呼び出し（メインスレッドから）
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// クラス共通の開いているウィンドウを記録
			lock(typeof(MainForm))
				windowList.Add(this);
        }

		// アクティベートされた時
		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			// ダイアログが閉じた後もキーがアクティブなビューに届くようにする
			if (mainView != null)
				mainView.FocusActiveView();
			// データ全更新
			if (config.DataManagerConfig.AutoUpdate)
                if (dataManager != null)
					dataManager.UpdateAll();
		}

		// このフォームが閉じられた時（メインスレッドから）
		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			// The find form is only created on demand, so it may not exist yet.
			if (findForm != null)
				findForm.SaveFormItem();

            // Window layout is copied into the config just before it is saved.
            config.MainWindowState.IsMaximize = (WindowState == FormWindowState.Maximized);
            config.MainWindowState.AllFileViewHeight = panel_AllFileView.Height;
            config.MainWindowState.AllFileViewHeight_Locked = !splitter_AllFileView.Enabled;

            config.ErrorWindowSize = errorWindow.Size;
			config.MainViewConfig = mainView.ViewConfig;
			// Each window saves the configuration it loaded and has changed since.
			config.Save();

			// クラス共通の開いているウィンドウを記録
			lock(typeof(MainForm))
			{
				// Removal and the count check happen inside one lock, so exactly one closing
				// window sees the count reach zero and tells the manager to exit.
				windowList.Remove(this);
				if (windowList.Count == 0)
					AppMgr.Instance.Exit();
			}
		}

		/// <summary>
		/// Hides the window first and then calls CloseAll, which records the open files in the
		/// history before clearing them.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            this.Hide();
			CloseAll();
		}

		/// <summary>
		/// 画面の移動
		/// </summary>
		private void MainForm_Move(object sender, System.EventArgs e)
		{
			// Only the normal state is recorded, so the position of a maximized or minimized
			// window never overwrites the saved one.
			if (this.WindowState == FormWindowState.Normal)
				config.MainWindowState.Position = this.Location;
		}

		/// <summary>
		/// 画面のサイズ変更
		/// </summary>
		private void MainForm_Resize(object sender, System.EventArgs e)
		{
			SaveWindowSize();			
		}

		/// <summary>
		/// Clicking the encoding panel moves the active item to the next encoding in its candidate
		/// list and reloads just that item.
		/// </summary>
		private void statusBar_PanelClick(object sender, StatusBarPanelClickEventArgs e)
		{
			// イベント
			if (e.StatusBarPanel == statusBarPanel_Encoding)
			{
				TextItem item = viewManager.ActiveTextItem;
				if (item == null) return;
				
				// 回せるエンコーディングのリスト
				ArrayList al = new ArrayList();
				if (item.FirstEncodingList != null)
					al.AddRange(item.FirstEncodingList);
				if (item.NextEncodingList != null)
					al.AddRange(item.NextEncodingList);

				if (al.Count != 0)
				{
					// Example: candidates [A, B, C] with current C gives 2+1 = 3, which wraps to
					// 0, so A is chosen; a current encoding not in the list gives -1+1 = 0.
					int index = al.IndexOf(item.Encoding);
					index ++;
					if (index == al.Count)
						index = 0;

					// The reload targets the data index, which is the first visible item plus the
					// active view's position, and runs only if the item accepted the new encoding.
					if (item.SetSourceEncoding(new Encoding[] { (Encoding)al[index] }))
						dataManager.Reload(viewManager.ViewFirst+viewManager.ActiveViewIndex, 1);
				}
			}
		}

		/// <summary>
		/// あらゆるキー入力イベント
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Configured shortcuts are checked before normal key handling; the first matching item
			// runs its menu command and the key is consumed.
			ShortcutKey key = new ShortcutKey(keyData, Control.ModifierKeys);

			foreach(ShortcutItem item in config.MenuShortcutConfig.ItemList)
				if(item.Key == key)
				{
                    item.Invoke(mainMenu);
					return true;
				}
			
			return base.ProcessCmdKey(ref msg, keyData);
		}


		/// <summary>
		/// アクティブなビューが変わったらタイトルやステータスバーを更新
		/// </summary>
		private void OnActiveViewChanged(int oldIndex, int newIndex)
		{
			// Handlers move from the previous active item to the new one, so status updates come
			// only from the item being shown.
			if(oldActiveTextItem != null)
			{
				oldActiveTextItem.ReadyTextEvent -= new EventHandler(this.OnReadyActiveText);
				oldActiveTextItem.CaretStateChanged -= new TextItem.CaretStateChanged_EventHandler(this.ActiveItem_CaretStateChanged);
			}

			// -1 means no view is active: the title and the status panels are reset and no item
			// stays subscribed.
			if (newIndex == -1)
			{
				this.Text = "Belrovik 差分表示アプリケーション";
				statusBarPanel_Title.Text = "";
				statusBarPanel_Encoding.Text = "";
				oldActiveTextItem = null;
			}
			else
			{
				TextItem item = viewManager.ActiveTextItem;
				item.ReadyTextEvent += new EventHandler(this.OnReadyActiveText);
				item.CaretStateChanged += new TextItem.CaretStateChanged_EventHandler(this.ActiveItem_CaretStateChanged);
				string title = item.Title;
				this.Text = title + " - Belrovik";
				statusBarPanel_Title.Text = title;
				statusBarPanel_Encoding.Text = item.EncodingName;

				oldActiveTextItem = item;
			}

			UpdateStatusBarPanel_Cursel();
			UpdateControlEnable();
		}


		/// <summary>
		/// カーソル位置が変わったら。
		/// </summary>
		private void ActiveItem_CaretStateChanged(CaretState oldCaret, CaretState newCaret)
		{
			UpdateStatusBarPanel_Cursel();
		}

		/// <summary>
		/// カーソル位置表示を更新する
		/// </summary>
		private void UpdateStatusBarPanel_Cursel()
		{
			// Shows the caret of the subscribed item in the unit chosen in the config; with no
			// active item the panel is cleared.
			if (oldActiveTextItem == null)
			{
				// 空
				statusBarPanel_Cursel.Text = string.Empty;
				return;
			}
			CaretState	caret	= oldActiveTextItem.CaretState;
			TextPos		pos		= caret.CaretPos.Pos;

			switch (config.MainFormConfig.CaretTextType)
			{
				case MainFormConfig.CaretTextTypes.ByCharCount:
					statusBarPanel_Cursel.Text = string.Format("{0:###0} 行 {1:###0} 字", pos.Line + 1, pos.Column + 1);
					break;

				case MainFormConfig.CaretTextTypes.ByWidth:
					string columnText;
					// The width-based column needs the item's text to be ready; until then the
					// column is left blank and only the line is shown.
					if (oldActiveTextItem.IsReady == true)
						columnText = string.Format("{0:###0}", oldActiveTextItem.ToSingleByteColumn(pos) + 1);
					else
						columnText = string.Empty;
					statusBarPanel_Cursel.Text = string.Format("{0:###0} 行 {1} 桁", pos.Line + 1, columnText);
					break;

				default:
					statusBarPanel_Cursel.Text = string.Empty;
					break;
			}
		}


		//--------------------------------------------------------------------------
		/// <summary>
		/// 候補の検索の終了を受け取る。
		/// </summary>
		private void OnWorkFinished()
		{
			// Menu enablement depends on view and data counts, which may change when background
			// work ends.
			UpdateControlEnable();
		}

		private void OnUpdateHistory(object sender, System.EventArgs e)
		{
            // 履歴データの更新通知
            try
            {
                // Rebuilds the recent-files menu; each entry's position equals its history index,
                // which menuItem_File_History_Click relies on.
                history.SetMenu(menuItem_File_History.MenuItems, new EventHandler(this.menuItem_File_History_Click));

                // MenuItem を更新したからショートカットを割りなおし
                config.MenuShortcutConfig.SetMenuShortcut(mainMenu);
			}
			catch (Exception ex)
			{
				// If the history cannot be shown it is cleared, and any error from clearing is
				// ignored so the message still appears.
				try{history.Clear();}catch{}
				MessageBox.Show(this, "履歴データの読み込み中にエラーが発生しました。\n\n" + ex.ToString(), "エラー");
			}
		}

		/// <summary>
		/// カレントの TextObjectが準備できた
		/// </summary>
		private void OnReadyActiveText(object sender, System.EventArgs e)
		{
			// Posted to this form's thread so the status bar is updated there, whichever thread
			// raised the event.
			this.BeginInvoke(new EventHandler(OnReadyActiveText_Impl));
		}
		private void OnReadyActiveText_Impl(object sender, System.EventArgs e)
		{
			TextItem item = viewManager.ActiveTextItem;
			if (item != null)
				statusBarPanel_Encoding.Text = item.EncodingName;

            UpdateStatusBarPanel_Cursel();
		}

		private void OnItemModify(int index, int length)
		{
			// Set when items are inserted or removed while any remain; Open resets it to false.
			Modify = (dataManager.Count != 0);
		}

		private void OnErrorOccured()
		{
            // Posted to this form's thread, where the data manager is told to fix the error.
            this.BeginInvoke(new NoParamMethod(OnErrorOccured_Impl));
		}

		private void OnErrorOccured_Impl()
		{
			dataManager.FixError();
		}		

        /// <summary>
        /// フィルタのリストが更新されたら。
        /// </summary>
        private void OnFilterListModified(object sender, EventArgs e)
        {
            // The filter submenus are rebuilt from the new list, which creates new menu items.
            config.InputFilterConfig.SetMenu(menuItem_Config_InputFilter.MenuItems, menuItem_Config_CompareFilter.MenuItems);

            // MenuItem を更新したからショートカットを割りなおし
            config.MenuShortcutConfig.SetMenuShortcut(mainMenu);
        }

		/// <summary>
		/// 一部のGUIの有効化・無効化をする。
		/// </summary>
		private void UpdateControlEnable()
		{
			// ビューの幅
			menuItem_Config_ViewRemove.Enabled = (viewManager.ViewCount > 1);
			// Adding a view is offered only while more items are loaded than the current maximum
			// number of views.
			menuItem_Config_ViewADD.Enabled = (dataManager.Count > viewManager.ViewCountMax);
			// 左移動可能か
			menuItem_View_LeftRange.Enabled = (viewManager.ViewFirst != 0);
			// 右移動可能か
			menuItem_View_RightRange.Enabled = (dataManager.Count != viewManager.ViewFirst + viewManager.ViewCount);
			// 左移動可能か
			menuItem_View_LeftPage.Enabled = (viewManager.ViewFirst != 0);
			// 右移動可能か
			menuItem_View_RightPage.Enabled = (dataManager.Count != viewManager.ViewFirst + viewManager.ViewCount);
			// 左移動可能か
			menuItem_View_LeftAll.Enabled = (viewManager.ViewFirst != 0);
			// 右移動可能か
			menuItem_View_RightAll.Enabled = (dataManager.Count != viewManager.ViewFirst + viewManager.ViewCount);
			// 左右のファイルを選択できるかどうか
			menuItem_View_ActiveLeft.Enabled = 
				(dataManager.Count != 0)
				&& viewManager.ActiveViewIndex + viewManager.ViewFirst != 0;
			// The active item's data index is ViewFirst plus ActiveViewIndex; moving right is
			// offered unless it is the last loaded item.
			menuItem_View_ActiveRight.Enabled =
				(dataManager.Count != 0)
				&& viewManager.ActiveViewIndex + viewManager.ViewFirst != dataManager.Count - 1;
			// 相違点に移動できるかどうか
			menuItem_Edit_FindDiff_Left.Enabled = 
				(dataManager.Count != 0)
				&& viewManager.ActiveViewIndex + viewManager.ViewFirst != 0;
			// The right-difference search uses the same test as selecting the right file.
			menuItem_Edit_FindDiff_Right.Enabled =
				(dataManager.Count != 0)
				&& viewManager.ActiveViewIndex + viewManager.ViewFirst != dataManager.Count - 1;

			// 入力ビューがあるか
			bool isInput = (viewManager.ViewCount != 0);
			// 編集があるかどうか
			menuItem_Edit_Copy.Enabled = isInput;
			// Every command that needs an open view follows whether any view exists at all.
			menuItem_Edit_SelectAll.Enabled = isInput;
			// 検索できるかどうか
			menuItem_Edit_Next.Enabled = isInput;
			menuItem_Edit_Prev.Enabled = isInput;
            menuItem_Edit_NextDiffChars.Enabled = isInput;
            menuItem_Edit_PrevDiffChars.Enabled = isInput;
			// ファイル出力ができるかどうか
			menuItem_File_Output.Enabled = isInput;
			// 再読込ができるかどうか
			menuItem_File_Reload.Enabled = isInput;
			menuItem_File_ReloadNew.Enabled = isInput;			
			menuItem_File_ReloadAll.Enabled = isInput;
			menuItem_File_ReloadNewAll.Enabled = isInput;
			// 閉じる事ができるかどうか
			menuItem_File_Close.Enabled = isInput;
			menuItem_File_CloseAll.Enabled = isInput;
			// ファイル情報ができるかどうか
			menuItem_File_FileInfo.Enabled = isInput;
        }

        /// <summary>
        /// 同期モードのチェックを更新する。
        /// </summary>
        private void UpdateSyncModeCheck()
        {
			// Both items are cleared first, so a mode matching neither case leaves both unchecked.
			menuItem_Config_SyncMode_Cursor.Checked = false;
			menuItem_Config_SyncMode_DiffGroup.Checked = false;
			switch (mainView.SyncVScrollMode)
			{
				case SyncVScrollMode.Cursor:
					menuItem_Config_SyncMode_Cursor.Checked = true;
					break;
				case SyncVScrollMode.DiffGroup:
					menuItem_Config_SyncMode_DiffGroup.Checked = true;
					break;
			}
		}

		/// <summary>
		/// 検索メニューの更新
		/// </summary>
		private void UpdateSearchMenu()
		{
			// Called on every SearchStateChanged, so Stop is enabled only while a search runs.
			menuItem_Edit_FindStop.Enabled = viewManager.IsSearchNow;
		}

		/// <summary>
		/// オープンする
		/// </summary>
		private void Open(OpenInfo info)
		{
			// A request that opens nothing is not added to the history, and one that fails is
			// removed from it so a broken entry does not stay.
			try
			{
				info.Open(viewManager, config.InputFilterConfig.FilterList);
				if(info.IsEmpty == false)
					history.AddHistory(info);
			}
            catch (Exception e)
            {
				history.RemoveHistory(info);
                MessageBox.Show(this, e.Message, "エラー");
            }
			// Modify is reset after the open, whatever the open raised.
			Modify = false;
		}

		/// <summary>
		/// 全てのドキュメントを閉じる
		/// </summary>
		private void CloseAll()
		{
			// まず履歴データを生成する。
			ArrayList list = new ArrayList();
			// Only items that carry their open information can be recorded; others are left out of
			// the history entry.
			for(int i=0; i<dataManager.Count; i++)
			{
				OpenInfo.ItemGroup group = dataManager.GetTextItem(i).OpenInfo;
				if(group != null)
					list.Add(group);
			}
			if(list.Count != 0)
			{
				// ソートする
				OpenInfo info = new OpenInfo();
				// All recorded items go into one group with the sort type fixed at Unknown.
				info.Groups = new OpenInfo.SortGroup[]
				{
					// とりあえず、後々ソートもできるようにしているがUnknownで固定する。
					new OpenInfo.SortGroup((OpenInfo.ItemGroup[])list.ToArray(typeof(OpenInfo.ItemGroup)), OpenInfo.SortType.Unknown)
				};
				// アクティブブロードのこまごま
				info.ActiveFileId = viewManager.ActiveTextItem.Id;
				// The caret position is stored only when the active file has a non-empty id.
				if (info.ActiveFileId.Length != 0)
					info.CaretPos = viewManager.ActiveTextItem.CaretState.CaretPos.Pos;
				// 表示ビュー数
				info.ViewCount = viewManager.ViewCount;
				// 登録
                try
                {
                    // Data is cleared before the entry is added; the final Clear also covers the
                    // cases with nothing to record or a failed add.
                    dataManager.Clear();
                    this.Update();
                    history.AddHistory(info);
                }
                catch (Exception e)
                {
                    history.RemoveHistory(info);
                    MessageBox.Show(this, e.Message, "エラー");
                }
			}
			// Runs on every path, so after CloseAll no items remain loaded.
			dataManager.Clear();
		}

		#region ISyncInvoke メンバ
		/// <summary>
		/// Blocks until the delegate has run on this form's thread and returns its result.
		/// </summary>
		object ISyncInvoke.Invoke(Delegate b)
		{
			return base.Invoke(b);
		}
		/// <summary>
		/// Queues the delegate on this form's thread without waiting.
		/// </summary>
		IAsyncResult	ISyncInvoke.BeginInvoke(Delegate b)
		{
			return base.BeginInvoke(b);
		}
		#endregion
		
		/// <summary>
		/// Lets callers pump this form's pending messages during long work.
		/// </summary>
		public void DoEvents()
		{
			Application.DoEvents();
		}

		//--------------------------------------------------------------------
		#region 文字コードメニューの処理

		/// <summary>
		/// 開く文字コードの設定をメニューに反映する。
		/// </summary>
		private void UpdateEncodingCheck()
		{
			// 初期化
			menuItem_Config_Encoding_Auto.Checked = false;
			// Every item is unchecked first so exactly one ends up checked after the switch.
			menuItem_Config_Encoding_ShiftJIS.Checked = false;
			menuItem_Config_Encoding_JIS.Checked = false;
			menuItem_Config_Encoding_EUC_JP.Checked = false;
			menuItem_Config_Encoding_utf8.Checked = false;
			menuItem_Config_Encoding_utf16.Checked = false;
			menuItem_Config_Encoding_utf16be.Checked = false;
			menuItem_Config_Encoding_others.Checked = false;

			// 更新
			switch (config.DataManagerConfig.OpenEncoding)
			{
				// null means automatic detection; names are matched exactly, and any other name
				// checks the Others item.
				case null:
					menuItem_Config_Encoding_Auto.Checked = true;
					break;
				case "Shift-JIS":
					menuItem_Config_Encoding_ShiftJIS.Checked = true;
					break;
				case "EUC-JP":
					menuItem_Config_Encoding_EUC_JP.Checked = true;
					break;
				case "ISO-2022-JP":
					menuItem_Config_Encoding_JIS.Checked = true;
					break;
				case "UTF-8":
					menuItem_Config_Encoding_utf8.Checked = true;
					break;
				case "UTF-16":
					menuItem_Config_Encoding_utf16.Checked = true;
					break;
				case "UTF-16BE":
					menuItem_Config_Encoding_utf16be.Checked = true;
					break;
				default:
					menuItem_Config_Encoding_others.Checked = true;
					break;
			}

			// Open時のエンコーディングリスト更新
			if (config.DataManagerConfig.OpenEncoding == null)
				openEncodings = AppUtility.JapaneseEncodingList;
			else
				openEncodings = new Encoding[] { Encoding.GetEncoding(config.DataManagerConfig.OpenEncoding) };
			// In automatic mode the Japanese encoding list is used; otherwise Encoding.GetEncoding
			// turns the name into a single encoding and throws for unknown names. The main view
			// receives the same list.
			mainView.OpenEncodings = openEncodings;
		}

		/// <summary>
		/// Shows the current difference-search direction; Invalid checks nothing, and the
		/// constructor already replaced Invalid with Both.
		/// </summary>
		private void UpdateFindDiffOptionCheck()
		{
			// 初期化
			menuItem_Config_FindDiff_Both.Checked = false;
			menuItem_Config_FindDiff_Left.Checked = false;
			menuItem_Config_FindDiff_Right.Checked = false;

			// 更新
			switch (config.MainViewConfig.FindDiffOption)
			{
				case TextView.FindDiffOption.Both:
					menuItem_Config_FindDiff_Both.Checked = true;
					break;
				case TextView.FindDiffOption.Left:
					menuItem_Config_FindDiff_Left.Checked = true;
					break;
				case TextView.FindDiffOption.Right:
					menuItem_Config_FindDiff_Right.Checked = true;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// カーソル位置表示のメニューの更新
		/// </summary>
		private void UpdateCaretTextCheck()
		{
			// 初期化
			menuItem_Config_CaretText_ByCharCount.Checked = false;
			// Both are cleared so an unknown caret text type leaves neither checked.
			menuItem_Config_CaretText_ByWidth.Checked = false;

			// 更新
			switch (config.MainFormConfig.CaretTextType)
			{
				case MainFormConfig.CaretTextTypes.ByCharCount:
					menuItem_Config_CaretText_ByCharCount.Checked = true;
					break;

				case MainFormConfig.CaretTextTypes.ByWidth:
					menuItem_Config_CaretText_ByWidth.Checked = true;
					break;

				default:
					break;
			}
		}

		#endregion

		/// <summary>
		/// ツールメニュー更新
		/// </summary>
		private void UpdateToolMenu()
		{
			// The Tool menu is rebuilt so item i stands for ToolList[i]; the click and popup
			// handlers find a tool by the menu item's index.
			Menu.MenuItemCollection items = menuItem_Tool.MenuItems;
			ExternalToolConfig.ToolItem[] toolItems = config.ExternalToolConfig.ToolList;
			EventHandler onClick = new EventHandler(this.menuItem_Tool_X_OnClick);
            
			// 初期化
				items.Clear();

			// 追加
			for(int i=0; i<toolItems.Length; i++)
			{
				MenuItem newItem = new MenuItem(toolItems[i].Name, onClick);
				// Hidden tools still get an item, so the indexes stay aligned with ToolList.
				newItem.Visible = toolItems[i].Visible;

				items.Add(newItem);
			}
		}

		//--------------------------------------------------------------------
		#region ファイルメニュー

		/// <summary>
		/// 新しいウィンドウを開く
		/// </summary>
		private void menuItem_File_NewWindow_Click(object sender, System.EventArgs e)
		{
			// A new window starts on its own thread with an empty command line.
			CreateMainWindow_InNewThread.Invoke(new string[0]);
		}

		/// <summary>
		/// ファイルを選択して開く
		/// </summary>
		private void menuItem_File_Open_Click(object sender, System.EventArgs e)
		{
			// Several files can be chosen at once; each becomes an item using the current
			// encodings and filters.
			if (openFileDialog.ShowDialog() != DialogResult.OK)
				return;

			TextItem[] items = new TextItem[openFileDialog.FileNames.Length];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = new TextItem(
					new TextSource_File(openFileDialog.FileNames[i], openEncodings),
					config.InputFilterConfig.InputFilter,
					config.InputFilterConfig.CompareFilter);
			}
			// Inserted at the active view's position, or at 0 when no view is active.
			viewManager.Insert(Math.Max(0, viewManager.ActiveViewIndex), items);
		}

		/// <summary>
		/// コマンドラインを入力して開く
		/// </summary>
		private void menuItem_File_InputOpen_Click(object sender, System.EventArgs e)
		{
			CmdLineInputForm form = new CmdLineInputForm();
			// A width of -1 marks a dialog size that has not been saved.
			if (config.CmdLineInputFormConfig.WindowSize.Width != -1)
			{
				form.Size = config.CmdLineInputFormConfig.WindowSize;
				form.AutoScale = false;
			}
			form.CmdLine = config.CmdLineInputFormConfig.LastCommandLine;

			if (form.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					string[] cmdLine = form.CmdLine;
					// Handled like the startup command line: optionally saved for debugging,
					// remembered if non-empty, then parsed and opened.
					if (config.DebugConfig.SaveCmdLine) DebugUtility.SaveCmdLine(cmdLine);
					if (cmdLine.Length != 0)
						config.CmdLineInputFormConfig.LastCommandLine = cmdLine;

					ArgumentParser parser = new ArgumentParser(cmdLine, config.DataManagerConfig.OpenEncoding,
						config.InputFilterConfig.InputFilter.Id,
						config.InputFilterConfig.CompareFilter.Id,
						config.InputFilterConfig.FilterList);
					Open(parser.OpenInfo);
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, "エラー");
				}
			}
			// The dialog's size is remembered even when it was cancelled.
			config.CmdLineInputFormConfig.WindowSize = form.Size;
		}

		/// <summary>
		/// クリップボードから開く
		/// </summary>
		private void menuItem_File_Paste_Click(object sender, System.EventArgs e)
		{
			try
			{
				// File-drop data takes priority over text; if neither format is present, nothing
				// is opened.
				IDataObject data = Clipboard.GetDataObject();
				// An empty clipboard gives no data object under Mono; nothing is opened then.
				if (data == null)
					return;

				// ファイルの場合
				string[] files = (string[])data.GetData(DataFormats.FileDrop, true);
				if (files != null)
				{
					ArrayList list = new ArrayList();
					for (int i = 0; i < files.Length; i++)
					{
						// Paths that are not existing files, such as directories, are skipped.
						if (File.Exists(files[i]))
							list.Add(new TextItem(
								new TextSource_File(files[i], openEncodings),
								config.InputFilterConfig.InputFilter,
								config.InputFilterConfig.CompareFilter));
					}
					viewManager.Insert(Math.Max(0, viewManager.ActiveViewIndex), (TextItem[])list.ToArray(typeof(TextItem)));
					return;
				}

				// テキストの場合
				string text = (string)data.GetData(DataFormats.Text, true);
				if (text != null)
				{
					// The current time in the title tells apart several pastes from the clipboard.
					string title = string.Format("クリップボード:{0}", DateTime.Now);
					TextSource source = new TextSource_String(title, text);
					TextItem item = new TextItem(source, config.InputFilterConfig.InputFilter, config.InputFilterConfig.CompareFilter);
					// Example: ViewFirst 2 and active view 1 give data index 3; the item is
					// inserted at view position 1 and data item 3, the new one, becomes active.
					int index = viewManager.ViewFirst + Math.Max(0, viewManager.ActiveViewIndex);
					viewManager.Insert(index - viewManager.ViewFirst, new TextItem[] { item });
					viewManager.SetActiveView_ByDataIndex(index);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "エラー");
			}
		}

		private void menuItem_File_Reload_Click(object sender, System.EventArgs e)
		{
			// Reloads the active item with its current settings.
			mainView.Reload();
		}

		private void menuItem_File_ReloadAll_Click(object sender, System.EventArgs e)
		{
			mainView.ReloadAll();
		}

		/// <summary>
		/// 現在の設定で再読込
		/// </summary>
		private void menuItem_File_ReloadNew_Click(object sender, System.EventArgs e)
		{
			// Reapplies the current encoding setting and both filters to the active item before
			// reloading it.
			TextItem item = mainView.ViewManager.ActiveTextItem;
			item.SetSourceEncoding(AppUtility.String_to_EncodingList(config.DataManagerConfig.OpenEncoding));
			item.InputFilter = config.InputFilterConfig.InputFilter;
			item.CompareFilter = config.InputFilterConfig.CompareFilter;
			mainView.Reload();
		}

		/// <summary>
		/// 現在の設定で全て再読込
		/// </summary>
		private void menuItem_File_ReloadNewAll_Click(object sender, System.EventArgs e)
		{
			// The same reapplication for every loaded item, followed by one reload of all.
			int count = dataManager.Count;
			for (int i = 0; i < count; i++)
			{
				TextItem item = dataManager.GetTextItem(i);
				item.SetSourceEncoding(AppUtility.String_to_EncodingList(config.DataManagerConfig.OpenEncoding));
				item.InputFilter = config.InputFilterConfig.InputFilter;
				item.CompareFilter = config.InputFilterConfig.CompareFilter;
			}
			mainView.ReloadAll();
		}

		private void menuItem_File_Close_Click(object sender, System.EventArgs e)
		{
			// The active view position is turned into a data index before removal; with no active
			// view nothing happens.
			int index = viewManager.ActiveViewIndex;
			if (index == -1)
				return;
			dataManager.Remove(viewManager.ViewFirst + index, 1);
		}

		private void menuItem_File_CloseAll_Click(object sender, System.EventArgs e)
		{
			CloseAll();
		}

		/// <summary>
		/// ファイル出力
		/// </summary>
		private void menuItem_File_Output_Click(object sender, System.EventArgs e)
		{
			try
			{
				SaveFileDialog dialog = outputFileDialog;
				if (dialog == null)
				{
					dialog = outputFileDialog = new SaveFileDialog();
					dialog.Filter = "テキストファイル (*.txt)|*.txt|拡張 Windows メタファイル[EMFのみ] (*.emf)|*.emf|拡張 Windows メタファイル[EMF,EMF+] (*.emf)|*.emf|拡張 Windows メタファイル[EMF+のみ] (*.emf)|*.emf|ビットマップ イメージ (*.bmp)|*.bmp|Portable Network Graphics (*.png)|*.png|全てのファイル (*.*)|*.*";
					// Index 7 is the last entry, All files; FilterIndex counts from 1.
					dialog.FilterIndex = 7;
					dialog.Title = "ファイル出力";
				}

				if (dialog.ShowDialog() != DialogResult.OK)
					return;

				int filterIndex = dialog.FilterIndex;
				// For "All files" the format is chosen from the extension. An emf file gets the
				// EMF+EMF+ dual format (3); a txt file or any other name gets the text report (1).
				if (filterIndex == 7)
				{
					// 全てのファイルの場合は拡張子から判断する
					string fileName = dialog.FileName.ToLower();
					// Example: "diff.PNG" is lowercased and ends with "png", so index 6 is used
					// and a PNG image is written.
					if (fileName.EndsWith("emf"))
						filterIndex = 3;
					else if (fileName.EndsWith("bmp"))
						filterIndex = 5;
					else if (fileName.EndsWith("png"))
						filterIndex = 6;
					else
						filterIndex = 1;
				}

				// 1 writes a text report; 2 to 4 write EMF in the three EmfType variants; 5 and 6
				// write bitmap and PNG images of the main view.
				switch (filterIndex)
				{
					case 1:
						// The report covers the items currently in view, from ViewFirst through
						// ViewFirst+ViewCount.
						ReportFileMaker maker = new ReportFileMaker(dataManager, new IntRange(viewManager.ViewFirst, viewManager.ViewFirst + viewManager.ViewCount));
						using (TextWriter writer = new StreamWriter(dialog.FileName))
						{
							ReportFileMaker.FCTypeReportConfig reportConfig = new ReportFileMaker.FCTypeReportConfig();
							reportConfig.PaddingLineCount = 1;
							maker.SaveFCTypeReport(writer, reportConfig);
						}
						break;
					case 2:
						mainView.PaintToFile(dialog.FileName, ImageFormat.Emf, EmfType.EmfOnly);
						break;
					case 3:
						mainView.PaintToFile(dialog.FileName, ImageFormat.Emf, EmfType.EmfPlusDual);
						break;
					case 4:
						mainView.PaintToFile(dialog.FileName, ImageFormat.Emf, EmfType.EmfPlusOnly);
						break;
					case 5:
						mainView.PaintToFile(dialog.FileName, ImageFormat.Bmp, EmfType.EmfPlusOnly);
						break;
					case 6:
						mainView.PaintToFile(dialog.FileName, ImageFormat.Png, EmfType.EmfPlusOnly);
						break;
				}
			}
			catch (Exception ex)
			{
				// The full exception text is shown, including its stack.
				MessageBox.Show(this, ex.ToString());
			}
		}

		/// <summary>
		/// ファイル情報
		/// </summary>
		private void menuItem_File_FileInfo_Click(object sender, System.EventArgs e)
		{
			int index = viewManager.ActiveViewIndex;
			if (index == -1)
				return;

			// The dialog gets the active item and viewManagerEx's entries for view positions
			// index-1 and index.
			FilePropertyForm form = new FilePropertyForm(viewManager.ActiveTextItem, viewManagerEx.GetDiffItemEx(index - 1), viewManagerEx.GetDiffItemEx(index));
			form.ShowDialog(this);
		}

		/// <summary>
		/// 履歴から開く
		/// </summary>
		private void menuItem_File_History_Click(object sender, System.EventArgs e)
		{
			try
			{
				MenuItem item = (MenuItem)sender;
				dataManager.Clear();
				// The clicked item's Index selects the matching history entry; current files are
				// cleared first, so the entry replaces them.
				history[item.Index].Open(viewManager, config.InputFilterConfig.FilterList);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "エラー");
			}
		}

		private void menuItem_File_Exit_Click(object sender, System.EventArgs e)
		{
			// Close raises Closing and Closed, which record history and save the config.
			Close();
		}

		/// <summary>
		/// 全てのウィンドウを閉じる
		/// </summary>
		private void menuItem_File_ExitAll_Click(object sender, System.EventArgs e)
		{
			lock(typeof(MainForm))
			{
				// A snapshot is taken because windows remove themselves from the list as they
				// close; BeginInvoke runs each Close on its own window's thread.
				foreach (MainForm form in windowList.ToArray(typeof(MainForm)))
					form.BeginInvoke(new EventHandler(form.menuItem_File_Exit_Click), new object[] { this, EventArgs.Empty });
			}
		}

		#endregion

		//--------------------------------------------------------------------
		#region 編集メニュー

		private void menuItem_Edit_Copy_Click(object sender, System.EventArgs e)
		{
			mainView.Cmd_Copy();
		}

		private void menuItem_Edit_SelectAll_Click(object sender, System.EventArgs e)
		{
			// Only acts when a view is active.
			if (viewManager.ActiveViewIndex != -1)
				viewManager.ActiveTextItem.SelectAll();
		}

		/// <summary>
		/// 検索ウィンドウを表示する
		/// </summary>
		private void menuItem_Edit_Find_Click(object sender, System.EventArgs e)
		{
			if (findForm == null)
			{
				findForm = new FindForm(config.FindConfig, viewManager);
				findForm.Owner = this;
				Rectangle screen = Screen.GetBounds(this);

				// まず中央に配置
				findForm.Left = (Left + Right - findForm.Width) / 2;
				findForm.Top = (Top + Bottom - findForm.Height) / 2;
				// 画面内に収める
				findForm.Left = Math.Min(screen.Right - findForm.Width, findForm.Left);
				findForm.Left = Math.Max(findForm.Left, 0);
				findForm.Top = Math.Min(screen.Bottom - findForm.Height, findForm.Top);
				findForm.Top = Math.Max(findForm.Top, 0);
				// メインウィンドウに重ならない位置があればそこへ移動
				if (findForm.Height <= Top)
					findForm.Top = Top - findForm.Height;
				else if (Bottom + findForm.Height <= screen.Bottom)
					findForm.Top = Bottom;
				else if (findForm.Width <= Left)
					findForm.Left = Left - findForm.Width;
				else if (Right + findForm.Width <= screen.Right)
					findForm.Left = Right;
			}
			findForm.Show();
			findForm.Activate();
		}

		private void menuItem_Edit_Next_Click(object sender, System.EventArgs e)
		{
			mainView.Cmd_FindNext();
		}

		private void menuItem_Edit_Prev_Click(object sender, System.EventArgs e)
		{
			mainView.Cmd_FindPrev();
		}

		private void menuItem_Edit_NextDiffChars_Click(object sender, System.EventArgs e)
		{
			mainView.Cmd_JumpNextDiffChars();
		}

		private void menuItem_Edit_PrevDiffChars_Click(object sender, System.EventArgs e)
		{
			mainView.Cmd_JumpPrevDiffChars();
		}

		private void menuItem_Edit_FindDiff_Left_Click(object sender, System.EventArgs e)
		{
			// false searches toward the left neighbour, true toward the right, matching the two
			// menu items.
			viewManager.FindSelectionDiff(false);
		}

		private void menuItem_Edit_FindDiff_Right_Click(object sender, System.EventArgs e)
		{
			viewManager.FindSelectionDiff(true);
		}

		private void menuItem_Edit_FindStop_Click(object sender, System.EventArgs e)
		{
			viewManager.FindStop();
		}

		#endregion

		//--------------------------------------------------------------------
		#region 表示範囲メニュー

		private void menuItem_View_LeftRange_Click(object sender, System.EventArgs e)
		{
			viewManager.MoveViewRange(-1);
		}

		private void menuItem_View_RightRange_Click(object sender, System.EventArgs e)
		{
			viewManager.MoveViewRange(1);
		}

		private void menuItem_View_LeftPage_Click(object sender, System.EventArgs e)
		{
			// A page moves by the number of views currently shown.
			viewManager.MoveViewRange(-viewManager.ViewCount);
		}

		private void menuItem_View_RightPage_Click(object sender, System.EventArgs e)
		{
			viewManager.MoveViewRange(viewManager.ViewCount);
		}

		private void menuItem_LeftAll_Click(object sender, System.EventArgs e)
		{
			// The extreme values ask the view manager to move as far as it can in each direction.
			viewManager.MoveViewRange(int.MinValue);
		}

		private void menuItem_RightAll_Click(object sender, System.EventArgs e)
		{
			viewManager.MoveViewRange(int.MaxValue);
		}

		private void menuItem_View_ActiveLeft_Click(object sender, System.EventArgs e)
		{
			// Moves the active selection one file left; the right-hand version passes 1.
			viewManager.SetActiveView_ByMove(-1);
		}

		private void menuItem_View_ActiveRight_Click(object sender, System.EventArgs e)
		{
			viewManager.SetActiveView_ByMove(1);
		}

		#endregion
			
		/// <summary>
		/// ツールX
		/// </summary>
		private void menuItem_Tool_X_OnClick(object sender, EventArgs e)
		{
			// The clicked item's index picks the tool, since UpdateToolMenu adds one item per
			// ToolList entry.
			ExternalToolConfig.ToolItem item = config.ExternalToolConfig.ToolList[((MenuItem)sender).Index];

			try
			{
				// $(...) variables are expanded first, then environment variables, and the result
				// is started through the shell.
				string path = ExpandVariables(item.Path);
				string args = ExpandVariables(item.Args);

				Process p = new Process();
				p.StartInfo.FileName			= Environment.ExpandEnvironmentVariables(path);
				p.StartInfo.Arguments			= Environment.ExpandEnvironmentVariables(args);
				p.StartInfo.UseShellExecute		= true;

				p.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "エラー");
			}
		}


		/// <summary>
		/// ツールメニューのポップアップ
		/// </summary>
		private void menuItem_Tool_Popup(object sender, System.EventArgs e)
		{
			// Each time the menu opens, every tool's variables are tried; a tool whose expansion
			// throws is disabled and shows the error in its text.
			for (int i=0; i<config.ExternalToolConfig.ToolList.Length; i++)
			{
				ExternalToolConfig.ToolItem item = config.ExternalToolConfig.ToolList[i];

				try
				{
					ExpandVariables(item.Path);
					ExpandVariables(item.Args);
					menuItem_Tool.MenuItems[i].Enabled = true;
					menuItem_Tool.MenuItems[i].Text = item.Name;
				}
				catch (Exception ex)
				{
					menuItem_Tool.MenuItems[i].Enabled = false;
					menuItem_Tool.MenuItems[i].Text = item.Name + " [[" + ex.Message + "]]";
				}
			}
		}

		/// <summary>
		/// 変数を展開する
		/// 失敗したら例外。
		/// </summary>
		private string ExpandVariables(string value)
		{
			// Finds each $(...) variable; its content may start with "select/total-" (digits 1 to
			// 9), followed by the variable name.
			Regex varPatt = new Regex(@"\$\(([^)]+)\)");
			Regex valPatt = new Regex(@"^(([1-9]+)/([1-9]+)-)?([A-Za-z0-9.+]+)$");
			MatchCollection vars = varPatt.Matches(value);
			string result = "";
			int appendPos = 0;

			// Text between variables is copied unchanged, and each variable is replaced by its
			// value or causes an exception.
			for (int i = 0; i < vars.Count; i++)
			{
				// 変数の前の文字列
				result += value.Substring(appendPos, vars[i].Index - appendPos);

				// 変数名と値
				Match val = valPatt.Match(vars[i].Groups[1].Value);
				if (!val.Success)
					throw new Exception("変数 \"" + vars[i].Groups[1] + "\" は存在しません。");

				// Without a prefix the active view is used; with no active view this stays -1 and
				// the check below throws.
				int textItemIndex = viewManager.ActiveViewIndex;
				if (val.Groups[1].Value.Length != 0)
				{
					// 指定があった場合
					int totalView = Convert.ToInt32(val.Groups[3].Value, 10);
					int selectView= Convert.ToInt32(val.Groups[2].Value, 10);
					// total is capped at the number of views, so "1/3-" with 2 views counts as 1
					// of 2.
					totalView = Math.Min(totalView, viewManager.ViewCount);
					if (totalView == 0)
						throw new Exception("変数 \"" + vars[i].Groups[1] + "\" でビュー数が0になっています。");
					if (selectView > totalView)
						throw new Exception("変数 \"" + vars[i].Groups[1] + "\" で選択項目インデックスが範囲外です。");
					// Picks view select within a block of total views centred in the window.
					// Example: ViewCount 4, "1/2-" gives (4-2+1)/2 + 0 = 1.
					textItemIndex = (viewManager.ViewCount - totalView + 1) / 2 + (selectView - 1);
				}

				// 変数を取得
				if (textItemIndex == -1)
					throw new Exception("変数 \"" + vars[i].Groups[1] + "\" で選択項目インデックスが範囲外です。");
				TextItem item = viewManagerEx.GetTextItem(textItemIndex);
				// A null result means the name is unknown or its value is not ready yet; both are
				// reported as a missing variable.
				string newstr = VariableNameToValue(item, val.Groups[4].Value);

				// 変数を挿入する
				if (newstr == null)
					throw new Exception("変数 \"" + vars[i].Groups[1] + "\" は存在しません。");

				result += newstr;
				appendPos = vars[i].Index + vars[i].Length;
			}

			// The text after the last variable is appended; a value with no variables comes back
			// unchanged.
			result += value.Substring(appendPos);


			return result;
		}

		/// <summary>
		/// 変数名から値に変換する。
		/// </summary>
		private string VariableNameToValue(SeldaDor.Text.TextItem textItem, string name)
		{
			// PATH needs a local file and throws otherwise; NAME returns the file title.
			switch (name)
			{
				case "PATH":
					if (textItem.LocalFilePath == null)
						throw new Exception("変数 \"" + name + "\" は存在しません。（元データがファイル以外です。）");
					return textItem.LocalFilePath;
				case "NAME":
					return textItem.FileTitle;
			}

			// オフセットの確認
			int offset = 0;
			if (name.EndsWith("+1"))
			{
				name = name.Substring(0, name.Length-2);
				offset = 1;
			}

			switch(name)
			{
				case "X":
					// X and Y use the caret position in the original text; the VIEW.* names use
					// the caret in the displayed text.
					offset += textItem.OriginalCaretPos.Column;
					break;
				case "Y":
					offset += textItem.OriginalCaretPos.Line;
					break;
				case "VIEW.X":
					offset += textItem.CaretState.CaretPos.Column;
					break;
				case "VIEW.X_SINGLE_BYTE":
					// The single-byte column needs the text to be ready; an empty text counts as
					// column 0 plus the offset.
					if (!textItem.IsReady)
						return null;	//まだ変数が確定していないのでnullを返す。
					if (textItem.Text.Length == 0)
						break;		// 0とする
					offset += textItem.ToSingleByteColumn(textItem.CaretState.CaretPos.Pos);
					break;
				case "VIEW.Y":
					offset += textItem.CaretState.CaretPos.Line;
					break;
				default:
					return null;
			}

			return offset.ToString();
		}

		private void menuItem_Config_ViewADD_Click(object sender, System.EventArgs e)
		{
			// UpdateControlEnable governs when these two items are enabled.
			viewManager.ViewCountMax ++;
		}

		private void menuItem_Config_ViewRemove_Click(object sender, System.EventArgs e)
		{
			viewManager.ViewCountMax --;			
		}

		private void menuItem_Config_FixViewRangeView_Click(object sender, System.EventArgs e)
		{
			// Same toggle as the context menu's Lock Size item; both menus show the locked state.
			splitter_AllFileView.Enabled = !splitter_AllFileView.Enabled;
			menuItem_AllFileView_LockSize.Checked = !splitter_AllFileView.Enabled;
			menuItem_Config_FixViewRangeView.Checked = !splitter_AllFileView.Enabled;
		}

		private void menuItem_Config_SyncHorizontal_Click(object sender, System.EventArgs e)
		{
			// The menu check mark is read back from the view after toggling.
			mainView.SyncHScroll = !mainView.SyncHScroll;
			menuItem_Config_SyncHorizontal.Checked = mainView.SyncHScroll;
		}

		private void menuItem_Config_SyncMode_Cursor_Click(object sender, System.EventArgs e)
		{
			// The check marks are refreshed from the view's mode rather than set directly.
			mainView.SyncVScrollMode = SyncVScrollMode.Cursor;
			UpdateSyncModeCheck();
		}

		private void menuItem_Config_SyncMode_DiffGroup_Click(object sender, System.EventArgs e)
		{
			mainView.SyncVScrollMode = SyncVScrollMode.DiffGroup;
			UpdateSyncModeCheck();
		}

        private void menuItem_Config_EditFilter_Click(object sender, System.EventArgs e)
        {
            // Filter editing is delegated; changes come back through FilterListModified.
            config.InputFilterConfig.ShowConfig_OnClick(sender, e);
        }

		private void menuItem_Config_Config_Click(object sender, System.EventArgs e)
		{
            // On OK the dialog's AppConfig replaces the whole config, so everything derived from
            // it is applied again below.
            ConfigForm form = new ConfigForm(mainView, outlineView, config, mainMenu);

            if (form.ShowDialog() == DialogResult.OK)
            {
                this.config = form.AppConfig;
                dataManager.SetReadyRange(config.DataManagerConfig.ReadyRange, config.DataManagerConfig.CacheRange);
                UpdateToolMenu();

                config.MenuShortcutConfig.SetMenuShortcut(mainMenu);

                SvnWrapper.DefaultSvnPath = config.ExternalToolConfig.SvnPath;
                SvnWrapper.DefaultSvnLogEncoding = config.ExternalToolConfig.SvnLogEncoding;

                // ウィンドウサイズを保存
                SaveWindowSize();
            }
        }

        private void menuItem_Config_ShowOutlineView_Click(object sender, System.EventArgs e)
        {
            // The visibility setting lives in the config, so it is saved when the window closes.
            config.OutlineViewConfig.Visible = !config.OutlineViewConfig.Visible;
            outlineView.Visible = config.OutlineViewConfig.Visible;
            menuItem_Config_ShowOutlineView.Checked = config.OutlineViewConfig.Visible;
        }
		private void menuItem_Config_ShowTitle_Click(object sender, System.EventArgs e)
		{
			config.MainViewConfig.ShowTitle = !config.MainViewConfig.ShowTitle;
			// The view config is assigned again so the view picks up the changed value.
			mainView.ViewConfig = config.MainViewConfig;
			menuItem_Config_ShowTitle.Checked = config.MainViewConfig.ShowTitle;
		}

		private void menuItem_Config_ShowLineNumber_Click(object sender, System.EventArgs e)
		{
            config.ViewDrawConfig.ShowLineNumber = !config.ViewDrawConfig.ShowLineNumber;
            // The draw config is assigned again so line numbers show or hide.
            mainView.DrawConfig = config.ViewDrawConfig;
			menuItem_Config_ShowLineNumber.Checked = config.ViewDrawConfig.ShowLineNumber;
		}

		/// <summary>
		/// カーソル位置表示の文字数単位のメニュー
		/// </summary>
		private void menuItem_Config_CaretText_ByCharCount_Click(object sender, EventArgs e)
		{
			// The config is changed first, then the check marks and the status text are updated
			// from it.
			config.MainFormConfig.CaretTextType = MainFormConfig.CaretTextTypes.ByCharCount;
			UpdateCaretTextCheck();
			UpdateStatusBarPanel_Cursel();
		}
		/// <summary>
		/// カーソル位置表示の半角文字の幅単位のメニュー
		/// </summary>
		private void menuItem_Config_CaretText_ByWidth_Click(object sender, EventArgs e)
		{
			config.MainFormConfig.CaretTextType = MainFormConfig.CaretTextTypes.ByWidth;
			UpdateCaretTextCheck();
			UpdateStatusBarPanel_Cursel();
		}


		/// <summary>
		/// 両方の相違点を検索のメニュー表示
		/// </summary>
		private void menuItem_Config_FindDiff_Both_Click(object sender, EventArgs e)
		{
			// Each direction choice is written to the config, pushed to the main view, then
			// reflected in the check marks.
			config.MainViewConfig.FindDiffOption = TextView.FindDiffOption.Both;
			mainView.ViewConfig = config.MainViewConfig;
			UpdateFindDiffOptionCheck();
		}
		/// <summary>
		/// 左の相違点を検索のメニュー表示
		/// </summary>
		private void menuItem_Config_FindDiff_Left_Click(object sender, EventArgs e)
		{
			config.MainViewConfig.FindDiffOption = TextView.FindDiffOption.Left;
			mainView.ViewConfig = config.MainViewConfig;
			UpdateFindDiffOptionCheck();
		}
		/// <summary>
		/// 右の相違点を検索のメニュー表示
		/// </summary>
		private void menuItem_Config_FindDiff_Right_Click(object sender, EventArgs e)
		{
			config.MainViewConfig.FindDiffOption = TextView.FindDiffOption.Right;
			mainView.ViewConfig = config.MainViewConfig;
			UpdateFindDiffOptionCheck();
        }

        //-------------------------------------------------------------------
        #region 文字コード選択メニュー

        private void menuItem_Config_Encoding_Auto_Click(object sender, EventArgs e)
        {
            // null selects automatic detection; UpdateEncodingCheck rebuilds the encoding list
            // from this value.
            config.DataManagerConfig.OpenEncoding = null;
            UpdateEncodingCheck();
        }

        private void menuItem_Config_Encoding_ShiftJIS_Click(object sender, EventArgs e)
        {
            config.DataManagerConfig.OpenEncoding = "Shift-JIS";
            UpdateEncodingCheck();
        }

        private void menuItem_Config_Encoding_JIS_Click(object sender, EventArgs e)
        {
            config.DataManagerConfig.OpenEncoding = "ISO-2022-JP";
            UpdateEncodingCheck();
        }

        private void menuItem_Config_Encoding_EUC_JP_Click(object sender, EventArgs e)
        {
            config.DataManagerConfig.OpenEncoding = "EUC-JP";
            UpdateEncodingCheck();
        }

        private void menuItem_Config_Encoding_utf8_Click(object sender, EventArgs e)
        {
            config.DataManagerConfig.OpenEncoding = "UTF-8";
            UpdateEncodingCheck();
        }

        private void menuItem_Config_Encoding_utf16_Click(object sender, EventArgs e)
        {
            config.DataManagerConfig.OpenEncoding = "UTF-16";
            UpdateEncodingCheck();
        }

        private void menuItem_Config_Encoding_utf16be_Click(object sender, EventArgs e)
        {
            config.DataManagerConfig.OpenEncoding = "UTF-16BE";
            UpdateEncodingCheck();
        }

        private void menuItem_Config_Encoding_others_Click(object sender, EventArgs e)
        {
            using (SelectEncodingForm form = new SelectEncodingForm())
            {
                // The current custom name is offered as the default text; in automatic mode the
                // box keeps its own default.
                if (config.DataManagerConfig.OpenEncoding != null)
                    form.textBox_Encoding.Text = config.DataManagerConfig.OpenEncoding;

                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // An unknown name is refused before it is stored, so the setting stays usable.
                    try
                    {
                        // Encoding.GetEncoding throws for an unknown name; the exception message
                        // is shown and the setting stays unchanged.
                        Encoding.GetEncoding(form.textBox_Encoding.Text);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, "エラー");
                        return;
                    }
                    config.DataManagerConfig.OpenEncoding = form.textBox_Encoding.Text;
                    UpdateEncodingCheck();
                }
            }
        }

        #endregion

		/// <summary>
		/// ヘルプの取り扱い説明書メニューの表示
		/// </summary>
		private void menuItem_Help_Manual_Click(object sender, System.EventArgs e)
		{
			string path = "";
			try
			{
				// The manual path is relative to the folder containing this assembly.
				path = Assembly.GetAssembly(typeof(MainForm)).Location;
                path = Path.GetDirectoryName(path);
                path = Path.Combine(path, config.ManualPath);
				Process p = new Process();
				p.StartInfo.FileName = path;
				p.StartInfo.UseShellExecute = true;
				p.Start();
			}
			catch(Exception ex)
			{
                // The message shows the path that was being tried, which may be empty if the
                // failure came before it was built.
                MessageBox.Show(this, "取扱説明書 \"" + path + "\" が開けませんでした。\n\n詳細情報：\n" + ex.Message, "エラー");
			}
		}

		/// <summary>
		/// ヘルプのバージョン情報メニューの表示
		/// </summary>
		private void menuItem_Help_Version_Click(object sender, System.EventArgs e)
		{
			// Shown modally over this window.
			AboutDialog dialog = new AboutDialog();
			dialog.ShowDialog(this);
		}

		/// <summary>
		/// 全ドキュメントエリア固定
		/// </summary>
		private void menuItem_AllFileView_LockSize_Click(object sender, System.EventArgs e)
		{
			// Same toggle as Config > Fix View Range View; the two stay in sync.
			splitter_AllFileView.Enabled = !splitter_AllFileView.Enabled;
			menuItem_AllFileView_LockSize.Checked = !splitter_AllFileView.Enabled;
			menuItem_Config_FixViewRangeView.Checked = !splitter_AllFileView.Enabled;
		}
        #region ウィンドウサイズ保存関連のメソッド
        private void SaveWindowSize()
        {
            // Only the normal state is saved, so maximizing or minimizing keeps the last restored
            // size.
            if (this.WindowState == FormWindowState.Normal)
            {
                // Outer Size goes with restored positions and ClientSize with default positions,
                // matching how the constructor applies each.
                if (config.MainWindowState.RestorePosition)
                    config.MainWindowState.Size = Size;
                else
                    config.MainWindowState.Size = ClientSize;
            }
        }
        #endregion


		
    }
}
