/*
 * Edits an InputFilterConfig in a form with a list of filters on the left and, on the right, the
 * selected filter's name and its ordered list of ReplaceRegex entries with pattern and replacement
 * boxes. Each ListView item's Tag holds its model object, and text-box edits reach that object
 * only when UpdateRegexData and UpdateFilterData run, on a selection change or on close.
 * selectedFilter and selectedRegex still name the previously shown item while the selection
 * handlers run, so edits are saved before the view is reloaded. Toolbar buttons and keys call the
 * same Add, Delete, Copy, Paste, Up and Down methods. On Closed the caller's config receives the
 * filters in list order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Belrovik.Config;
using SeldaDor.Text;

namespace Belrovik.Forms
{
	/// <summary>
	/// 入力フィルタの設定を行うあれです。
	/// </summary>
	public class InputFilterEditor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelLeft;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.Panel panelRight;
		private System.Windows.Forms.ListView listViewFilterSet;
		private System.Windows.Forms.TextBox textBoxFilterName;
		private System.Windows.Forms.ListView listViewRegexList;
		private System.Windows.Forms.TextBox textBoxRegexPattern;
		private System.Windows.Forms.TextBox textBoxReplacePattern;
		private System.Windows.Forms.ToolBar toolBar_filterSet;
		private System.Windows.Forms.ToolBar toolBar_regexList;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ToolBarButton toolBarButton_Filter_Add;
		private System.Windows.Forms.ToolBarButton toolBarButton_Filter_Delete;
		private System.Windows.Forms.ToolBarButton toolBarButton_Filter_Copy;
		private System.Windows.Forms.ToolBarButton toolBarButton_Filter_Paste;
		private System.Windows.Forms.ToolBarButton toolBarButton_Filter_Up;
		private System.Windows.Forms.ToolBarButton toolBarButton_Filter_Down;
		private System.Windows.Forms.ToolBarButton toolBarButton_Filter_Sep1;
		private System.Windows.Forms.ToolBarButton toolBarButton_Filter_Sep2;
		private System.Windows.Forms.ToolBarButton toolBarButton_Regex_Add;
		private System.Windows.Forms.ToolBarButton toolBarButton_Regex_Delete;
		private System.Windows.Forms.ToolBarButton toolBarButton_Regex_Sep1;
		private System.Windows.Forms.ToolBarButton toolBarButton_Regex_Copy;
		private System.Windows.Forms.ToolBarButton toolBarButton_Regex_Paste;
		private System.Windows.Forms.ToolBarButton toolBarButton_Sep;
		private System.Windows.Forms.ToolBarButton toolBarButton_Regex_Up;
		private System.Windows.Forms.ToolBarButton toolBarButton_Regex_Down;
		private System.Windows.Forms.Label labelFilterName;
		private System.Windows.Forms.Label labelRegexPattern;
		private System.Windows.Forms.Label labelReplacePattern;
		private System.Windows.Forms.Label labelRegexList;
		private System.Windows.Forms.Label labelFilterList;
		/// <summary>
		/// Owns the ImageList created in InitializeComponent and is released in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Initialization.
		/// </summary>
		/// <param name="config">入力フィルタの設定。</param>
		public InputFilterEditor( InputFilterConfig config )
		{
			// Starting both indices at -1 lets the first selection handler skip saving data,
			// because nothing is shown yet.
			InitializeComponent();

			selectedFilter = -1;
			selectedRegex = -1;
			for(int i=0; i<config.FilterList.Length; i++)
			{
				ListViewItem item = new ListViewItem( config.FilterList[i].Title );
				item.Tag = config.FilterList[i];
				listViewFilterSet.Items.Add( item );
			}
			listViewRegexList.Items.Add("はてな").Tag = new ReplaceRegex("","");
			if( config.FilterList.Length > 0 )
			{
				// Selecting the first item raises listViewFilterSet_SelectedIndexChanged, which
				// fills the right pane, so only the empty case needs the explicit calls below.
				listViewFilterSet.Items[0].Selected = true;
			}
			else
			{
				// With no filter to select, the controls are cleared as for an empty selection.
				UpdateFilterCtrls();
				UpdateRegexCtrls();
			}
			// The same object is changed in place on close, so the caller sees the edited list
			// without any copy being returned.
			filterConfig = config;
		}
		/// <summary>
		/// Building.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(InputFilterEditor));
			this.panelLeft = new System.Windows.Forms.Panel();
			this.labelFilterList = new System.Windows.Forms.Label();
			this.toolBar_filterSet = new System.Windows.Forms.ToolBar();
			this.toolBarButton_Filter_Add = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Filter_Delete = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Filter_Sep1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Filter_Copy = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Filter_Paste = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Filter_Sep2 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Filter_Up = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Filter_Down = new System.Windows.Forms.ToolBarButton();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.listViewFilterSet = new System.Windows.Forms.ListView();
			this.splitter = new System.Windows.Forms.Splitter();
			this.panelRight = new System.Windows.Forms.Panel();
			this.labelRegexList = new System.Windows.Forms.Label();
			this.labelReplacePattern = new System.Windows.Forms.Label();
			this.labelRegexPattern = new System.Windows.Forms.Label();
			this.labelFilterName = new System.Windows.Forms.Label();
			this.toolBar_regexList = new System.Windows.Forms.ToolBar();
			this.toolBarButton_Regex_Add = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Regex_Delete = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Regex_Sep1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Regex_Copy = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Regex_Paste = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Sep = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Regex_Up = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton_Regex_Down = new System.Windows.Forms.ToolBarButton();
			this.textBoxReplacePattern = new System.Windows.Forms.TextBox();
			this.textBoxRegexPattern = new System.Windows.Forms.TextBox();
			this.listViewRegexList = new System.Windows.Forms.ListView();
			this.textBoxFilterName = new System.Windows.Forms.TextBox();
			this.panelLeft.SuspendLayout();
			this.panelRight.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.labelFilterList);
			this.panelLeft.Controls.Add(this.toolBar_filterSet);
			this.panelLeft.Controls.Add(this.listViewFilterSet);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(240, 278);
			this.panelLeft.TabIndex = 0;
			// 
			// labelFilterList
			// 
			this.labelFilterList.Location = new System.Drawing.Point(8, 16);
			this.labelFilterList.Name = "labelFilterList";
			this.labelFilterList.Size = new System.Drawing.Size(72, 16);
			this.labelFilterList.TabIndex = 11;
			this.labelFilterList.Text = "フィルタ一覧";
			// 
			// toolBar_filterSet
			// 
			this.toolBar_filterSet.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.toolBar_filterSet.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																								  this.toolBarButton_Filter_Add,
																								  this.toolBarButton_Filter_Delete,
																								  this.toolBarButton_Filter_Sep1,
																								  this.toolBarButton_Filter_Copy,
																								  this.toolBarButton_Filter_Paste,
																								  this.toolBarButton_Filter_Sep2,
																								  this.toolBarButton_Filter_Up,
																								  this.toolBarButton_Filter_Down});
			this.toolBar_filterSet.Divider = false;
			this.toolBar_filterSet.Dock = System.Windows.Forms.DockStyle.None;
			this.toolBar_filterSet.DropDownArrows = true;
			this.toolBar_filterSet.ImageList = this.imageList;
			this.toolBar_filterSet.Location = new System.Drawing.Point(80, 8);
			this.toolBar_filterSet.Name = "toolBar_filterSet";
			this.toolBar_filterSet.ShowToolTips = true;
			this.toolBar_filterSet.Size = new System.Drawing.Size(152, 26);
			this.toolBar_filterSet.TabIndex = 1;
			this.toolBar_filterSet.Wrappable = false;
			this.toolBar_filterSet.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_filterSet_ButtonClick);
			// 
			// toolBarButton_Filter_Add
			// 
			this.toolBarButton_Filter_Add.ImageIndex = 0;
			this.toolBarButton_Filter_Add.ToolTipText = "フィルタの追加(Insert)";
			// 
			// toolBarButton_Filter_Delete
			// 
			this.toolBarButton_Filter_Delete.ImageIndex = 1;
			this.toolBarButton_Filter_Delete.ToolTipText = "フィルタの削除(Delete)";
			// 
			// toolBarButton_Filter_Sep1
			// 
			this.toolBarButton_Filter_Sep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButton_Filter_Copy
			// 
			this.toolBarButton_Filter_Copy.ImageIndex = 2;
			this.toolBarButton_Filter_Copy.ToolTipText = "フィルタのコピー(Ctrl+C)";
			// 
			// toolBarButton_Filter_Paste
			// 
			this.toolBarButton_Filter_Paste.ImageIndex = 3;
			this.toolBarButton_Filter_Paste.ToolTipText = "フィルタの貼り付け(Ctrl+V)";
			// 
			// toolBarButton_Filter_Sep2
			// 
			this.toolBarButton_Filter_Sep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButton_Filter_Up
			// 
			this.toolBarButton_Filter_Up.ImageIndex = 4;
			this.toolBarButton_Filter_Up.ToolTipText = "一つ上に移動(Ctrl+R)";
			// 
			// toolBarButton_Filter_Down
			// 
			this.toolBarButton_Filter_Down.ImageIndex = 5;
			this.toolBarButton_Filter_Down.ToolTipText = "一つ下に移動(Ctrl+F)";
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// listViewFilterSet
			// 
			this.listViewFilterSet.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewFilterSet.FullRowSelect = true;
			this.listViewFilterSet.HideSelection = false;
			this.listViewFilterSet.Location = new System.Drawing.Point(8, 40);
			this.listViewFilterSet.MultiSelect = false;
			this.listViewFilterSet.Name = "listViewFilterSet";
			this.listViewFilterSet.Size = new System.Drawing.Size(224, 228);
			this.listViewFilterSet.TabIndex = 0;
			this.listViewFilterSet.View = System.Windows.Forms.View.List;
			this.listViewFilterSet.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewFilterSet_KeyDown);
			this.listViewFilterSet.SelectedIndexChanged += new System.EventHandler(this.listViewFilterSet_SelectedIndexChanged);
			// 
			// splitter
			// 
			this.splitter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter.Location = new System.Drawing.Point(240, 0);
			this.splitter.MinExtra = 259;
			this.splitter.MinSize = 240;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(5, 278);
			this.splitter.TabIndex = 1;
			this.splitter.TabStop = false;
			// 
			// panelRight
			// 
			this.panelRight.Controls.Add(this.labelRegexList);
			this.panelRight.Controls.Add(this.labelReplacePattern);
			this.panelRight.Controls.Add(this.labelRegexPattern);
			this.panelRight.Controls.Add(this.labelFilterName);
			this.panelRight.Controls.Add(this.toolBar_regexList);
			this.panelRight.Controls.Add(this.textBoxReplacePattern);
			this.panelRight.Controls.Add(this.textBoxRegexPattern);
			this.panelRight.Controls.Add(this.listViewRegexList);
			this.panelRight.Controls.Add(this.textBoxFilterName);
			this.panelRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelRight.Location = new System.Drawing.Point(245, 0);
			this.panelRight.Name = "panelRight";
			this.panelRight.Size = new System.Drawing.Size(259, 278);
			this.panelRight.TabIndex = 1;
			// 
			// labelRegexList
			// 
			this.labelRegexList.Location = new System.Drawing.Point(8, 40);
			this.labelRegexList.Name = "labelRegexList";
			this.labelRegexList.Size = new System.Drawing.Size(80, 16);
			this.labelRegexList.TabIndex = 10;
			this.labelRegexList.Text = "正規表現一覧";
			// 
			// labelReplacePattern
			// 
			this.labelReplacePattern.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelReplacePattern.Location = new System.Drawing.Point(8, 256);
			this.labelReplacePattern.Name = "labelReplacePattern";
			this.labelReplacePattern.Size = new System.Drawing.Size(72, 16);
			this.labelReplacePattern.TabIndex = 9;
			this.labelReplacePattern.Text = "置換文字列";
			// 
			// labelRegexPattern
			// 
			this.labelRegexPattern.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelRegexPattern.Location = new System.Drawing.Point(8, 232);
			this.labelRegexPattern.Name = "labelRegexPattern";
			this.labelRegexPattern.Size = new System.Drawing.Size(72, 16);
			this.labelRegexPattern.TabIndex = 8;
			this.labelRegexPattern.Text = "検索文字列";
			// 
			// labelFilterName
			// 
			this.labelFilterName.Location = new System.Drawing.Point(8, 12);
			this.labelFilterName.Name = "labelFilterName";
			this.labelFilterName.Size = new System.Drawing.Size(64, 16);
			this.labelFilterName.TabIndex = 7;
			this.labelFilterName.Text = "フィルタ名";
			// 
			// toolBar_regexList
			// 
			this.toolBar_regexList.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.toolBar_regexList.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																								  this.toolBarButton_Regex_Add,
																								  this.toolBarButton_Regex_Delete,
																								  this.toolBarButton_Regex_Sep1,
																								  this.toolBarButton_Regex_Copy,
																								  this.toolBarButton_Regex_Paste,
																								  this.toolBarButton_Sep,
																								  this.toolBarButton_Regex_Up,
																								  this.toolBarButton_Regex_Down});
			this.toolBar_regexList.Divider = false;
			this.toolBar_regexList.Dock = System.Windows.Forms.DockStyle.None;
			this.toolBar_regexList.DropDownArrows = true;
			this.toolBar_regexList.ImageList = this.imageList;
			this.toolBar_regexList.Location = new System.Drawing.Point(96, 32);
			this.toolBar_regexList.Name = "toolBar_regexList";
			this.toolBar_regexList.ShowToolTips = true;
			this.toolBar_regexList.Size = new System.Drawing.Size(152, 26);
			this.toolBar_regexList.TabIndex = 6;
			this.toolBar_regexList.Wrappable = false;
			this.toolBar_regexList.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_regexList_ButtonClick);
			// 
			// toolBarButton_Regex_Add
			// 
			this.toolBarButton_Regex_Add.ImageIndex = 0;
			this.toolBarButton_Regex_Add.ToolTipText = "正規表現の追加(Insert)";
			// 
			// toolBarButton_Regex_Delete
			// 
			this.toolBarButton_Regex_Delete.ImageIndex = 1;
			this.toolBarButton_Regex_Delete.ToolTipText = "正規表現の削除(Delete)";
			// 
			// toolBarButton_Regex_Sep1
			// 
			this.toolBarButton_Regex_Sep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButton_Regex_Copy
			// 
			this.toolBarButton_Regex_Copy.ImageIndex = 2;
			this.toolBarButton_Regex_Copy.ToolTipText = "正規表現のコピー(Ctrl+C)";
			// 
			// toolBarButton_Regex_Paste
			// 
			this.toolBarButton_Regex_Paste.ImageIndex = 3;
			this.toolBarButton_Regex_Paste.ToolTipText = "正規表現の貼り付け(Ctrl+V)";
			// 
			// toolBarButton_Sep
			// 
			this.toolBarButton_Sep.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButton_Regex_Up
			// 
			this.toolBarButton_Regex_Up.ImageIndex = 4;
			this.toolBarButton_Regex_Up.ToolTipText = "一つ上へ移動(Ctrl+R)";
			// 
			// toolBarButton_Regex_Down
			// 
			this.toolBarButton_Regex_Down.ImageIndex = 5;
			this.toolBarButton_Regex_Down.ToolTipText = "一つ下へ移動(Ctrl+F)";
			// 
			// textBoxReplacePattern
			// 
			this.textBoxReplacePattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxReplacePattern.Location = new System.Drawing.Point(80, 252);
			this.textBoxReplacePattern.Name = "textBoxReplacePattern";
			this.textBoxReplacePattern.Size = new System.Drawing.Size(168, 19);
			this.textBoxReplacePattern.TabIndex = 5;
			this.textBoxReplacePattern.Text = "";
			// 
			// textBoxRegexPattern
			// 
			this.textBoxRegexPattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxRegexPattern.Location = new System.Drawing.Point(80, 228);
			this.textBoxRegexPattern.Name = "textBoxRegexPattern";
			this.textBoxRegexPattern.Size = new System.Drawing.Size(168, 19);
			this.textBoxRegexPattern.TabIndex = 4;
			this.textBoxRegexPattern.Text = "";
			// 
			// listViewRegexList
			// 
			this.listViewRegexList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewRegexList.FullRowSelect = true;
			this.listViewRegexList.HideSelection = false;
			this.listViewRegexList.Location = new System.Drawing.Point(8, 64);
			this.listViewRegexList.MultiSelect = false;
			this.listViewRegexList.Name = "listViewRegexList";
			this.listViewRegexList.Size = new System.Drawing.Size(240, 152);
			this.listViewRegexList.TabIndex = 3;
			this.listViewRegexList.View = System.Windows.Forms.View.List;
			this.listViewRegexList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewRegexList_KeyDown);
			this.listViewRegexList.SelectedIndexChanged += new System.EventHandler(this.listViewRegexList_SelectedIndexChanged);
			// 
			// textBoxFilterName
			// 
			this.textBoxFilterName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxFilterName.Location = new System.Drawing.Point(80, 8);
			this.textBoxFilterName.Name = "textBoxFilterName";
			this.textBoxFilterName.Size = new System.Drawing.Size(168, 19);
			this.textBoxFilterName.TabIndex = 0;
			this.textBoxFilterName.Text = "";
			// 
			// InputFilterEditor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(504, 278);
			this.Controls.Add(this.panelRight);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.panelLeft);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(512, 200);
			this.Name = "InputFilterEditor";
			this.ShowInTaskbar = false;
			this.Text = "フィルタの編集";
			this.Closed += new System.EventHandler(this.InputFilterEditor_Closed);
			this.panelLeft.ResumeLayout(false);
			this.panelRight.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Separators also raise ButtonClick, and they match none of the buttons, so nothing
		/// happens for them.
		/// </summary>
		private void toolBar_filterSet_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if( e.Button==toolBarButton_Filter_Add ) Filter_Add();
			else if( e.Button==toolBarButton_Filter_Delete ) Filter_Delete();
			else if( e.Button==toolBarButton_Filter_Copy ) Filter_Copy();
			else if( e.Button==toolBarButton_Filter_Paste ) Filter_Paste();
			else if( e.Button==toolBarButton_Filter_Up ) Filter_Up();
			else if( e.Button==toolBarButton_Filter_Down ) Filter_Down();
		}
		private void toolBar_regexList_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if( e.Button==toolBarButton_Regex_Add ) Regex_Add();
			else if( e.Button==toolBarButton_Regex_Delete ) Regex_Delete();
			else if( e.Button==toolBarButton_Regex_Copy ) Regex_Copy();
			else if( e.Button==toolBarButton_Regex_Paste ) Regex_Paste();
			else if( e.Button==toolBarButton_Regex_Up ) Regex_Up();
			else if( e.Button==toolBarButton_Regex_Down ) Regex_Down();
		}
		private void listViewFilterSet_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Runs before selectedFilter changes, so it saves the edits of the filter that was
			// shown and not the new one.
			UpdateFilterData();
			if( listViewFilterSet.SelectedItems.Count == 0 )
				selectedFilter = -1;
			else
				selectedFilter = listViewFilterSet.SelectedIndices[0];
			UpdateFilterCtrls();
			UpdateRegexCtrls();
		}
		private void listViewRegexList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// UpdateFilterCtrls disables this list while it clears and refills it, so selection
			// events raised during that rebuild do not write stale text-box contents into items.
			if( !listViewRegexList.Enabled ) return;
			// Saves the pattern and replacement of the entry that was shown before selectedRegex
			// moves to the new selection.
			UpdateRegexData();
			if(listViewRegexList.SelectedItems.Count == 0)
				selectedRegex = -1;
			else
				selectedRegex = listViewRegexList.SelectedIndices[0];
			UpdateRegexCtrls();
		}

		private void InputFilterEditor_Closed(object sender, System.EventArgs e)
		{
			// Saves the shown filter's pending edits before the Tags are collected.
			UpdateFilterData();
			// The array is rebuilt from the display order, so moves and deletions made in the form
			// decide the final order.
			filterConfig.FilterList = new InputFilter[ listViewFilterSet.Items.Count ];
			for(int i=0; i<filterConfig.FilterList.Length; i++)
			{
				filterConfig.FilterList[i] = (InputFilter)listViewFilterSet.Items[i].Tag;
			}
		}

		private void listViewFilterSet_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Insert and Delete act whatever modifiers are held, while the shortcuts below need
			// exactly Ctrl, so Ctrl+Shift+C does nothing.
			switch( e.KeyCode )
			{
				case Keys.Insert :
					Filter_Add();
					break;
				case Keys.Delete :
					Filter_Delete();
					break;
			}
			if( e.Modifiers == Keys.Control )
			{
				switch( e.KeyCode )
				{
					case Keys.C :
						Filter_Copy();
						break;
					case Keys.V :
						Filter_Paste();
						break;
					case Keys.R :
						Filter_Up();
						break;
					case Keys.F :
						Filter_Down();
						break;
				}
			}
		}

		private void listViewRegexList_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch( e.KeyCode )
			{
				case Keys.Insert :
					Regex_Add();
					break;
				case Keys.Delete :
					Regex_Delete();
					break;
			}
			if( e.Modifiers == Keys.Control )
			{
				switch( e.KeyCode )
				{
					case Keys.C :
						Regex_Copy();
						break;
					case Keys.V :
						Regex_Paste();
						break;
					case Keys.R :
						Regex_Up();
						break;
					case Keys.F :
						Regex_Down();
						break;
				}
			}
		}


		private void Filter_Add()
		{
			InputFilter inputFilter = new InputFilter();
			inputFilter.Title = "新規フィルタ";
			Filter_Add(inputFilter);
		}
		/// <summary>
		/// Selecting the new item raises the selection handler, which saves the previous filter and
		/// loads this one into the right pane.
		/// </summary>
		private void Filter_Add( InputFilter filter )
		{
			ListViewItem item = new ListViewItem( filter.Title );
			item = listViewFilterSet.Items.Add( item );
			item.Tag = filter;
			item.Selected = true;
			item.Focused = true;
		}
		private void Filter_Delete()
		{
			int index = selectedFilter;
			if(index == -1) return;
			// Deselecting first lets the handler save the filter's edits and set selectedFilter to
			// -1 before the removal shifts the indices. Example: with 3 filters and index 2
			// deleted, the count drops to 2, index becomes 1 and the new last item is selected. If
			// the only filter is deleted, index becomes -1 and nothing is selected.
			listViewFilterSet.SelectedItems[0].Selected = false;
			listViewFilterSet.Items.RemoveAt( index );
			if( index == listViewFilterSet.Items.Count ) index--;
			if( index != -1 )
			{
				ListViewItem item = listViewFilterSet.Items[index];
				item.Selected = true;
				item.Focused = true;
			}
		}
		private void Filter_Copy()
		{
			if( selectedFilter == -1 ) return;
			Clipboard.SetDataObject( listViewFilterSet.SelectedItems[0].Tag );
		}
		private void Filter_Paste()
		{
			IDataObject dataObj = Clipboard.GetDataObject();
			if( dataObj == null ) return;
			Object obj = dataObj.GetData( typeof(InputFilter) );
			if( obj == null || !(obj is InputFilter) ) return;
			// A pasted filter is always appended at the end, not inserted after the selection. It
			// is a copy, since the clipboard hands back the copied filter itself in this process.
			InputFilter filter = (InputFilter)obj;
			Filter_Add( new InputFilter( filter.Title, (ReplaceRegex[])filter.RegexList.Clone() ) );
		}
		private void Filter_Up()
		{
			int index = selectedFilter;
			// Moving a filter is a remove and reinsert of the same ListViewItem, and its Tag keeps
			// the InputFilter. Deselecting first saves its edits under the old index, and
			// reselecting at index-1 reloads the pane and the Up/Down states.
			if(index == -1 || index == 0) return;
			ListViewItem item = listViewFilterSet.Items[index];
			item.Selected = false;
			listViewFilterSet.Items.RemoveAt( index );
			item = listViewFilterSet.Items.Insert( index-1, item );
			item.Selected = true;
			item.Focused = true;
		}
		private void Filter_Down()
		{
			int index = selectedFilter;
			// The last item cannot move down. Example: with 4 items, index 3 returns at once.
			if(index == -1 || index == listViewFilterSet.Items.Count-1) return;
			ListViewItem item = listViewFilterSet.Items[index];
			item.Selected = false;
			listViewFilterSet.Items.RemoveAt( index );
			item = listViewFilterSet.Items.Insert( index+1, item );
			item.Selected = true;
			item.Focused = true;
		}
		private void Regex_Add()
		{
			// A new entry starts with empty pattern and replacement and is selected, so the text
			// boxes become editable for it.
			Regex_Add( new ReplaceRegex("","") );
		}
		private void Regex_Add( ReplaceRegex regex )
		{
			ListViewItem item = listViewRegexList.Items.Add( regex.Title );
			item.Tag = regex;
			item.Selected = true;
			item.Focused = true;
		}
		private void Regex_Delete()
		{
			if(selectedRegex == -1) return;
			// The index comes from the ListView, but the guard uses selectedRegex, so the delete
			// needs both an entry that is shown and one that is selected.
			int index = listViewRegexList.SelectedIndices[0];
			// As in Filter_Delete, deselecting saves the entry and resets selectedRegex before
			// RemoveAt shifts the indices, and then the next entry, or the previous one if the
			// last was removed, is selected.
			listViewRegexList.SelectedItems[0].Selected = false;
			listViewRegexList.Items.RemoveAt( index );
			if( index == listViewRegexList.Items.Count ) index--;
			if( index != -1 )
			{
				ListViewItem item = listViewRegexList.Items[index];
				item.Selected = true;
				item.Focused = true;
			}
		}
		private void Regex_Copy()
		{
			if( selectedRegex == -1 ) return;
			Clipboard.SetDataObject( listViewRegexList.SelectedItems[0].Tag );
		}
		private void Regex_Paste()
		{
			IDataObject dataObj = Clipboard.GetDataObject();
			if( dataObj == null ) return;
			Object obj = dataObj.GetData( typeof(ReplaceRegex) );
			if( obj == null || !(obj is ReplaceRegex) ) return;
			Regex_Add( (ReplaceRegex)obj );
		}
		private void Regex_Up()
		{
			int index = selectedRegex;
			// Moves work as for filters. The reinserted item's selection makes UpdateRegexCtrls
			// recompute Up/Down for the new position.
			if(index == -1 || index == 0) return;
			ListViewItem item = listViewRegexList.Items[index];
			item.Selected = false;
			listViewRegexList.Items.RemoveAt( index );
			item = listViewRegexList.Items.Insert( index-1, item );
			item.Selected = true;
			item.Focused = true;
		}
		private void Regex_Down()
		{
			int index = selectedRegex;
			if(index == -1 || index == listViewRegexList.Items.Count-1) return;
			ListViewItem item = listViewRegexList.Items[index];
			item.Selected = false;
			listViewRegexList.Items.RemoveAt( index );
			item = listViewRegexList.Items.Insert( index+1, item );
			item.Selected = true;
			item.Focused = true;
		}

		/// <summary>
		/// Switches the controls that need a selected filter, including the whole regex list and
		/// the regex Add and Paste buttons.
		/// </summary>
		private void FilterCtrls_SetEnable( bool enable )
		{
			textBoxFilterName.Enabled = enable;
			labelFilterName.Enabled = enable;
			labelRegexList.Enabled = enable;
			labelRegexPattern.Enabled = enable;
			labelReplacePattern.Enabled = enable;
			listViewRegexList.Enabled = enable;
			toolBarButton_Filter_Delete.Enabled = enable;
			toolBarButton_Filter_Copy.Enabled = enable;
			toolBarButton_Regex_Add.Enabled = enable;
			toolBarButton_Regex_Paste.Enabled = enable;
		}
		private void UpdateFilterCtrls()
		{
			// The regex list is disabled and selectedRegex reset before Clear, so the guarded
			// regex selection handler saves nothing while the items go away.
			FilterCtrls_SetEnable(false);
			selectedRegex = -1;
			listViewRegexList.Clear();
			if(selectedFilter == -1)
			{
				toolBarButton_Filter_Up.Enabled = false;
				toolBarButton_Filter_Down.Enabled = false;
				textBoxFilterName.Text = "";
				return;
			}
			toolBarButton_Filter_Up.Enabled = (selectedFilter != 0);
			// Example: with 3 filters and selectedFilter 2, Up is enabled and Down disabled.
			toolBarButton_Filter_Down.Enabled = (selectedFilter != listViewFilterSet.Items.Count-1);
			InputFilter inputFilter = (InputFilter)listViewFilterSet.Items[selectedFilter].Tag;
			textBoxFilterName.Text = inputFilter.Title;
			for(int i=0; i<inputFilter.RegexList.Length; i++)
			{
				ListViewItem item = new ListViewItem( inputFilter.RegexList[i].Title );
				item.Tag = inputFilter.RegexList[i];
				listViewRegexList.Items.Add( item );
			}
			// Re-enabling before selecting the first entry lets the regex selection handler run
			// and load that entry into the pattern boxes.
			FilterCtrls_SetEnable(true);
			if( listViewRegexList.Items.Count > 0 ) listViewRegexList.Items[0].Selected = true;
		}
		private void UpdateFilterData()
		{
			if(selectedFilter == -1) return;
			ListViewItem item = listViewFilterSet.Items[selectedFilter];
			InputFilter inputFilter = (InputFilter)item.Tag;
			// The shown regex entry is saved first, so the array built below holds its current
			// pattern and replacement.
			UpdateRegexData();
			inputFilter.Title = textBoxFilterName.Text;
			// A new array replaces the filter's RegexList, built from the display order and the
			// Tags in the list.
			inputFilter.RegexList = new ReplaceRegex[listViewRegexList.Items.Count];
			for(int i=0; i<inputFilter.RegexList.Length; i++)
			{
				inputFilter.RegexList[i] = (ReplaceRegex)listViewRegexList.Items[i].Tag;
			}
			// Keeps the left list's label in step with an edited name.
			item.Text = inputFilter.Title;
		}

		private void RegexCtrls_SetEnable( bool enable )
		{
			textBoxRegexPattern.Enabled = enable;
			textBoxReplacePattern.Enabled = enable;
			toolBarButton_Regex_Delete.Enabled = enable;
			toolBarButton_Regex_Copy.Enabled = enable;
		}

		/// <summary>
		/// With no entry selected, the pattern boxes are cleared and disabled. Otherwise they show
		/// the Pattern and Replacement of the entry's Tag.
		/// </summary>
		private void UpdateRegexCtrls()
		{
			if(selectedRegex == -1)
			{
				RegexCtrls_SetEnable(false);
				toolBarButton_Regex_Copy.Enabled = false;
				toolBarButton_Regex_Up.Enabled = false;
				toolBarButton_Regex_Down.Enabled = false;
				textBoxRegexPattern.Text = "";
				textBoxReplacePattern.Text = "";
				return;
			}
			toolBarButton_Regex_Copy.Enabled = true;
			toolBarButton_Regex_Up.Enabled = (selectedRegex != 0);
			toolBarButton_Regex_Down.Enabled = (selectedRegex != listViewRegexList.Items.Count-1);
			RegexCtrls_SetEnable(true);

			ReplaceRegex regex = (ReplaceRegex)listViewRegexList.Items[selectedRegex].Tag;
			textBoxRegexPattern.Text = regex.Pattern;
			textBoxReplacePattern.Text = regex.Replacement;
		}

		private void UpdateRegexData()
		{
			if(selectedRegex == -1) return;
			try
			{
				// The item is changed only if building ReplaceRegex from the text boxes succeeds.
				// Any exception is caught, and the item keeps its earlier Tag and text.
				ReplaceRegex regexTemp = new ReplaceRegex( textBoxRegexPattern.Text,textBoxReplacePattern.Text );
				ListViewItem item = listViewRegexList.Items[selectedRegex];
				item.Tag = new ReplaceRegex( textBoxRegexPattern.Text,textBoxReplacePattern.Text );
				item.Text = regexTemp.Title;
			}
			catch
			{
			}
		}


	
		/// <summary>
		/// Disposing the container releases the ImageList along with the controls' resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		//非Designer生成コード。

		#region 非Designer生成コード

		private int selectedFilter;
		/// <summary>
		/// -1 means no entry. Each index names the item whose data is in the text boxes, and it is
		/// reset to the ListView selection only after that data has been saved.
		/// </summary>
		private int selectedRegex;

		/// <summary>
		/// Holds the caller's config, whose FilterList is replaced on close.
		/// </summary>
		private InputFilterConfig filterConfig;

		#endregion
	}
}
