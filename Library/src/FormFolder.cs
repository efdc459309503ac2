/*
 * Asks for a folder path, typed or picked with the folder browser, and turns it into a folder that
 * exists before OK can close the dialog. Load sizes the form by the grow rate and then restores
 * its window state from the init file. The closing handler checks and creates the folder on OK,
 * and it saves the window state only when the close goes ahead. Only the grow-rate constructor
 * hooks Load and FormClosing, so the language constructor never reaches the Init and TheSizer
 * fields it leaves unset.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	// Asks for a folder (typed or browsed for). PathName ends with a directory separator; a folder
	// that doesn't exist is made on OK, and one that can't be made keeps the dialog open.
	public class FormFolder : Form
	{
		public InitFile Init;
		private string IName;
		private Sizer TheSizer;
		private float GrowRate;

		private Label LabelFolder;
		private TextBox TextFolder;
		private Button PushBrowse;
		private Button PushOK;
		private Button PushCancel;
		private CtrlStringTable TableMess;

		public FormFolder(XmlElement e)
		{
			InitializeComponent();
			LangManager.PushControl(e, this);
		}

		public FormFolder(float grow_rate)
		{
			InitializeComponent();
			IName = "FormFolder.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;
			Load += new EventHandler(FormFolder_Load);
			FormClosing += new FormClosingEventHandler(FormFolder_FormClosing);
		}

		public string PathName
		{
			get
			{
				string s = TextFolder.Text.Trim();
				// Trimmed text gets one trailing separator, e.g. "C:\Data" becomes "C:\Data\";
				// empty text stays empty so the OK check can reject it.
				if (s.Length > 0 && s[s.Length - 1] != Path.DirectorySeparatorChar) s += Path.DirectorySeparatorChar;
				return s;
			}
			set
			{
				TextFolder.Text = value;
			}
		}

		private void FormFolder_Load(object sender, EventArgs e)
		{
			TheSizer.Update(GrowRate);
			TheSizer.FormSize(GrowRate);
			Init.FileLoad(IName);
			Init.FormLoad(this);
		}

		private void PushBrowse_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog d = new FolderBrowserDialog())
			{
				// Starts the browser at the typed folder only when that folder already exists.
				if (Directory.Exists(TextFolder.Text.Trim())) d.SelectedPath = TextFolder.Text.Trim();
				if (d.ShowDialog(this) == DialogResult.OK) TextFolder.Text = d.SelectedPath;
			}
		}

		private void FormFolder_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				bool ok = PathName.Length > 0;
				if (ok)
				{
					try
					{
						// Creating a folder that already exists succeeds, so an existing path
						// passes.
						Directory.CreateDirectory(PathName);
					}
					catch
					{
						// Any failure, such as a bad path or no access, is treated like an empty
						// path.
						ok = false;
					}
				}
				if (!ok)
				{
					MyMessageBox.Show(this, TableMess.Table["ErrFolder"], TableMess.Table["ErrHeading"], MessageBoxButtons.OK, MessageBoxIcon.Exclamation, GrowRate, null);
					TextFolder.Focus();
					// Cancelling the close keeps the dialog open with the focus on the path box.
					e.Cancel = true;
				}
			}
			// A Cancel close also saves window state; a refused OK does not.
			if (!e.Cancel)
			{
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}

		private void InitializeComponent()
		{
			LabelFolder = new Label();
			TextFolder = new TextBox();
			PushBrowse = new Button();
			PushOK = new Button();
			PushCancel = new Button();
			TableMess = new CtrlStringTable();
			SuspendLayout();
			LabelFolder.Location = new Point(8, 12);
			LabelFolder.Name = "LabelFolder";
			LabelFolder.Size = new Size(60, 16);
			LabelFolder.Text = "Folder";
			TextFolder.Location = new Point(72, 8);
			TextFolder.Name = "TextFolder";
			TextFolder.Size = new Size(276, 20);
			TextFolder.TabIndex = 1;
			PushBrowse.Location = new Point(354, 7);
			PushBrowse.Name = "PushBrowse";
			PushBrowse.Size = new Size(75, 23);
			PushBrowse.TabIndex = 2;
			PushBrowse.Text = "Browse...";
			PushBrowse.Click += new EventHandler(PushBrowse_Click);
			PushOK.DialogResult = DialogResult.OK;
			PushOK.Location = new Point(273, 44);
			PushOK.Name = "PushOK";
			PushOK.Size = new Size(75, 23);
			PushOK.TabIndex = 3;
			PushOK.Text = "OK";
			PushCancel.DialogResult = DialogResult.Cancel;
			PushCancel.Location = new Point(354, 44);
			PushCancel.Name = "PushCancel";
			PushCancel.Size = new Size(75, 23);
			PushCancel.TabIndex = 4;
			PushCancel.Text = "Cancel";
			TableMess.Name = "TableMess";
			TableMess.Table = new StringTable("<StringTable><ErrFolder Text=\"Enter a folder that exists or can be made.\" /><ErrHeading Text=\"Error\" /></StringTable>");
			AcceptButton = PushOK;
			AutoScaleMode = AutoScaleMode.None;
			CancelButton = PushCancel;
			ClientSize = new Size(436, 74);
			ControlBox = false;
			Controls.Add(LabelFolder);
			Controls.Add(TextFolder);
			Controls.Add(PushBrowse);
			Controls.Add(PushOK);
			Controls.Add(PushCancel);
			Controls.Add(TableMess);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormFolder";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Text = "Folder";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
