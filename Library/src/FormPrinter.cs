/*
 * Lets the user choose one of the installed printers by name. The constructor builds the controls,
 * fills the list and preselects the system default. Callers check CanOpen before showing the
 * dialog and then read Printer after OK.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Library
{
	/// <summary>Printer pick: lists the installed printers; Printer is the one chosen.</summary>
	public class FormPrinter : Form
	{
		public InitFile Init = new InitFile();
		private ComboBox ListPrinter;

		/// <summary>Language pass: CtrlLangDocument makes one with its document so the dialog's texts join it.</summary>
		public FormPrinter(System.Xml.XmlElement e) : this(1.0F)
		{
			// The language pass uses the unscaled font.
			LangManager.PushControl(e, this);
		}

		public FormPrinter(float FontScale)
		{
			Text = "Print";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(320, 80);
			ListPrinter = new ComboBox();
			ListPrinter.Name = "ListPrinter";
			ListPrinter.DropDownStyle = ComboBoxStyle.DropDownList;
			ListPrinter.SetBounds(8, 8, 304, 24);
			foreach (string p in PrinterSettings.InstalledPrinters) ListPrinter.Items.Add(p);
			if (ListPrinter.Items.Count > 0)
			{
				// A new PrinterSettings holds the default printer's name. If that name is not in
				// the list, IndexOf gives -1 and the first printer is chosen instead.
				string def = new PrinterSettings().PrinterName;
				int i = ListPrinter.Items.IndexOf(def);
				ListPrinter.SelectedIndex = (i == -1) ? 0 : i;
			}
			Controls.Add(ListPrinter);
			Button ok = new Button();
			ok.Name = "ButtonOK";
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(152, 44, 76, 26);
			Button cancel = new Button();
			cancel.Name = "ButtonCancel";
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(236, 44, 76, 26);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			// Set after the controls are added; child controls without their own font take the
			// scaled form font, e.g. a 1.5 scale turns 8-point text into 12-point.
			Font = new Font(Font.FontFamily, Font.Size * FontScale);
		}

		public string Printer
		{
			// Only an empty list leaves nothing selected, since the constructor selects an entry
			// whenever there is one.
			get { return (ListPrinter.SelectedItem == null) ? string.Empty : (string) ListPrinter.SelectedItem; }
		}

		/// <summary>False, after saying so, when no printer is installed.</summary>
		public bool CanOpen(IWin32Window owner)
		{
			// The warning uses the dialog's own title as its caption.
			if (ListPrinter.Items.Count > 0) return true;
			MessageBox.Show(owner, "No printer is installed.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return false;
		}
	}
}
