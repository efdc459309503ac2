/*
 * Asks whether to find by barcode or by name. Load sizes the form, applies the saved window
 * settings and restores the last choice. FormClosing stores the choice and the settings under the
 * same key unless the close was cancelled. The FindUsing property maps the two radio buttons to
 * and from ToolFindUsing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace DataNetTool
{
	public class FormFindUsing : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private string IName;
		public InitFile Init;
		private Sizer TheSizer;
		private float FontScale;
		private RadioButton RadioFindBarcode;
		private RadioButton RadioFindName;

		//construction, destruction, initialization
		protected override void Dispose(bool disposing)
		// overrides dispose to clean up the component list
		{
			if(disposing)
			{
				if(components != null) components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region "Windows Designer generated code"
		private void InitializeComponent()
		{
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.RadioFindBarcode = new System.Windows.Forms.RadioButton();
			this.RadioFindName = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			//
			//PushCancel
			//
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(104, 60);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(73, 23);
			this.PushCancel.TabIndex = 3;
			this.PushCancel.Text = "Cancel";
			//
			//PushOK
			//
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(28, 60);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(73, 23);
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			//
			//RadioFindBarcode
			//
			this.RadioFindBarcode.Location = new System.Drawing.Point(16, 12);
			this.RadioFindBarcode.Name = "RadioFindBarcode";
			this.RadioFindBarcode.Size = new System.Drawing.Size(188, 20);
			this.RadioFindBarcode.TabIndex = 0;
			this.RadioFindBarcode.TabStop = true;
			this.RadioFindBarcode.Text = "Find using barcode";
			this.RadioFindBarcode.UseVisualStyleBackColor = true;
			//
			//RadioFindName
			//
			this.RadioFindName.Location = new System.Drawing.Point(16, 32);
			this.RadioFindName.Name = "RadioFindName";
			this.RadioFindName.Size = new System.Drawing.Size(188, 20);
			this.RadioFindName.TabIndex = 1;
			this.RadioFindName.TabStop = true;
			this.RadioFindName.Text = "Find using name";
			this.RadioFindName.UseVisualStyleBackColor = true;
			//
			//FormFindUsing
			//
			this.AcceptButton = this.PushOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(206, 88);
			this.ControlBox = false;
			this.Controls.Add(this.RadioFindName);
			this.Controls.Add(this.RadioFindBarcode);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormFindUsing";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Find";
			this.Load += new System.EventHandler(this.FormFindUsing_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormFindUsing_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// Builds the controls and passes them to LangManager.PushControl; the settings and sizer
		/// fields stay unset.
		/// </summary>
		public FormFindUsing(XmlElement e)
		{
			InitializeComponent();
			LangManager.PushControl(e, this);
		}
		public FormFindUsing(float font_scale)
		{
			InitializeComponent();
			IName = "FormFindUsing.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			FontScale = font_scale;
		}
		/// <summary>
		/// The getter returns Barcode when neither button is checked; the setter leaves both
		/// buttons unchanged for any value other than Barcode or Name.
		/// </summary>
		public ToolFindUsing FindUsing
		{
			get
			{
				ToolFindUsing use = ToolFindUsing.Barcode;
				if (RadioFindBarcode.Checked) use = ToolFindUsing.Barcode;
				if (RadioFindName.Checked) use = ToolFindUsing.Name;
				return use;
			}
			set
			{
				switch (value)
				{
					case ToolFindUsing.Barcode:
						RadioFindBarcode.Checked = true;
						break;
					case ToolFindUsing.Name:
						RadioFindName.Checked = true;
						break;
				}
			}
		}
		private void FormFindUsing_Load(object sender, System.EventArgs e)
		{
			// initialize
			// size the form
			TheSizer.Update(FontScale);
			TheSizer.FormSize(FontScale);
			// load the data
			Init.FileLoad(IName);
			Init.FormLoad(this);
			// The stored integer is clamped to the range 0 to 1 before the cast, so 5 becomes 1
			// and -3 becomes 0.
			FindUsing = (ToolFindUsing)(Math.Max(0, Math.Min(1, Init.GetInt32("FindUsing"))));
		}	
		private void FormFindUsing_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (e.Cancel == false)
			{
				// The choice is saved as its integer value, which is the form Load reads back and
				// clamps.
				Init.TokenSet("FindUsing", (int)FindUsing);
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}	
	}
}
