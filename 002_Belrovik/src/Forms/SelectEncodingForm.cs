/*
 * Modal dialog that asks for an encoding name. The caller reads the name from the public
 * textBox_Encoding field. The OK and Cancel buttons close the form through their DialogResult
 * values, and Enter and Escape reach them through AcceptButton and CancelButton.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Belrovik.Forms
{
	/// <summary>
	/// 開くときのエンコーディングを名前で指定するダイアログ。
	/// </summary>
	public class SelectEncodingForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label_Encoding;
		public System.Windows.Forms.TextBox textBox_Encoding;
		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.Button button_Cancel;
		private System.ComponentModel.Container components = null;

		public SelectEncodingForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.label_Encoding = new System.Windows.Forms.Label();
			this.textBox_Encoding = new System.Windows.Forms.TextBox();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_Encoding
			// 
			this.label_Encoding.Location = new System.Drawing.Point(8, 8);
			this.label_Encoding.Name = "label_Encoding";
			this.label_Encoding.Size = new System.Drawing.Size(280, 16);
			this.label_Encoding.TabIndex = 0;
			this.label_Encoding.Text = "エンコーディング名(&E) (例: windows-1252, GB2312)";
			// 
			// textBox_Encoding
			// 
			this.textBox_Encoding.Location = new System.Drawing.Point(8, 28);
			this.textBox_Encoding.Name = "textBox_Encoding";
			this.textBox_Encoding.Size = new System.Drawing.Size(280, 19);
			this.textBox_Encoding.TabIndex = 1;
			this.textBox_Encoding.Text = "";
			// 
			// button_OK
			// 
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(128, 58);
			this.button_OK.Name = "button_OK";
			this.button_OK.TabIndex = 2;
			this.button_OK.Text = "OK";
			// 
			// button_Cancel
			// 
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(208, 58);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.TabIndex = 3;
			this.button_Cancel.Text = "キャンセル";
			// 
			// SelectEncodingForm
			// 
			this.AcceptButton = this.button_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(296, 88);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.textBox_Encoding);
			this.Controls.Add(this.label_Encoding);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectEncodingForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "エンコーディングの指定";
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
