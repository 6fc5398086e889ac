/*
 * A modeless find window that also serves as the ViewManager.Finder for its own searches. The
 * constructor copies the FindConfig into the controls, and each Find call writes them back with
 * SaveFormItem before handing this form to viewManager.Find. ViewManager then calls FindNext or
 * FindPrev per text; these pass through to the config and record the answer in lastResult. When
 * the user closes the window it is only hidden, and it is disposed when its owner closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belrovik.Config;
using SeldaDor;
using SeldaDor.Text;
using SeldaDor.Diff;

namespace Belrovik.Forms
{
	/// <summary>
	/// 検索ウィンドウ。モードレスで、閉じても隠すだけで再利用されます。
	/// </summary>
	public class FindForm : System.Windows.Forms.Form, ViewManager.Finder
	{
		private System.Windows.Forms.Label label_Text;
		private System.Windows.Forms.TextBox textBox_Text;
		private System.Windows.Forms.CheckBox checkBox_NoIgnoreCase;
		private System.Windows.Forms.CheckBox checkBox_UseRegex;
		private System.Windows.Forms.CheckBox checkBox_InDiffRange;
		private System.Windows.Forms.CheckBox checkBox_OverFile;
		private System.Windows.Forms.Button button_FindNext;
		private System.Windows.Forms.Button button_FindPrev;
		private System.Windows.Forms.Button button_Close;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Shared settings: the form writes its controls into them, and they do the matching.
		/// </summary>
		private FindConfig config;
		private ViewManager viewManager;
		/// <summary>
		/// Answer of the most recent FindNext or FindPrev callback during one search; it is reset
		/// to NotReady before each search.
		/// </summary>
		private ViewManager.FindResult lastResult;

		public FindForm( FindConfig config, ViewManager viewManager )
		{
			InitializeComponent();

			this.config = config;
			this.viewManager = viewManager;

			textBox_Text.Text = config.Text;
			checkBox_NoIgnoreCase.Checked = config.NoIgnoreCase;
			checkBox_UseRegex.Checked = config.UseRegex;
			checkBox_InDiffRange.Checked = config.InDiffRange;
			checkBox_OverFile.Checked = config.OverFile;
		}

		private void InitializeComponent()
		{
			this.label_Text = new System.Windows.Forms.Label();
			this.textBox_Text = new System.Windows.Forms.TextBox();
			this.checkBox_NoIgnoreCase = new System.Windows.Forms.CheckBox();
			this.checkBox_UseRegex = new System.Windows.Forms.CheckBox();
			this.checkBox_InDiffRange = new System.Windows.Forms.CheckBox();
			this.checkBox_OverFile = new System.Windows.Forms.CheckBox();
			this.button_FindNext = new System.Windows.Forms.Button();
			this.button_FindPrev = new System.Windows.Forms.Button();
			this.button_Close = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_Text
			// 
			this.label_Text.Location = new System.Drawing.Point(8, 11);
			this.label_Text.Name = "label_Text";
			this.label_Text.Size = new System.Drawing.Size(72, 16);
			this.label_Text.TabIndex = 0;
			this.label_Text.Text = "検索文字列(&N)";
			// 
			// textBox_Text
			// 
			this.textBox_Text.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textBox_Text.Location = new System.Drawing.Point(84, 8);
			this.textBox_Text.Name = "textBox_Text";
			this.textBox_Text.Size = new System.Drawing.Size(222, 19);
			this.textBox_Text.TabIndex = 1;
			this.textBox_Text.Text = "";
			// 
			// checkBox_NoIgnoreCase
			// 
			this.checkBox_NoIgnoreCase.Location = new System.Drawing.Point(8, 36);
			this.checkBox_NoIgnoreCase.Name = "checkBox_NoIgnoreCase";
			this.checkBox_NoIgnoreCase.Size = new System.Drawing.Size(200, 20);
			this.checkBox_NoIgnoreCase.TabIndex = 2;
			this.checkBox_NoIgnoreCase.Text = "大文字と小文字を区別する(&C)";
			// 
			// checkBox_UseRegex
			// 
			this.checkBox_UseRegex.Location = new System.Drawing.Point(8, 58);
			this.checkBox_UseRegex.Name = "checkBox_UseRegex";
			this.checkBox_UseRegex.Size = new System.Drawing.Size(200, 20);
			this.checkBox_UseRegex.TabIndex = 3;
			this.checkBox_UseRegex.Text = "正規表現(&R)";
			// 
			// checkBox_InDiffRange
			// 
			this.checkBox_InDiffRange.Location = new System.Drawing.Point(8, 80);
			this.checkBox_InDiffRange.Name = "checkBox_InDiffRange";
			this.checkBox_InDiffRange.Size = new System.Drawing.Size(200, 20);
			this.checkBox_InDiffRange.TabIndex = 4;
			this.checkBox_InDiffRange.Text = "差分のある行だけ検索(&D)";
			// 
			// checkBox_OverFile
			// 
			this.checkBox_OverFile.Location = new System.Drawing.Point(8, 102);
			this.checkBox_OverFile.Name = "checkBox_OverFile";
			this.checkBox_OverFile.Size = new System.Drawing.Size(200, 20);
			this.checkBox_OverFile.TabIndex = 5;
			this.checkBox_OverFile.Text = "ファイルをまたいで検索(&O)";
			// 
			// button_FindNext
			// 
			this.button_FindNext.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.button_FindNext.Location = new System.Drawing.Point(216, 36);
			this.button_FindNext.Name = "button_FindNext";
			this.button_FindNext.Size = new System.Drawing.Size(90, 23);
			this.button_FindNext.TabIndex = 6;
			this.button_FindNext.Text = "次を検索(&F)";
			this.button_FindNext.Click += new System.EventHandler(this.button_FindNext_Click);
			// 
			// button_FindPrev
			// 
			this.button_FindPrev.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.button_FindPrev.Location = new System.Drawing.Point(216, 64);
			this.button_FindPrev.Name = "button_FindPrev";
			this.button_FindPrev.Size = new System.Drawing.Size(90, 23);
			this.button_FindPrev.TabIndex = 7;
			this.button_FindPrev.Text = "前を検索(&B)";
			this.button_FindPrev.Click += new System.EventHandler(this.button_FindPrev_Click);
			// 
			// button_Close
			// 
			this.button_Close.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.button_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Close.Location = new System.Drawing.Point(216, 100);
			this.button_Close.Name = "button_Close";
			this.button_Close.Size = new System.Drawing.Size(90, 23);
			this.button_Close.TabIndex = 8;
			this.button_Close.Text = "閉じる";
			this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
			// 
			// FindForm
			// 
			this.AcceptButton = this.button_FindNext;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.button_Close;
			this.ClientSize = new System.Drawing.Size(314, 132);
			this.Controls.Add(this.button_Close);
			this.Controls.Add(this.button_FindPrev);
			this.Controls.Add(this.button_FindNext);
			this.Controls.Add(this.checkBox_OverFile);
			this.Controls.Add(this.checkBox_InDiffRange);
			this.Controls.Add(this.checkBox_UseRegex);
			this.Controls.Add(this.checkBox_NoIgnoreCase);
			this.Controls.Add(this.textBox_Text);
			this.Controls.Add(this.label_Text);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "検索";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FindForm_Closing);
			this.ResumeLayout(false);
		}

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

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
			// This form only hides itself when closed, so it goes when the main window is closed
			// (after the main window has saved its fields), not later in a finalizer.
			if( Owner != null )
				Owner.Closed += new EventHandler( this.Owner_Closed );
		}

		private void Owner_Closed(object sender, EventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// 入力欄の内容をFindConfigへ書き戻します。
		/// </summary>
		public void SaveFormItem()
		{
			config.Text = textBox_Text.Text;
			config.NoIgnoreCase = checkBox_NoIgnoreCase.Checked;
			config.UseRegex = checkBox_UseRegex.Checked;
			config.InDiffRange = checkBox_InDiffRange.Checked;
			config.OverFile = checkBox_OverFile.Checked;
		}

		private void Find( bool toNext )
		{
			SaveFormItem();
			// Nothing happens with an empty search text, no active view (index -1) or a search
			// already in progress; the settings are saved even then.
			if( config.Text.Length == 0 || viewManager.ActiveViewIndex == -1 || viewManager.IsSearchNow )
				return;

			// The search goes through this form, which hands each text to FindConfig and keeps the
			// last answer, so the form can tell when nothing more was found.
			lastResult = ViewManager.FindResult.NotReady;
			try
			{
				viewManager.Find( this, toNext );
			}
			catch( ArgumentException ex )
			{
				// A bad pattern stops the search where it was thrown; FindStop clears its state.
				viewManager.FindStop();
				MessageBox.Show( this, ex.Message, "検索" );
				return;
			}
			// Only a NotFound answer from the last callback shows the message; if no callback ran,
			// lastResult is still NotReady and the search ends silently.
			if( lastResult == ViewManager.FindResult.NotFound_Continue || lastResult == ViewManager.FindResult.NotFound_Stop )
				MessageBox.Show( this, "\"" + config.Text + "\" は見つかりませんでした。", "検索" );
		}

		public ViewManager.FindResult FindNext( TextItem item, TextDiff left, TextDiff right, bool fromHead, out CaretState result )
		{
			// Called by ViewManager for each text it searches; fromHead is passed through
			// unchanged.
			lastResult = config.FindNext( item, left, right, fromHead, out result );
			return lastResult;
		}

		public ViewManager.FindResult FindPrev( TextItem item, TextDiff left, TextDiff right, bool fromFoot, out CaretState result )
		{
			lastResult = config.FindPrev( item, left, right, fromFoot, out result );
			return lastResult;
		}

		private void button_FindNext_Click(object sender, EventArgs e)
		{
			Find( true );
		}

		private void button_FindPrev_Click(object sender, EventArgs e)
		{
			Find( false );
		}

		private void button_Close_Click(object sender, EventArgs e)
		{
			// The Close button hides the form directly, the same as a user close.
			this.Hide();
		}

		private void FindForm_Closing(object sender, FormClosingEventArgs e)
		{
			// Hidden rather than closed, so MainForm reuses this instance; it closes with its
			// owner or the application.
			if( e.CloseReason != CloseReason.UserClosing ) return;
			e.Cancel = true;
			this.Hide();
		}
	}
}
