/*
 * Shows a fixed-size dialog that reports a failed remote operation and offers Retry
 * (DialogResult.Retry, the Enter key) or Fail (DialogResult.Abort, the Escape key). The string
 * constructor stores the error text and sets a warning icon. Load restores the form's saved
 * parameters under the "FormIndirectFail.Init" name, and a closing that is not cancelled saves
 * them back. The Details button opens a modal FormIndirectFailDetails with the stored text,
 * translated through the hidden LangDocument control and inheriting this form's settings through
 * Init.Parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// This form lets the user know of a problem encountered while attempting an indirect data operation.
	/// </summary>
	public class FormIndirectFail : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label LabelHelpOpt2;
		private System.Windows.Forms.Label LabelHelpOpt1;
		private System.Windows.Forms.Label LabelHelpPrompt;
		private System.Windows.Forms.Label LabelCorrect;
		private System.Windows.Forms.Label LabelCause;
		private System.Windows.Forms.Label LabelMessage;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.Button PushFail;
		private System.Windows.Forms.Button PushRetry;
		private System.Windows.Forms.Button PushDetails;
		/// <summary>
		/// Hidden control that holds the translation document; the details form type is registered
		/// on it so its text can later be pulled onto a new details form.
		/// </summary>
		private CtrlLangDocument LangDocument; // Must add ref to LibCtrlLangDocument.
		/// <summary>
		/// Settings name shared by FileLoad on load and FileSave on close; both must use the same
		/// value.
		/// </summary>
		private string IName;
		/// <summary>
		/// Public so the caller can set Init.Parent to inherit its settings before showing the
		/// form.
		/// </summary>
		public InitFile Init;
		/// <summary>
		/// Error text that is shown only by the details form.
		/// </summary>
		private string TheDetails;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.LabelHelpOpt2 = new System.Windows.Forms.Label();
			this.LabelHelpOpt1 = new System.Windows.Forms.Label();
			this.LabelHelpPrompt = new System.Windows.Forms.Label();
			this.LabelCorrect = new System.Windows.Forms.Label();
			this.LabelCause = new System.Windows.Forms.Label();
			this.LabelMessage = new System.Windows.Forms.Label();
			this.PictureIcon = new System.Windows.Forms.PictureBox();
			this.PushFail = new System.Windows.Forms.Button();
			this.PushRetry = new System.Windows.Forms.Button();
			this.PushDetails = new System.Windows.Forms.Button();
			this.LangDocument = new CtrlLangDocument();
			((System.ComponentModel.ISupportInitialize)(this.PictureIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// LabelHelpOpt2
			// 
			this.LabelHelpOpt2.Location = new System.Drawing.Point(108, 144);
			this.LabelHelpOpt2.Name = "LabelHelpOpt2";
			this.LabelHelpOpt2.Size = new System.Drawing.Size(136, 16);
			this.LabelHelpOpt2.TabIndex = 5;
			this.LabelHelpOpt2.Text = "• Fail with an error";
			// 
			// LabelHelpOpt1
			// 
			this.LabelHelpOpt1.Location = new System.Drawing.Point(108, 128);
			this.LabelHelpOpt1.Name = "LabelHelpOpt1";
			this.LabelHelpOpt1.Size = new System.Drawing.Size(136, 16);
			this.LabelHelpOpt1.TabIndex = 4;
			this.LabelHelpOpt1.Text = "• Retry (recommended)";
			// 
			// LabelHelpPrompt
			// 
			this.LabelHelpPrompt.Location = new System.Drawing.Point(96, 108);
			this.LabelHelpPrompt.Name = "LabelHelpPrompt";
			this.LabelHelpPrompt.Size = new System.Drawing.Size(160, 16);
			this.LabelHelpPrompt.TabIndex = 3;
			this.LabelHelpPrompt.Text = "You can:";
			// 
			// LabelCorrect
			// 
			this.LabelCorrect.Location = new System.Drawing.Point(56, 80);
			this.LabelCorrect.Name = "LabelCorrect";
			this.LabelCorrect.Size = new System.Drawing.Size(248, 16);
			this.LabelCorrect.TabIndex = 2;
			this.LabelCorrect.Text = "If possible, correct the problem.";
			// 
			// LabelCause
			// 
			this.LabelCause.Location = new System.Drawing.Point(56, 48);
			this.LabelCause.Name = "LabelCause";
			this.LabelCause.Size = new System.Drawing.Size(248, 28);
			this.LabelCause.TabIndex = 1;
			this.LabelCause.Text = "This probably occured because the internet is not available or the server encoun" +
				"tered an error.";
			// 
			// LabelMessage
			// 
			this.LabelMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelMessage.Location = new System.Drawing.Point(56, 16);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new System.Drawing.Size(248, 24);
			this.LabelMessage.TabIndex = 0;
			this.LabelMessage.Text = "Cannot invoke remote utility";
			// 
			// PictureIcon
			// 
			this.PictureIcon.Location = new System.Drawing.Point(12, 12);
			this.PictureIcon.Name = "PictureIcon";
			this.PictureIcon.Size = new System.Drawing.Size(32, 32);
			this.PictureIcon.TabIndex = 19;
			this.PictureIcon.TabStop = false;
			// 
			// PushFail
			// 
			this.PushFail.DialogResult = System.Windows.Forms.DialogResult.Abort;
			this.PushFail.Location = new System.Drawing.Point(176, 168);
			this.PushFail.Name = "PushFail";
			this.PushFail.Size = new System.Drawing.Size(75, 23);
			this.PushFail.TabIndex = 7;
			this.PushFail.Text = "Fail";
			this.PushFail.UseVisualStyleBackColor = true;
			// 
			// PushRetry
			// 
			this.PushRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.PushRetry.Location = new System.Drawing.Point(96, 168);
			this.PushRetry.Name = "PushRetry";
			this.PushRetry.Size = new System.Drawing.Size(75, 23);
			this.PushRetry.TabIndex = 6;
			this.PushRetry.Text = "Retry";
			this.PushRetry.UseVisualStyleBackColor = true;
			// 
			// PushDetails
			// 
			this.PushDetails.Location = new System.Drawing.Point(304, 16);
			this.PushDetails.Name = "PushDetails";
			this.PushDetails.Size = new System.Drawing.Size(75, 23);
			this.PushDetails.TabIndex = 8;
			this.PushDetails.Text = "Details";
			this.PushDetails.UseVisualStyleBackColor = true;
			this.PushDetails.Click += new System.EventHandler(this.PushDetails_Click);
			// 
			// LangDocument
			// 
			this.LangDocument.Location = new System.Drawing.Point(324, 172);
			this.LangDocument.Name = "LangDocument";
			this.LangDocument.Size = new System.Drawing.Size(52, 16);
			this.LangDocument.TabIndex = 10;
			this.LangDocument.TabStop = false;
			this.LangDocument.Visible = false;
			// 
			// FormIndirectFail
			// 
			this.AcceptButton = this.PushRetry;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushFail;
			this.ClientSize = new System.Drawing.Size(383, 196);
			this.ControlBox = false;
			this.Controls.Add(this.LangDocument);
			this.Controls.Add(this.PushDetails);
			this.Controls.Add(this.LabelHelpOpt2);
			this.Controls.Add(this.LabelHelpOpt1);
			this.Controls.Add(this.LabelHelpPrompt);
			this.Controls.Add(this.LabelCorrect);
			this.Controls.Add(this.LabelCause);
			this.Controls.Add(this.LabelMessage);
			this.Controls.Add(this.PictureIcon);
			this.Controls.Add(this.PushFail);
			this.Controls.Add(this.PushRetry);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormIndirectFail";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Unexpected Problem";
			this.Load += new System.EventHandler(this.FormIndirectFail_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormIndirectFail_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.PictureIcon)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// This form lets the user know of a problem encountered while attempting an indirect data operation.
		/// </summary>
		public FormIndirectFail(XmlElement e)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Register the details form for translation.
			LangDocument.Add(typeof(FormIndirectFailDetails));
			LangManager.PushControl(e,this);
		}
		public FormIndirectFail(string the_details)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Register the details form for translation.
			LangDocument.Add(typeof(FormIndirectFailDetails));

			// Only this constructor sets IName, Init and TheDetails, which Load, closing and
			// Details rely on.
			IName = "FormIndirectFail.Init";
			Init = new InitFile();
			TheDetails = the_details;

			// The designer leaves the picture box empty, so the system warning icon is drawn here.
			PictureIcon.Image = SystemIcons.Warning.ToBitmap();
		}
		/// <summary>
		/// React when the form loads.
		/// </summary>
		private void FormIndirectFail_Load(object sender, System.EventArgs e)
		{
			// Read and use the parameters for this form.
			Init.FileLoad(IName);
			// FileLoad must run first so that FormLoad has parameters to apply.
			Init.FormLoad(this);
		}
		/// <summary>
		/// React when the form closes.
		/// </summary>
		private void FormIndirectFail_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Saves only when no other handler has cancelled the close, so a close that does not
			// happen writes nothing.
			if (e.Cancel == false) {
				// Save the parameters of this form.
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}
		/// <summary>
		/// Show the details.
		/// </summary>
		private void PushDetails_Click(object sender, System.EventArgs e)
		{
			FormIndirectFailDetails f;
			f = new FormIndirectFailDetails(TheDetails);
			// Get the current language to an element of a document.
			LangManager.PullControl(LangDocument.Document.DocumentElement,f);
			// Inherit settings.
			f.Init.Parent = Init;
			// Show the form.
			try {
				// Modal and owned by this form; the finally block disposes the details form even
				// if ShowDialog throws.
				f.ShowDialog(this);
			} finally {
				f.Dispose();
			}
		}
	}
}
