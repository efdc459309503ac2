/*
 * Asks for one description in a small fixed dialog and hands it back through Description, trimmed
 * and passed through FileStore.Filter. The float constructor prepares Init and TheSizer, and the
 * Load handler applies them. The closing handler refuses OK while the filtered text is empty, and
 * saves through Init under IName once the close stands.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace Library
{
public class FormFileTag : Form
	{

	private string		IName;
	public	 InitFile	Init;
	private Sizer		TheSizer;
	private float		GrowRate;

	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.TextBox TextDescription;
	private System.Windows.Forms.Label LabelDescription;
	private System.Windows.Forms.Button PushCancel;
	private System.Windows.Forms.Button PushOK;
	private Library.CtrlLangDocument LangDocument;
	private Library.CtrlStringTable TableMess;




	/// <summary>
	/// Builds the controls for LangManager.PushControl; it sets none of IName, Init, TheSizer or
	/// GrowRate.
	/// </summary>
	public FormFileTag(XmlElement e)
		{
		InitializeComponent();
		LangDocument.Add(typeof(FormMessageBox));
		LangManager.PushControl(e,this);
		}




	public FormFileTag(float grow_rate)
		{
		InitializeComponent();
		LangDocument.Add(typeof(FormMessageBox));

		IName		= "FormFileTag.Init";

		Init			= new InitFile();
		TheSizer		= new Sizer(this);
		GrowRate		= grow_rate;
		}




	public string Description
		{
		get
			{
			// The closing check reads this getter, so text that trims or filters down to nothing
			// is refused. The box itself accepts at most 40 characters.
			return FileStore.Filter(TextDescription.Text.Trim());
			}

		set
			{
			// The value is stored unfiltered; filtering happens only when it is read.
			TextDescription.Text	= value;
			}
		}




	private void FormFileTag_Load(object sender, EventArgs e)
		{
		TheSizer.Update(GrowRate);
		TheSizer.FormSize(GrowRate);
		Init.FileLoad(IName);
		Init.FormLoad(this);
		}




	private void FormFileTag_FormClosing(object sender, FormClosingEventArgs e)
		{
		// Only OK is validated, so Cancel always closes.
		if (this.DialogResult == DialogResult.OK)
			{
			string	errheading	= string.Empty;
			string	errmess		= string.Empty;

			if (Description.Length == 0)
				{
				errheading	= TableMess.Table["ErrHeading"];
				errmess		= TableMess.Table["ErrDescription"];

				MyMessageBox.Show(this,errmess,errheading,MessageBoxButtons.OK,MessageBoxIcon.Exclamation,GrowRate,LangDocument.Document.DocumentElement);

				TextDescription.Focus();
				e.Cancel	= true;
				}
			}

		// A refused OK skips the save; every close that stands, Cancel included, saves the layout.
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
			this.TextDescription = new System.Windows.Forms.TextBox();
			this.LabelDescription = new System.Windows.Forms.Label();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.LangDocument = new Library.CtrlLangDocument();
			this.TableMess = new Library.CtrlStringTable();
			this.SuspendLayout();
			// 
			// TextDescription 
			// 
			this.TextDescription.Location = new System.Drawing.Point(92, 8);
			this.TextDescription.MaxLength = 40;
			this.TextDescription.Name = "TextDescription";
			this.TextDescription.Size = new System.Drawing.Size(256, 20);
			this.TextDescription.TabIndex = 1;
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
			// LangDocument 
			// 
			this.LangDocument.Location = new System.Drawing.Point(296, 52);
			this.LangDocument.Name = "LangDocument";
			this.LangDocument.Size = new System.Drawing.Size(52, 16);
			this.LangDocument.TabIndex = 5;
			this.LangDocument.TabStop = false;
			this.LangDocument.Visible = false;
			// 
			// TableMess 
			// 
			this.TableMess.Location = new System.Drawing.Point(296, 32);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(52, 16);
			this.TableMess.TabIndex = 4;
			this.TableMess.Table = new Library.StringTable("<StringTable><ErrDescription Text=\"Enter a valid description.\" /><ErrHeading Text=\"Error\" /></StringTable>");
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// FormFileTag
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(354, 72);
			this.ControlBox = false;
			this.Controls.Add(this.LangDocument);
			this.Controls.Add(this.TableMess);
			this.Controls.Add(this.TextDescription);
			this.Controls.Add(this.LabelDescription);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormFileTag";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Save a File";
			this.Load += new System.EventHandler(this.FormFileTag_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormFileTag_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

			}
		#endregion
	}

}
