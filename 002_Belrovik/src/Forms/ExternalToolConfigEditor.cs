/*
 * Edits a list of external tool entries, each with a name, path, arguments and a menu-visibility
 * flag. toolList holds the entries in the same order as the list box items, and selectedIndex
 * records which entry the edit fields currently hold. When the selection changes, the fields are
 * first written back to that entry, then the newly selected entry is loaded. The ToolList getter
 * saves pending edits and returns an array copy; the setter replaces the list and selects the
 * first entry.
 */
namespace Belrovik.Forms
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Belrovik;

	public class ExternalToolConfigEditor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TextBox textBox_ToolArgs;
		private System.Windows.Forms.TextBox textBox_ToolPath;
		private System.Windows.Forms.Label label_ToolArgs;
		private System.Windows.Forms.Button button_RemoveTool;
		private System.Windows.Forms.Button button_AddTool;
		private System.Windows.Forms.TextBox textBox_ToolName;
		private System.Windows.Forms.Label label_ToolName;
		private System.Windows.Forms.ListBox listBox_ToolList;
		private System.Windows.Forms.Label label_ToolPath;
		private System.Windows.Forms.CheckBox checkBox_Visible;

		/// <summary>
		/// The entries are ToolItem values, which are set field by field without new. Items read
		/// from the list are copies, so edits must be written back by index.
		/// </summary>
		private ArrayList toolList;
		/// <summary>
		/// -1 means no entry is bound to the fields, and ToolItem_FormToVar then saves nothing.
		/// </summary>
		private int selectedIndex;

		//--------------------------------------------------------------------

		private void InitializeComponent()
		{
			this.textBox_ToolArgs = new System.Windows.Forms.TextBox();
			this.textBox_ToolPath = new System.Windows.Forms.TextBox();
			this.label_ToolArgs = new System.Windows.Forms.Label();
			this.label_ToolPath = new System.Windows.Forms.Label();
			this.button_RemoveTool = new System.Windows.Forms.Button();
			this.button_AddTool = new System.Windows.Forms.Button();
			this.textBox_ToolName = new System.Windows.Forms.TextBox();
			this.label_ToolName = new System.Windows.Forms.Label();
			this.listBox_ToolList = new System.Windows.Forms.ListBox();
			this.checkBox_Visible = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// textBox_ToolArgs
			// 
			this.textBox_ToolArgs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_ToolArgs.Location = new System.Drawing.Point(80, 120);
			this.textBox_ToolArgs.Name = "textBox_ToolArgs";
			this.textBox_ToolArgs.Size = new System.Drawing.Size(120, 19);
			this.textBox_ToolArgs.TabIndex = 21;
			this.textBox_ToolArgs.Text = "";
			// 
			// textBox_ToolPath
			// 
			this.textBox_ToolPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_ToolPath.Location = new System.Drawing.Point(80, 96);
			this.textBox_ToolPath.Name = "textBox_ToolPath";
			this.textBox_ToolPath.Size = new System.Drawing.Size(120, 19);
			this.textBox_ToolPath.TabIndex = 19;
			this.textBox_ToolPath.Text = "";
			// 
			// label_ToolArgs
			// 
			this.label_ToolArgs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label_ToolArgs.AutoSize = true;
			this.label_ToolArgs.Location = new System.Drawing.Point(0, 122);
			this.label_ToolArgs.Name = "label_ToolArgs";
			this.label_ToolArgs.Size = new System.Drawing.Size(50, 15);
			this.label_ToolArgs.TabIndex = 20;
			this.label_ToolArgs.Text = "パラメータ";
			// 
			// label_ToolPath
			// 
			this.label_ToolPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label_ToolPath.AutoSize = true;
			this.label_ToolPath.Location = new System.Drawing.Point(0, 98);
			this.label_ToolPath.Name = "label_ToolPath";
			this.label_ToolPath.Size = new System.Drawing.Size(24, 15);
			this.label_ToolPath.TabIndex = 18;
			this.label_ToolPath.Text = "パス";
			// 
			// button_RemoveTool
			// 
			this.button_RemoveTool.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_RemoveTool.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_RemoveTool.Location = new System.Drawing.Point(144, 35);
			this.button_RemoveTool.Name = "button_RemoveTool";
			this.button_RemoveTool.Size = new System.Drawing.Size(56, 23);
			this.button_RemoveTool.TabIndex = 13;
			this.button_RemoveTool.Text = "削除(&D)";
			this.button_RemoveTool.Click += new System.EventHandler(this.button_RemoveTool_Click);
			// 
			// button_AddTool
			// 
			this.button_AddTool.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_AddTool.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_AddTool.Location = new System.Drawing.Point(144, 3);
			this.button_AddTool.Name = "button_AddTool";
			this.button_AddTool.Size = new System.Drawing.Size(56, 23);
			this.button_AddTool.TabIndex = 12;
			this.button_AddTool.Text = "追加(&A)";
			this.button_AddTool.Click += new System.EventHandler(this.button_AddTool_Click);
			// 
			// textBox_ToolName
			// 
			this.textBox_ToolName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_ToolName.Location = new System.Drawing.Point(80, 72);
			this.textBox_ToolName.Name = "textBox_ToolName";
			this.textBox_ToolName.Size = new System.Drawing.Size(120, 19);
			this.textBox_ToolName.TabIndex = 15;
			this.textBox_ToolName.Text = "";
			// 
			// label_ToolName
			// 
			this.label_ToolName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label_ToolName.AutoSize = true;
			this.label_ToolName.Location = new System.Drawing.Point(0, 74);
			this.label_ToolName.Name = "label_ToolName";
			this.label_ToolName.Size = new System.Drawing.Size(29, 15);
			this.label_ToolName.TabIndex = 14;
			this.label_ToolName.Text = "名前";
			// 
			// listBox_ToolList
			// 
			this.listBox_ToolList.Anchor = (AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.listBox_ToolList.IntegralHeight = false;
			this.listBox_ToolList.ItemHeight = 12;
			this.listBox_ToolList.Location = new System.Drawing.Point(0, 3);
			this.listBox_ToolList.Name = "listBox_ToolList";
			this.listBox_ToolList.Size = new System.Drawing.Size(136, 61);
			this.listBox_ToolList.TabIndex = 11;
			this.listBox_ToolList.SelectedIndexChanged += new System.EventHandler(this.listBox_ToolList_SelectedIndexChanged);
			// 
			// checkBox_Visible
			// 
			this.checkBox_Visible.Anchor = (AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.checkBox_Visible.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBox_Visible.Location = new System.Drawing.Point(80, 144);
			this.checkBox_Visible.Name = "checkBox_Visible";
			this.checkBox_Visible.Size = new System.Drawing.Size(120, 16);
			this.checkBox_Visible.TabIndex = 22;
			this.checkBox_Visible.Text = "メニューに表示する";
			// 
			// ExternalToolConfigEditor
			// 
			this.Controls.Add(this.checkBox_Visible);
			this.Controls.Add(this.textBox_ToolArgs);
			this.Controls.Add(this.textBox_ToolPath);
			this.Controls.Add(this.label_ToolArgs);
			this.Controls.Add(this.label_ToolPath);
			this.Controls.Add(this.button_RemoveTool);
			this.Controls.Add(this.button_AddTool);
			this.Controls.Add(this.textBox_ToolName);
			this.Controls.Add(this.label_ToolName);
			this.Controls.Add(this.listBox_ToolList);
			this.Name = "ExternalToolConfigEditor";
			this.Size = new System.Drawing.Size(200, 160);
			this.ResumeLayout(false);
		}

		//--------------------------------------------------------------------

		private System.ComponentModel.Container components = null;

		//--------------------------------------------------------------------

		public ExternalToolConfigEditor()
		{
			InitializeComponent();
		}

		//--------------------------------------------------------------------

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		//--------------------------------------------------------------------

		public Belrovik.Config.ExternalToolConfig.ToolItem[] ToolList
		{
			get
			{
				// Saves the current field edits first, so the returned array includes unsaved
				// typing.
				ToolItem_FormToVar();
				return (Belrovik.Config.ExternalToolConfig.ToolItem[])toolList.ToArray( typeof( Belrovik.Config.ExternalToolConfig.ToolItem ) );
			}

			set
			{
				// Set before the list box is cleared, so any SelectedIndexChanged raised while
				// rebuilding does not save the old fields into the new list.
				selectedIndex = -1;
				SetCtrlEnable( false );
				toolList = new ArrayList( value );

				listBox_ToolList.Items.Clear();
				for( int i = 0; i < value.Length; i++ )
				{
					listBox_ToolList.Items.Add( value[i].Name );
				}

				if( value.Length != 0 )
				{
					// Selecting the first entry raises SelectedIndexChanged, which loads that
					// entry and enables the fields.
					listBox_ToolList.SelectedIndex = 0;
				}
			}
		}

		//--------------------------------------------------------------------

		private void listBox_ToolList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The order matters: save to the previously bound index, load the new selection, then
			// bind the new index.
			ToolItem_FormToVar();
			ToolItem_VarToForm();

			selectedIndex = listBox_ToolList.SelectedIndex;
		}

		//--------------------------------------------------------------------

		private void button_AddTool_Click(object sender, System.EventArgs e)
		{
			Belrovik.Config.ExternalToolConfig.ToolItem tool;
			tool.Name = "新しいツール";
			tool.Path = "";
			tool.Args = "";
			tool.Visible = true;

			toolList.Add( tool );
			listBox_ToolList.Items.Add( tool.Name );
			// Selecting the new item saves the previous entry's fields and loads the new defaults.
			listBox_ToolList.SelectedIndex = listBox_ToolList.Items.Count - 1;
		}

		//--------------------------------------------------------------------

		private void button_RemoveTool_Click(object sender, System.EventArgs e)
		{
			if( selectedIndex == -1 )
			{
				return;
			}

			int selected = selectedIndex;

			// Cleared first, so both this FormToVar and any SelectedIndexChanged raised by
			// Items.RemoveAt skip saving; otherwise the removed entry's fields would be written
			// onto the entry that moves into its slot.
			selectedIndex = -1;
			ToolItem_FormToVar();
			toolList.RemoveAt( selected );
			listBox_ToolList.Items.RemoveAt( selected );
			// Loads whatever entry the list box now selects, or clears and disables the fields if
			// nothing is selected.
			ToolItem_VarToForm();
		}

		//--------------------------------------------------------------------

		private void ToolItem_FormToVar()
		{
			if( selectedIndex == -1 )
			{
				return;
			}

			Belrovik.Config.ExternalToolConfig.ToolItem tool;
			tool.Name = textBox_ToolName.Text;
			tool.Path = textBox_ToolPath.Text;
			tool.Args = textBox_ToolArgs.Text;
			tool.Visible = this.checkBox_Visible.Checked;

			// Writes the rebuilt value back over the entry at the bound index.
			toolList[selectedIndex] = tool;
		}

		//--------------------------------------------------------------------

		private void ToolItem_VarToForm()
		{
			// With nothing selected, the fields are emptied and disabled, and the Visible box is
			// unchecked.
			if( listBox_ToolList.SelectedIndex == -1 )
			{
				SetCtrlEnable( false );
				textBox_ToolName.Text = "";
				textBox_ToolPath.Text = "";
				textBox_ToolArgs.Text = "";
				this.checkBox_Visible.Checked = false;
				return;
			}

			SetCtrlEnable( true );
			Belrovik.Config.ExternalToolConfig.ToolItem tool = (Belrovik.Config.ExternalToolConfig.ToolItem)toolList[ listBox_ToolList.SelectedIndex ];
			textBox_ToolName.Text = tool.Name;
			textBox_ToolPath.Text = tool.Path;
			textBox_ToolArgs.Text = tool.Args;
			this.checkBox_Visible.Checked = tool.Visible;
		}

		//--------------------------------------------------------------------

		private void SetCtrlEnable( bool enable )
		{
			// Only button_AddTool stays enabled, so a new entry can still be added when nothing is
			// selected.
			label_ToolName.Enabled = enable;
			label_ToolPath.Enabled = enable;
			label_ToolArgs.Enabled = enable;
			textBox_ToolName.Enabled = enable;
			textBox_ToolPath.Enabled = enable;
			textBox_ToolArgs.Enabled = enable;
			button_RemoveTool.Enabled = enable;
			this.checkBox_Visible.Enabled = enable;
		}
	}

	//--------------------------------------------------------------------
}
