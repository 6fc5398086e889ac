/*
 * Shows error messages queued in a DataManager in a single reusable window. The manager's
 * ErrorOccured notification is queued onto the form's thread, then the form is shown and every
 * pending message is appended, one per line. Closing by the user only hides the form and clears
 * its text. Dispose removes the subscription.
 */
namespace Belrovik.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
	using Belrovik.Config;
	using SeldaDor;

	//--------------------------------------------------------------------

	public class ErrorForm : Form
	{
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.Button button_Close;
		private System.ComponentModel.Container components = null;
		private DataManager manager;

		//--------------------------------------------------------------------

		public ErrorForm( Form owner , DataManager manager)
		{
			InitializeComponent();

			this.manager = manager;
			this.Owner = owner;
			this.CreateControl();
			// Reading Handle forces the window handle to be created, which BeginInvoke in
			// OnErrorOccured needs even before the form is first shown.
			IntPtr h = this.Handle;

			manager.ErrorOccured += new NoParamMethod( this.OnErrorOccured );
		}

		//--------------------------------------------------------------------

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
			this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
			// 
			// ErrorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.button_Close;
			this.ClientSize = new System.Drawing.Size(442, 236);
			this.Controls.Add(this.button_Close);
			this.Controls.Add(this.textBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorForm";
			this.Text = "エラーが発生しました";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ErrorForm_Closing);
			this.ResumeLayout(false);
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

			// Unsubscribes whether or not disposing is true, so the manager stops calling into
			// this form.
			manager.ErrorOccured -= new NoParamMethod( this.OnErrorOccured );

			base.Dispose( disposing );
		}

		//--------------------------------------------------------------------

		private void button_Close_Click(object sender, EventArgs e)
		{
			// The text is cleared, so the next display starts with only new messages.
			textBox.Text = "";
			this.Hide();
		}

		//--------------------------------------------------------------------

		private void ErrorForm_Closing(object sender, FormClosingEventArgs e)
		{
			// Closing by the user is cancelled so the form is hidden and reused. The next error
			// shows this same instance. When the owner or the application closes, it closes too.
			if( e.CloseReason != CloseReason.UserClosing ) return;
			e.Cancel = true;
			textBox.Text = "";
			this.Hide();
		}

		//--------------------------------------------------------------------

		private void OnErrorOccured()
		{
			// Queues the handling on the form's thread rather than running it on the caller's
			// thread.
			BeginInvoke( new NoParamMethod( this.OnErrorOccured_Impl ) );
		}

		//--------------------------------------------------------------------

		private void OnErrorOccured_Impl()
		{
			this.Show();

			string message;
			// Drains the queue until PopErrorMessage returns null, adding CRLF after each message.
			while( ( message = manager.PopErrorMessage() ) != null )
			{
				textBox.Text += message;
				textBox.Text += "\r\n";
			}
		}
	}
}
