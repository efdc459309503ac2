/*
 * Asks for a backup description in a dialog laid out like FormFileTag's but with no check. The
 * float constructor prepares Init and TheSizer, which the Load handler applies. The closing
 * handler saves the layout under IName.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace Library
{
public class FormBackupTag : Form
	{

	private string		IName;
	public	 InitFile	Init;
	private Sizer		TheSizer;
	private float		GrowRate;

	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.Label LabelDescription;
	private System.Windows.Forms.Button PushCancel;
	private System.Windows.Forms.Button PushOK;
	private System.Windows.Forms.TextBox TextDescription;




	public FormBackupTag(XmlElement e)
		{
		InitializeComponent();
		LangManager.PushControl(e,this);
		}




	public FormBackupTag(float grow_rate)
		{
		InitializeComponent();

		IName		= "FormBackupTag.Init";

		Init			= new InitFile();
		TheSizer		= new Sizer(this);
		GrowRate		= grow_rate;
		}




	public string Description
		{
		get
			{
			// Only trimming is applied, with no FileStore.Filter step, so OK can return an empty
			// string.
			return (TextDescription.Text.Trim());
			}

		set
			{
			TextDescription.Text	= value;
			}
		}




	private void FormBackupTag_Load(object sender, EventArgs e)
		{
		TheSizer.Update(GrowRate);
		TheSizer.FormSize(GrowRate);
		Init.FileLoad(IName);
		Init.FormLoad(this);
		}




	/// <summary>
	/// No validation runs here, so unless e.Cancel arrives already set, the layout is saved on both
	/// OK and Cancel.
	/// </summary>
	private void FormBackupTag_FormClosing(object sender, FormClosingEventArgs e)
		{
		if (!e.Cancel)
			{
			Init.FormSave(this);
			Init.FileSave(IName);
			}
		}




	protected override void Dispose(bool disposing)
		{
		if (disposing && (components != null))
			{
			components.Dispose();
			}
		base.Dispose(disposing);
		}




		#region Windows Form Designer generated code

		private void InitializeComponent()
			{
			this.LabelDescription = new System.Windows.Forms.Label();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.TextDescription = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// LabelDescription 
			// 
			this.LabelDescription.Location = new System.Drawing.Point(8, 12);
			this.LabelDescription.Name = "LabelDescription";
			this.LabelDescription.Size = new System.Drawing.Size(80, 16);
			this.LabelDescription.TabIndex = 0;
			this.LabelDescription.Text = "Description";
			// 
			// PushCancel 
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(180, 44);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(75, 23);
			this.PushCancel.TabIndex = 3;
			this.PushCancel.Text = "Cancel";
			this.PushCancel.UseVisualStyleBackColor = true;
			// 
			// PushOK 
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(100, 44);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(75, 23);
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			this.PushOK.UseVisualStyleBackColor = true;
			// 
			// TextDescription 
			// 
			this.TextDescription.Location = new System.Drawing.Point(92, 8);
			this.TextDescription.MaxLength = 40;
			this.TextDescription.Name = "TextDescription";
			this.TextDescription.Size = new System.Drawing.Size(256, 20);
			this.TextDescription.TabIndex = 1;
			// 
			// FormBackupTag
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(354, 72);
			this.ControlBox = false;
			this.Controls.Add(this.TextDescription);
			this.Controls.Add(this.LabelDescription);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormBackupTag";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Backup";
			this.Load += new System.EventHandler(this.FormBackupTag_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBackupTag_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

			}
		#endregion
	}

}
