/*
 * A user control for assigning keyboard shortcuts to menu commands. Init takes a shortcut config
 * and a menu, builds a tree of commands from the menu hierarchy, and fills keyTable, which maps
 * each key to the commands bound to it. Selecting a leaf node loads that command's keys into its
 * NodeData and lists them. Add switches to key capture, where the next non-modifier key-up becomes
 * a new shortcut, and keyTable is used to report conflicts. Apply walks the tree and writes every
 * binding back to the config, so Init must run before any other use.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Belrovik.Config;
using SeldaDor.Utility;
using Shortcut=System.Windows.Forms.Shortcut;

namespace Belrovik.Forms
{
	public class ShortcutConfigForm : UserControl
	{
		#region メンバ

		private ListBox listBox_ShortcutList;
		private TextBox textBox_Message;
		private Button button_Add;
		private Button button_Delete;
		private Splitter splitter;
		private System.Windows.Forms.TreeView treeView_CommandList;
		private System.Windows.Forms.Panel panel_Right;
		private System.Windows.Forms.Panel panel_Left;
		/// <summary>
		/// Set by Init and replaced wholesale by Apply; null until Init runs.
		/// </summary>
		private MenuShortcutConfig config;
		/// <summary>
		/// Maps each ShortcutKey to an ArrayList of command names bound to it; more than one name
		/// means a conflict. RegisterShortcut and UnregisterShortcut keep it in step with the node
		/// key lists.
		/// </summary>
		private SortedList keyTable;

		/// <summary>
		/// キー入力のプレビュー状態登録
		/// </summary>
		private bool isInputPreview;
		private Menu commandMenu;

		/// <summary>
		/// 必要なデザイン変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion

		#region 構築と破棄

		public ShortcutConfigForm()
		{
			isInputPreview = false;

			// この呼び出しは、Windows.Forms フォーム デザイナで必要です。
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region コンポーネント デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.panel_Right = new System.Windows.Forms.Panel();
			this.textBox_Message = new System.Windows.Forms.TextBox();
			this.button_Delete = new System.Windows.Forms.Button();
			this.button_Add = new System.Windows.Forms.Button();
			this.listBox_ShortcutList = new System.Windows.Forms.ListBox();
			this.splitter = new System.Windows.Forms.Splitter();
			this.panel_Left = new System.Windows.Forms.Panel();
			this.treeView_CommandList = new System.Windows.Forms.TreeView();
			this.panel_Right.SuspendLayout();
			this.panel_Left.SuspendLayout();
			this.SuspendLayout();
			//
			// panel_Right
			//
			this.panel_Right.Controls.Add(this.textBox_Message);
			this.panel_Right.Controls.Add(this.button_Delete);
			this.panel_Right.Controls.Add(this.button_Add);
			this.panel_Right.Controls.Add(this.listBox_ShortcutList);
			this.panel_Right.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel_Right.Location = new System.Drawing.Point(176, 0);
			this.panel_Right.Name = "panel_Right";
			this.panel_Right.Size = new System.Drawing.Size(200, 150);
			this.panel_Right.TabIndex = 0;
			this.panel_Right.TabStop = true;
			//
			// textBox_Message
			//
			this.textBox_Message.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right));
			this.textBox_Message.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox_Message.Location = new System.Drawing.Point(8, 112);
			this.textBox_Message.Multiline = true;
			this.textBox_Message.Name = "textBox_Message";
			this.textBox_Message.ReadOnly = true;
			this.textBox_Message.Size = new System.Drawing.Size(184, 32);
			this.textBox_Message.TabIndex = 4;
			this.textBox_Message.TabStop = false;
			this.textBox_Message.Text = "競合はありません";
			//
			// button_Delete
			//
			this.button_Delete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_Delete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_Delete.Location = new System.Drawing.Point(96, 80);
			this.button_Delete.Name = "button_Delete";
			this.button_Delete.TabIndex = 3;
			this.button_Delete.Text = "削除(&D)";
			this.button_Delete.Click += new System.EventHandler(this.button_Delete_Click);
			//
			// button_Add
			//
			this.button_Add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button_Add.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_Add.Location = new System.Drawing.Point(8, 80);
			this.button_Add.Name = "button_Add";
			this.button_Add.TabIndex = 2;
			this.button_Add.Text = "追加(&A)";
			this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
			//
			// listBox_ShortcutList
			//
			this.listBox_ShortcutList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right));
			this.listBox_ShortcutList.ItemHeight = 12;
			this.listBox_ShortcutList.Location = new System.Drawing.Point(0, 0);
			this.listBox_ShortcutList.Name = "listBox_ShortcutList";
			this.listBox_ShortcutList.Size = new System.Drawing.Size(200, 76);
			this.listBox_ShortcutList.TabIndex = 1;
			this.listBox_ShortcutList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox_ShortcutList_KeyDown);
			this.listBox_ShortcutList.SelectedIndexChanged += new System.EventHandler(this.listBox_ShortcutList_SelectedIndexChanged);
			//
			// splitter
			//
			this.splitter.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter.Location = new System.Drawing.Point(172, 0);
			this.splitter.MinExtra = 100;
			this.splitter.MinSize = 184;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(4, 150);
			this.splitter.TabIndex = 0;
			this.splitter.TabStop = false;
			//
			// panel_Left
			//
			this.panel_Left.Controls.Add(this.treeView_CommandList);
			this.panel_Left.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel_Left.Location = new System.Drawing.Point(0, 0);
			this.panel_Left.Name = "panel_Left";
			this.panel_Left.Size = new System.Drawing.Size(172, 150);
			this.panel_Left.TabIndex = 0;
			//
			// treeView_CommandList
			//
			this.treeView_CommandList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView_CommandList.HideSelection = false;
			this.treeView_CommandList.ImageIndex = -1;
			this.treeView_CommandList.Location = new System.Drawing.Point(0, 0);
			this.treeView_CommandList.Name = "treeView_CommandList";
			this.treeView_CommandList.SelectedImageIndex = -1;
			this.treeView_CommandList.Size = new System.Drawing.Size(172, 150);
			this.treeView_CommandList.TabIndex = 0;
			this.treeView_CommandList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox_ShortcutList_KeyDown);
			this.treeView_CommandList.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_CommandList_AfterSelect);
			//
			// ShortcutConfigForm
			//
			this.Controls.Add(this.panel_Left);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.panel_Right);
			this.Name = "ShortcutConfigForm";
			this.Size = new System.Drawing.Size(376, 150);
			this.panel_Right.ResumeLayout(false);
			this.panel_Left.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region イベント

		private void treeView_CommandList_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			UpdateSelectedCommand();
		}

		private void listBox_ShortcutList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateSelectShortcut();
		}

		private void button_Add_Click(object sender, System.EventArgs e)
		{
			// Only arms capture; the key itself arrives later through PreProcessMessage and
			// ProcessKeyPreview.
			isInputPreview = true;

			textBox_Message.Text = "登録するキーを入力してください。";
		}

		private void button_Delete_Click(object sender, System.EventArgs e)
		{
			UnregisterShortcut();
		}

		public override bool PreProcessMessage(ref Message msg)
		{
			// プレビュー中は無効にしないとProcessKeyPreviewが呼ばれない
			if (isInputPreview)
			{
				if (msg.Msg == 0x101 || msg.Msg == 0x100) // WM_KEYUP, WM_KEYDOWN
				{
					return false;
				}
			}

			return base.PreProcessMessage (ref msg);
		}

		protected override bool ProcessKeyPreview(ref Message msg)
		{
			// プレビュー登録
			if (isInputPreview && msg.Msg == 0x101) // WM_KEYUP
			{
				// Handling key-up means the modifiers are still held when ModifierKeys is read;
				// releasing S while holding Ctrl gives S with Control.
				Keys key = (Keys)msg.WParam;

				// Releasing a lone Ctrl, Alt or Shift does not end capture, so the user can finish
				// the combination.
				if (key == Keys.ControlKey || key == Keys.Menu || key == Keys.ShiftKey)
				{
					return base.ProcessKeyPreview (ref msg);
				}

				ShortcutKey shortcutKey = new ShortcutKey(key, ModifierKeys);

				// A combination that maps to no Shortcut value leaves capture on, waiting for
				// another key.
				if (shortcutKey.Shortcut != Shortcut.None)
				{
					RegisterShortcut(shortcutKey);
					isInputPreview = false;
					return true;
				}
			}

			return base.ProcessKeyPreview (ref msg);
		}

		#endregion

		#region メソッド
		#region 初期化

		/// <summary>
		/// Rebuilds the tree and keyTable from config.ItemList. Items with no key are skipped so
		/// they never count as conflicts.
		/// </summary>
		public void Init(MenuShortcutConfig config, Menu menu)
		{
			this.config = config;
			this.commandMenu = menu;

			TreeNodeCollection nodes = treeView_CommandList.Nodes;

			// コマンドテーブル読み込み
			keyTable = new SortedList();

			foreach (ShortcutItem item in config.ItemList)
			{
				ShortcutKey shortcutKey = item.Key;
				if (shortcutKey.IsNone)
				{
					continue;
				}

				// The indexer returns null for an absent key, so the first command seen for a key
				// creates its list.
				ArrayList CommandList = (ArrayList)keyTable[item.Key];
				if (CommandList == null)
				{
					CommandList = new ArrayList();
					keyTable[item.Key] = CommandList;
				}

				CommandList.Add(item.Command);
			}

			// ノードの初期化
			nodes.Clear();

			// ノードに値をセット
			AddGroupNode(nodes, menu, "");

			// 現在のコマンドをセット
			UpdateSelectedCommand();
		}

		/// <summary>
		/// Nodes that were never selected load their keys from config inside GetShortcutData, so
		/// their bindings are written back unchanged.
		/// </summary>
		public void Apply()
		{
			ArrayList list = new ArrayList();

			GetShortcutData(treeView_CommandList.Nodes, list);

			config.ItemList = (ShortcutItem[])list.ToArray(typeof(ShortcutItem));
		}

		/// <summary>
		/// Recurses over the menu, giving each node the dot-joined path of normalized item texts,
		/// such as "File" and then "File.Open". These names must equal ShortcutItem.Command for
		/// ReadyKeyList to find the node's keys.
		/// </summary>
		private void AddGroupNode(TreeNodeCollection col, Menu menu, string baseName)
		{
			foreach (MenuItem item in menu.MenuItems)
			{
				string itemName = AppUtility.NormalizeCommandName(item.Text);

				TreeNode node = new TreeNode(AppUtility.NormalizeCommandName(itemName));
				node.Tag = new NodeData(baseName + itemName);

				col.Add(node);
				AddGroupNode(node.Nodes, item, baseName + itemName + ".");
			}
		}

		private void GetShortcutData(TreeNodeCollection col, ArrayList list)
		{
			foreach (TreeNode node in col)
			{
				if (IsCommandNode(node))
				{
					NodeData data = (NodeData)node.Tag;
					data.ReadyKeyList(config);

					// item is a value declared without new, so each list.Add stores a copy and
					// reusing it across keys is harmless.
					ShortcutItem item;
					item.Command =  data.CommandName;

					// A command with no keys still yields one entry with a None key, so the
					// command stays in the config.
					if (data.KeyList.Count == 0)
					{
						item.Key = ShortcutKey.None;
						list.Add(item);
					}
					else
					{
						foreach (ShortcutKey key in data.KeyList)
						{
							item.Key = key;
							list.Add(item);
						}
					}
				}
				else
				{
					GetShortcutData(node.Nodes, list);
				}
			}
		}

		/// <summary>
		/// A command is a leaf node that is not a "-" separator.
		/// </summary>
		private static bool IsCommandNode(TreeNode node)
		{
			return node != null && node.Text != "-" && node.Nodes.Count == 0;
		}

		/// <summary>
		/// Runs on tree selection and from Init, and cancels any pending key capture.
		/// </summary>
		private void UpdateSelectedCommand()
		{
			// メッセージ状態を元に戻す
			isInputPreview = false;

			// 表示登録キー情報をクリア
			listBox_ShortcutList.Items.Clear();
			textBox_Message.Text = "";

			// 対象となるコマンド選択ノードを取得
			TreeNode node = treeView_CommandList.SelectedNode;

			// コマンドと関係ないならリストボックスはクリアして無効状態
			if (IsCommandNode(node) == false)
			{
				listBox_ShortcutList.Enabled = false;
				button_Add.Enabled = false;
				button_Delete.Enabled = false;

				return;
			}

			listBox_ShortcutList.Enabled = true;
			button_Add.Enabled = true;

			// 登録キーの表示
			NodeData nodeData = (NodeData)node.Tag;
			nodeData.ReadyKeyList(config);

			for (int i = 0; i < nodeData.KeyList.Count; i++)
			{
				// 無割り当ては表示しない（新規追加用）
				if (!nodeData[i].IsNone)
				{
					listBox_ShortcutList.Items.Add(nodeData[i]);
				}
			}

			// すでに登録があるなら先頭の項目を選択
			if (listBox_ShortcutList.Items.Count != 0)
			{
				// Setting SelectedIndex raises SelectedIndexChanged, which runs
				// UpdateSelectShortcut and shows the conflict text.
				listBox_ShortcutList.SelectedIndex = 0;
			}
		}

		private void UpdateSelectShortcut()
		{
			object item = listBox_ShortcutList.SelectedItem;

			if (item == null)
			{
				button_Delete.Enabled = false;
				textBox_Message.Text = "";
				return;
			}

			ShortcutKey key = (ShortcutKey)item;
			button_Delete.Enabled = true;

			// ショートカット競合状態表示
			ArrayList array = (ArrayList)keyTable[key];
			// A count of one means only the current command uses this key.
			if (array.Count == 1)
			{
				textBox_Message.Text = "競合はありません。";
				return;
			}

			// 最初の自分以外のコマンド名を表示
			string current = CurrentCommand;
			string other = "";
			// If Ctrl+S maps to File.Save and Edit.Find while File.Save is selected, the message
			// names Edit.Find.
			foreach (string item2 in array)
			{
				if (!item2.Equals(current))
				{
					other = item2;
					break;
				}
			}

			textBox_Message.Text = '"' + other + "\"と競合しています。";
		}

		#endregion

		#region データ

		private string CurrentCommand
		{
			get
			{
				// 選択データからコマンド名を取得
				TreeNode node = treeView_CommandList.SelectedNode;
				if (node == null)
				{
					return null;
				}

				NodeData data = (NodeData)node.Tag;
				return data.CommandName;
			}
		}

		private void RegisterShortcut(ShortcutKey key)
		{
			// すでに同じショートカットが登録済み
			int i;
			// A key already bound to this command is only selected, and keyTable is left
			// unchanged.
			for (i=0; i<listBox_ShortcutList.Items.Count; i++)
			{
				if (key.Equals(listBox_ShortcutList.Items[i]))
				{
					listBox_ShortcutList.SelectedIndex = i;
					return;
				}
			}

			// コマンドにショートカット登録
			NodeData data = (NodeData)treeView_CommandList.SelectedNode.Tag;
			data.KeyList.Add(key);
			listBox_ShortcutList.Items.Add(key);

			// テーブルの更新
			ArrayList commandList = (ArrayList)keyTable[key];
			if (commandList == null)
			{
				commandList = new ArrayList();
				keyTable[key] = commandList;
			}
			// CurrentCommand is the selected node's name, the same node whose KeyList just
			// received the key.
			commandList.Add(CurrentCommand);

			// リストビューで選択して表示
			listBox_ShortcutList.SelectedIndex = listBox_ShortcutList.Items.Count - 1;
		}

		private void UnregisterShortcut()
		{
			if (listBox_ShortcutList.SelectedItem == null)
			{
				return;
			}

			// テーブルの更新
			ShortcutKey key = (ShortcutKey)listBox_ShortcutList.SelectedItem;
			string command = CurrentCommand;
			ArrayList commandList = (ArrayList)keyTable[key];
			// Removes one occurrence; the key's list stays in keyTable even when it becomes empty.
			commandList.Remove(command);

			// ショートカットの登録を解除する
			NodeData data = (NodeData)treeView_CommandList.SelectedNode.Tag;
			data.KeyList.Remove(listBox_ShortcutList.SelectedItem);

			// リストビューで表示
			int selectedIndex = listBox_ShortcutList.SelectedIndex;
				
			listBox_ShortcutList.Items.RemoveAt(selectedIndex);

			// Removing index 2 of 3 items gives min(1, 2) = 1, which selects the new last item.
			// Removing the only item gives -1, and nothing is selected.
			selectedIndex = Math.Min(listBox_ShortcutList.Items.Count - 1, selectedIndex);

			if (selectedIndex != -1)
			{
				listBox_ShortcutList.SelectedIndex = selectedIndex;
			}
		}

		#endregion
		#endregion

		/// <summary>
		/// Also wired to the tree's KeyDown, so pressing Delete in the tree removes the current
		/// command's selected shortcut.
		/// </summary>
		private void listBox_ShortcutList_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				UnregisterShortcut();
			}
		}

		/// <summary>
		/// Per-node state: the command path and its keys. The keys are loaded on first use and then
		/// edited in place, so edits survive changes of selection until Apply.
		/// </summary>
		private class NodeData
		{
			public string CommandName;
			public ArrayList KeyList;

			public NodeData(string cmdName)
			{
				CommandName = cmdName;
				KeyList = null;
			}

			/// <summary>
			/// The early return keeps in-place edits from being overwritten by the config.
			/// </summary>
			public void ReadyKeyList(MenuShortcutConfig config)
			{
				if (KeyList != null)
				{
					return;
				}

				KeyList = new ArrayList();

				foreach (ShortcutItem item in config.ItemList)
				{
					if (item.Command.Equals(CommandName))
					{
						ShortcutKey key = item.Key;
						if (!key.IsNone)
						{
							KeyList.Add(item.Key);
						}
					}
				}
			}

			/// <summary>
			/// Valid only after ReadyKeyList has run, since KeyList starts as null.
			/// </summary>
			public ShortcutKey this[int index]
			{
				get { return (ShortcutKey)KeyList[index]; }
				set { KeyList[index] = value; }
			}
			
		}
	}
}
