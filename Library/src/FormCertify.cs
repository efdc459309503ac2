/*
 * A fixed dialog with three radio buttons and OK and Cancel. The checked button's index is read
 * and set through TheState.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	/// <summary>How a signature field is completed: TheState 0 not signed, 1 certified (no image), 2 signed with a captured image.</summary>
	public class FormCertify : Form
	{
		public InitFile Init = new InitFile();
		private RadioButton[] choice = new RadioButton[3];

		/// <summary>Language pass: CtrlLangDocument makes one with its document so the dialog's texts join it.</summary>
		public FormCertify(System.Xml.XmlElement e) : this()
		{
			LangManager.PushControl(e, this);
		}

		public FormCertify()
		{
			Text = "Signature";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(300, 130);
			string[] text = { "Not signed", "I certify the entries of this form", "Sign with the signature pad" };
			for (int i = 0; i < 3; i++)
			{
				choice[i] = new RadioButton();
				choice[i].Name = "Choice" + i;
				choice[i].Text = text[i];
				// The buttons are stacked 24 pixels apart, and the index doubles as the state
				// value.
				choice[i].SetBounds(8, 8 + i * 24, 284, 22);
				Controls.Add(choice[i]);
			}
			Button ok = new Button();
			ok.Name = "ButtonOK";
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(132, 96, 76, 26);
			Button cancel = new Button();
			cancel.Name = "ButtonCancel";
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(216, 96, 76, 26);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			// The dialog opens with the first choice checked.
			TheState = 0;
		}

		public int TheState
		{
			get
			{
				// Returns 0 if somehow no button is checked.
				for (int i = 0; i < 3; i++) if (choice[i].Checked) return i;
				return 0;
			}
			// Out-of-range values are clamped, so -1 checks the first button and 5 checks the
			// third. Checking one button clears the others in the same container.
			set { choice[Math.Max(0, Math.Min(2, value))].Checked = true; }
		}
	}
}
