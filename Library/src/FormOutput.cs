/*
 * Builds a print preview dialog in code. Buttons are added left to right in a bottom panel. Load
 * hands TheCanvas to the preview, Print sends a copy to a chosen printer, and Save PDF exports the
 * canvas to a file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	/// <summary>Out1 shows, prints and saves; Out2 adds Back (the dialog ends with Cancel so the caller sets up again).</summary>
	public enum FormOutputMode
	{
		Out1,
		Out2
	}

	/// <summary>Preview of a Canvas's pages with Print and Save as PDF.</summary>
	public class FormOutput : Form
	{
		public InitFile Init = new InitFile();
		public Canvas TheCanvas;
		private CtrlPreview Preview;
		private Panel Buttons;

		/// <summary>Language pass: CtrlLangDocument makes one with its document so the dialog's texts join it.</summary>
		public FormOutput(System.Xml.XmlElement e) : this(FormOutputMode.Out1)
		{
			LangManager.PushControl(e, this);
		}

		public FormOutput(FormOutputMode mode)
		{
			Text = "Output";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(640, 560);
			Preview = new CtrlPreview();
			Preview.Name = "Preview";
			Preview.Dock = DockStyle.Fill;
			Buttons = new Panel();
			Buttons.Dock = DockStyle.Bottom;
			Buttons.Height = 40;
			Controls.Add(Preview);
			Controls.Add(Buttons);
			AddButton("ButtonClose", "Close", DialogResult.OK, null);
			// Back sits between Close and the other buttons, so it shifts Save PDF and Print one
			// slot to the right.
			if (mode == FormOutputMode.Out2) AddButton("ButtonBack", "Back", DialogResult.Cancel, null);
			AddButton("ButtonPDF", "Save PDF...", DialogResult.None, new EventHandler(PDF_Click));
			AddButton("ButtonPrint", "Print...", DialogResult.None, new EventHandler(Print_Click));
			Load += new EventHandler(FormOutput_Load);
		}

		private void AddButton(string name, string text, DialogResult r, EventHandler click)
		{
			Button b = new Button();
			b.Name = name;
			b.Text = text;
			b.DialogResult = r;
			b.Size = new Size(90, 26);
			// The x position comes from the count of buttons already added: in Out2 mode Save PDF
			// is third, at 2 * 98 + 8 = 204.
			b.Location = new Point(Buttons.Controls.Count * 98 + 8, 7);
			if (click != null) b.Click += click;
			Buttons.Controls.Add(b);
		}

		private void FormOutput_Load(object sender, EventArgs e)
		{
			// With no canvas the preview stays empty.
			if (TheCanvas != null) TheCanvas.ToPreview(Preview);
		}

		private void Print_Click(object sender, EventArgs e)
		{
			FormPrinter form = new FormPrinter(1.0F);
			form.Init.Parent = Init;
			// CanOpen warns and returns false when no printer exists; the && then skips showing
			// the dialog.
			if (form.CanOpen(this) && form.ShowDialog(this) == DialogResult.OK)
			{
				Canvas c = new Canvas();
				// Printing goes through a new Canvas reset for the chosen printer name, into which
				// the shown canvas is imported.
				c.Reset(form.Printer);
				c.Import(TheCanvas);
				c.Print(Text, this);
			}
		}

		private void PDF_Click(object sender, EventArgs e)
		{
			SaveFileDialog d = new SaveFileDialog();
			d.Filter = "PDF (*.pdf)|*.pdf";
			d.DefaultExt = "pdf";
			// DefaultExt appends ".pdf" when the typed name has no extension.
			if (d.ShowDialog(this) == DialogResult.OK) TheCanvas.ExportToPDF(d.FileName);
		}
	}
}
