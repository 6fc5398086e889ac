/*
 * Builds a read-only text report for one TextItem: title, path, encoding, modify time, line count
 * and its input and compare filter names. AppendDiff then adds one summary each for the diff with
 * its left and right neighbour.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SeldaDor;
using SeldaDor.Text;
using SeldaDor.Diff;

namespace Belrovik.Forms
{
	/// <summary>
	/// ファイル情報。アクティブなファイルと、その左右との差分の情報を表示します。
	/// </summary>
	public class FilePropertyForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.Button button_Close;
		private System.ComponentModel.Container components = null;

		/// <param name="leftDiff">左隣との差分。左隣がなければnull。</param>
		/// <param name="rightDiff">右隣との差分。右隣がなければnull。</param>
		public FilePropertyForm( TextItem item, TextDiff leftDiff, TextDiff rightDiff )
		{
			InitializeComponent();

			StringBuilder text = new StringBuilder();
			text.Append( "タイトル:\t" + item.Title + "\r\n" );
			// Items with no local file show their Id instead.
			text.Append( "パス:\t" + ( item.LocalFilePath != null ? item.LocalFilePath : item.Id ) + "\r\n" );
			text.Append( "エンコーディング:\t" + ( item.Encoding != null ? item.Encoding.WebName + " (" + item.Encoding.EncodingName + ")" : "" ) + "\r\n" );
			text.Append( "更新日時:\t" + item.ModifyTime.ToString() + "\r\n" );
			// The line count is printed only once the item is ready; before that a loading note is
			// shown.
			text.Append( "行数:\t" + ( item.IsReady ? item.LineCount.ToString() : "読み込み中" ) + "\r\n" );
			OpenInfo.ItemGroup openInfo = item.OpenInfo;
			text.Append( "入力フィルタ:\t" + openInfo.InputFilterName + "\r\n" );
			text.Append( "比較フィルタ:\t" + openInfo.CompareFilterName + "\r\n" );
			text.Append( "\r\n" );
			AppendDiff( text, "左との差分", leftDiff );
			AppendDiff( text, "右との差分", rightDiff );
			textBox.Text = text.ToString();
			// Leaves the caret at the start with nothing selected.
			textBox.Select( 0, 0 );
			this.Text = "ファイル情報 - " + item.ShortTitle;
		}

		/// <summary>
		/// Writes one line for a null diff, one while it is not ready, and two once ready: the kind
		/// of difference with a count of groups, then the line and character comparison times.
		/// </summary>
		static void AppendDiff( StringBuilder text, string name, TextDiff diff )
		{
			text.Append( name + ":\t" );
			if( diff == null )
				text.Append( "なし\r\n" );
			else if( !diff.IsReady )
				text.Append( "比較中\r\n" );
			else
			{
				// The last group may be only a matching run; it holds no difference.
				int groups = diff.line.Count;
				if( groups > 0 && diff.line.IsNonDiffGroup( groups - 1 ) )
					groups--;
				string type;
				switch( diff.type )
				{
					case DiffType.None:		type = "違いなし";	break;
					case DiffType.AddLeft:	type = "左にだけある部分あり";	break;
					case DiffType.AddRight:	type = "右にだけある部分あり";	break;
					// Any type other than None, AddLeft and AddRight is reported as differences on
					// both sides.
					default:				type = "両方に異なる部分あり";	break;
				}
				text.Append( type + ", 差分 " + groups + " か所\r\n" );
				// Times are cast to int, so fractions of a millisecond are dropped.
				text.Append( "\t比較時間 行 " + (int)diff.processTime_LineDiff.TotalMilliseconds + " ms, 文字 " + (int)diff.processTime_CharDiff.TotalMilliseconds + " ms\r\n" );
			}
		}

		private void InitializeComponent()
		{
			this.textBox = new System.Windows.Forms.TextBox();
			this.button_Close = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBox
			// 
			this.textBox.Anchor = (( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textBox.Location = new System.Drawing.Point(8, 8);
			this.textBox.Multiline = true;
			this.textBox.Name = "textBox";
			this.textBox.ReadOnly = true;
			this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox.WordWrap = false;
			this.textBox.Size = new System.Drawing.Size(426, 190);
			this.textBox.TabIndex = 0;
			this.textBox.Text = "";
			// 
			// button_Close
			// 
			this.button_Close.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.button_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Close.Location = new System.Drawing.Point(354, 206);
			this.button_Close.Name = "button_Close";
			this.button_Close.TabIndex = 1;
			this.button_Close.Text = "閉じる";
			// 
			// FilePropertyForm
			// 
			this.AcceptButton = this.button_Close;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.button_Close;
			this.ClientSize = new System.Drawing.Size(442, 236);
			this.Controls.Add(this.button_Close);
			this.Controls.Add(this.textBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilePropertyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ファイル情報";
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
	}
}
