/*
 * A dialog with one multi-line text box for notes, e.g. the raw markup of a logbook that
 * FormBasicLog shows on Ctrl+F1. TheNotes sets and reads the text, ReadOnly locks it. Like the
 * other dialogs it keeps its window state in an init file (FormEditNotes.Init in the run folder)
 * and grows with the caller's rate; the language constructor only applies a language element.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
/// <summary>
/// A form for viewing or editing notes.
/// </summary>
public class FormEditNotes : System.Windows.Forms.Form
{
	private string IName;
	private Sizer  TheSizer;
	private float  GrowRate;

	/// <summary>
	/// The initialization state of this form, formatted as a standard xml initialization file.
	/// </summary>
	public InitFile Init;

	private System.Windows.Forms.TextBox TextNotes;
	private System.Windows.Forms.Button PushClose;

	/// <summary>
	/// Initializes a new instance of this class with the specified language element.
	/// </summary>
	public FormEditNotes(XmlElement e)
	{
		InitializeComponent();
		LangManager.PushControl(e, this);
	}

	/// <summary>
	/// Initializes a new instance of this class.
	/// </summary>
	public FormEditNotes(float grow_rate)
	{
		InitializeComponent();

		AssemblyInfo my_assembly = new AssemblyInfo();
		IName    = my_assembly.RPath + "FormEditNotes.Init";
		Init     = new Library.InitFile();
		TheSizer = new Sizer(this);
		GrowRate = grow_rate;
	}

	/// <summary>
	/// The text of the notes.
	/// </summary>
	public string TheNotes
	{
		set
		{
			TextNotes.Text = value;
		}
		get
		{
			return TextNotes.Text;
		}
	}

	/// <summary>
	/// True when the notes can be read but not changed.
	/// </summary>
	public bool ReadOnly
	{
		set
		{
			TextNotes.ReadOnly = value;
		}
		get
		{
			return TextNotes.ReadOnly;
		}
	}

	private void FormEditNotes_Load(object sender, System.EventArgs e)
	{
		TheSizer.Update(GrowRate);
		TheSizer.FormMin(GrowRate);

		Init.FileLoad(IName);
		Init.FormLoad(this);
		TextNotes.Select(0, 0);
	}

	private void FormEditNotes_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		Init.FormSave(this);
		Init.FileSave(IName);
	}

	private void InitializeComponent()
	{
		this.TextNotes = new System.Windows.Forms.TextBox();
		this.PushClose = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// TextNotes
		// 
		this.TextNotes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.TextNotes.Location = new System.Drawing.Point(4, 4);
		this.TextNotes.Multiline = true;
		this.TextNotes.Name = "TextNotes";
		this.TextNotes.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		this.TextNotes.Size = new System.Drawing.Size(426, 151);
		this.TextNotes.TabIndex = 0;
		this.TextNotes.WordWrap = false;
		// 
		// PushClose
		// 
		this.PushClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.PushClose.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.PushClose.Location = new System.Drawing.Point(180, 159);
		this.PushClose.Name = "PushClose";
		this.PushClose.Size = new System.Drawing.Size(75, 23);
		this.PushClose.TabIndex = 1;
		this.PushClose.Text = "Close";
		this.PushClose.UseVisualStyleBackColor = true;
		// 
		// FormEditNotes
		// 
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		this.CancelButton = this.PushClose;
		this.ClientSize = new System.Drawing.Size(432, 186);
		this.ControlBox = false;
		this.Controls.Add(this.TextNotes);
		this.Controls.Add(this.PushClose);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size(440, 180);
		this.Name = "FormEditNotes";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		this.Text = "Notes";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormEditNotes_FormClosing);
		this.Load += new System.EventHandler(this.FormEditNotes_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}

}
