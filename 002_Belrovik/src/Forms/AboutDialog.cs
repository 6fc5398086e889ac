/*
 * Shows the name and version of the executing assembly in a fixed-size dialog centred on its
 * parent. The one OK button is both the accept and the cancel button, so Enter and Escape both
 * close it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Belrovik.Forms
{
	/// <summary>
	/// バージョン情報。
	/// </summary>
	public class AboutDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label_Name;
		private System.Windows.Forms.Label label_Version;
		private System.Windows.Forms.Button button_OK;
		private System.ComponentModel.Container components = null;

		public AboutDialog()
		{
			InitializeComponent();

			AssemblyName name = Assembly.GetExecutingAssembly().GetName();
			label_Name.Text = name.Name;
			label_Version.Text = "バージョン " + name.Version.ToString();
		}

		private void InitializeComponent()
		{
			this.label_Name = new System.Windows.Forms.Label();
			this.label_Version = new System.Windows.Forms.Label();
			this.button_OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_Name
			// 
			this.label_Name.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont.FontFamily, 14F, System.Drawing.FontStyle.Bold);
			this.label_Name.Location = new System.Drawing.Point(16, 16);
			this.label_Name.Name = "label_Name";
			this.label_Name.Size = new System.Drawing.Size(232, 28);
			this.label_Name.TabIndex = 0;
			// 
			// label_Version
			// 
			this.label_Version.Location = new System.Drawing.Point(16, 52);
			this.label_Version.Name = "label_Version";
			this.label_Version.Size = new System.Drawing.Size(232, 16);
			this.label_Version.TabIndex = 1;
			// 
			// button_OK
			// 
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(173, 80);
			this.button_OK.Name = "button_OK";
			this.button_OK.TabIndex = 2;
			this.button_OK.Text = "OK";
			// 
			// AboutDialog
			// 
			this.AcceptButton = this.button_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.button_OK;
			this.ClientSize = new System.Drawing.Size(264, 112);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.label_Version);
			this.Controls.Add(this.label_Name);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "バージョン情報";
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
