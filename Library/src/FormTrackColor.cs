using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	/// <summary>Pick of the colour that marks the fields still to fill.</summary>
	public class FormTrackColor : Form
	{
		public InitFile Init = new InitFile();
		private Panel Sample;

		/// <summary>Language pass: CtrlLangDocument makes one with its document so the dialog's texts join it.</summary>
		public FormTrackColor(System.Xml.XmlElement e) : this()
		{
			LangManager.PushControl(e, this);
		}

		public FormTrackColor()
		{
			Text = "Tracking color";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(260, 80);
			Sample = new Panel();
			Sample.Name = "Sample";
			Sample.BorderStyle = BorderStyle.FixedSingle;
			Sample.SetBounds(8, 8, 160, 26);
			Controls.Add(Sample);
			Button pick = new Button();
			pick.Name = "ButtonPick";
			pick.Text = "Color...";
			pick.SetBounds(176, 8, 76, 26);
			pick.Click += new EventHandler(Pick_Click);
			Controls.Add(pick);
			Button ok = new Button();
			ok.Name = "ButtonOK";
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(92, 46, 76, 26);
			Button cancel = new Button();
			cancel.Name = "ButtonCancel";
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(176, 46, 76, 26);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public Color TheColor
		{
			get { return Sample.BackColor; }
			set { Sample.BackColor = value; }
		}

		private void Pick_Click(object sender, EventArgs e)
		{
			ColorDialog d = new ColorDialog();
			d.Color = TheColor;
			if (d.ShowDialog(this) == DialogResult.OK) TheColor = d.Color;
		}
	}
}
