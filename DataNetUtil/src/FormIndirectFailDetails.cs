/*
 * Shows a read-only, scrollable failure message with a Close button that ends the dialog with OK;
 * layout is restored on load and saved on close through an InitFile keyed by IName.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Library;

namespace DataNetUtil
{
	public class FormIndirectFailDetails : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushClose;
		private System.Windows.Forms.TextBox TextMessage;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Key under which the InitFile loads and saves this form's layout; only the message
		/// constructor sets it.
		/// </summary>
		private string IName;
		public InitFile Init;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.PushClose = new System.Windows.Forms.Button();
			this.TextMessage = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			//
			// PushClose
			//
			this.PushClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushClose.Location = new System.Drawing.Point(120, 108);
			this.PushClose.Name = "PushClose";
			this.PushClose.Size = new System.Drawing.Size(75, 23);
			this.PushClose.TabIndex = 1;
			this.PushClose.Text = "Close";
			this.PushClose.UseVisualStyleBackColor = true;
			//
			// TextMessage
			//
			this.TextMessage.AcceptsReturn = true;
			this.TextMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.TextMessage.Location = new System.Drawing.Point(4, 4);
			this.TextMessage.Multiline = true;
			this.TextMessage.Name = "TextMessage";
			this.TextMessage.ReadOnly = true;
			this.TextMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TextMessage.Size = new System.Drawing.Size(304, 100);
			this.TextMessage.TabIndex = 0;
			//
			// FormIndirectFailDetails
			//
			this.AcceptButton = this.PushClose;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(312, 134);
			this.ControlBox = false;
			this.Controls.Add(this.TextMessage);
			this.Controls.Add(this.PushClose);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(320, 128);
			this.Name = "FormIndirectFailDetails";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Details";
			this.Load += new System.EventHandler(this.FormIndirectFailDetails_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormIndirectFailDetails_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
#endregion

		public FormIndirectFailDetails(System.Xml.XmlElement e)
		{
			InitializeComponent();

			LangManager.PushControl(e,this);
		}

		public FormIndirectFailDetails(string message)
		{
			InitializeComponent();

			IName = "FormIndirectFailDetails.Init";

			Init = new InitFile();

			TextMessage.Text = message;
			// Puts the caret at the start so the message is not shown selected.
			TextMessage.Select(0,0);
		}

		private void FormIndirectFailDetails_Load(object sender, System.EventArgs e)
		{
			Init.FileLoad(IName);
			Init.FormLoad(this);
		}

		private void FormIndirectFailDetails_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Layout is saved only when closing is not cancelled.
			if (!e.Cancel) {
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}
	}
}
