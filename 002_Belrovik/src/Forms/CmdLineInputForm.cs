/*
 * Asks for a command line in one text box and exposes it through CmdLine as an argument array.
 * Reading splits the box's text with Split, and writing rebuilds it with Join, whose quoting Split
 * reads back to the same arguments.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Belrovik.Forms
{
	/// <summary>
	/// コマンドラインを入力して開くダイアログ。
	/// </summary>
	public class CmdLineInputForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label_CmdLine;
		private System.Windows.Forms.TextBox textBox_CmdLine;
		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.Button button_Cancel;
		private System.ComponentModel.Container components = null;

		public CmdLineInputForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.label_CmdLine = new System.Windows.Forms.Label();
			this.textBox_CmdLine = new System.Windows.Forms.TextBox();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_CmdLine
			// 
			this.label_CmdLine.Location = new System.Drawing.Point(8, 8);
			this.label_CmdLine.Name = "label_CmdLine";
			this.label_CmdLine.Size = new System.Drawing.Size(400, 16);
			this.label_CmdLine.TabIndex = 0;
			this.label_CmdLine.Text = "コマンドライン(&C) (空白を含む引数は \"\" で囲みます)";
			// 
			// textBox_CmdLine
			// 
			this.textBox_CmdLine.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textBox_CmdLine.Location = new System.Drawing.Point(8, 28);
			this.textBox_CmdLine.Name = "textBox_CmdLine";
			this.textBox_CmdLine.Size = new System.Drawing.Size(426, 19);
			this.textBox_CmdLine.TabIndex = 1;
			this.textBox_CmdLine.Text = "";
			// 
			// button_OK
			// 
			this.button_OK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(274, 58);
			this.button_OK.Name = "button_OK";
			this.button_OK.TabIndex = 2;
			this.button_OK.Text = "OK";
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(354, 58);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.TabIndex = 3;
			this.button_Cancel.Text = "キャンセル";
			// 
			// CmdLineInputForm
			// 
			this.AcceptButton = this.button_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(442, 88);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.textBox_CmdLine);
			this.Controls.Add(this.label_CmdLine);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(200, 120);
			this.Name = "CmdLineInputForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "名前を入力して開く";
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

		/// <summary>
		/// 入力欄のコマンドラインを引数に分けたもの。
		/// 空白は "" の中でだけ引数の一部になり、\" は " そのもの、" の前の \ は二つで一つです。
		/// </summary>
		public string[] CmdLine
		{
			get { return Split( textBox_CmdLine.Text ); }
			set { textBox_CmdLine.Text = Join( value ); }
		}

		static string[] Split( string line )
		{
			ArrayList args = new ArrayList();
			StringBuilder arg = new StringBuilder();
			bool inArg = false, inQuote = false;
			for( int i = 0; i < line.Length; i++ )
			{
				char c = line[i];
				if( ( c == ' ' || c == '\t' ) && !inQuote )
				{
					if( inArg )
						args.Add( arg.ToString() );
					arg.Length = 0;
					inArg = false;
					continue;
				}
				// Any non-blank character, even a lone quote, starts an argument, so "" yields an
				// empty argument.
				inArg = true;
				if( c == '\\' )
				{
					int count = 0;
					// Counts the run of backslashes and leaves i on the first character after it.
					while( i < line.Length && line[i] == '\\' )
					{
						count++;  i++;
					}
					if( i < line.Length && line[i] == '"' )
					{
						// 2n backslashes before a quote are n backslashes and the quote is a
						// delimiter; 2n+1 are n backslashes and a plain quote.
						arg.Append( '\\', count / 2 );
						if( count % 2 == 1 )
							arg.Append( '"' );
						else
							inQuote = !inQuote;
					}
					else
					{
						arg.Append( '\\', count );
						// No quote follows, so the backslashes stay literal; stepping back lets
						// the loop's i++ land on that character.
						i--;
					}
				}
				else if( c == '"' )
					inQuote = !inQuote;
				else
					arg.Append( c );
			}
			if( inArg )
				args.Add( arg.ToString() );
			return (string[])args.ToArray( typeof(string) );
		}

		static string Join( string[] args )
		{
			StringBuilder line = new StringBuilder();
			foreach( string arg in args )
			{
				if( line.Length != 0 )
					line.Append( ' ' );
				// Arguments that are non-empty and hold no blank or quote are written bare; the
				// rest are quoted, so an empty string becomes "".
				if( arg.Length != 0 && arg.IndexOfAny( new char[] { ' ', '\t', '"' } ) == -1 )
				{
					line.Append( arg );
					continue;
				}
				line.Append( '"' );
				int backslashes = 0;
				foreach( char c in arg )
				{
					if( c == '\\' )
					{
						backslashes++;
						continue;
					}
					// Backslashes are doubled only where a quote follows them.
					line.Append( '\\', c == '"' ? backslashes * 2 + 1 : backslashes );
					backslashes = 0;
					line.Append( c );
				}
				// Trailing backslashes come right before the closing quote, so they are doubled;
				// for example a\b" is written as "a\b\"" and Split returns a\b" from it.
				line.Append( '\\', backslashes * 2 );
				line.Append( '"' );
			}
			return line.ToString();
		}
	}
}
