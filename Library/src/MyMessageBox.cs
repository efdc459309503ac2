/*
 * Builds a message dialog in code. The constructor picks the buttons and icon, Show then overlays
 * translated texts through LangManager, and the Load handler sizes and places everything only
 * after that, scaled by the grow rate. A second constructor writes the default texts into a
 * language element instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	// A message box whose button texts come from the language document and whose size follows
	// the grow rate.
	public class MyMessageBox
	{
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, float grow_rate, XmlElement lang_element)
		{
			using (FormMessageBox f = new FormMessageBox(text, caption, buttons, icon, grow_rate))
			{
				// Pulling before ShowDialog matters: Load measures the buttons and text, so
				// translated captions are laid out at their own widths.
				if (lang_element != null) LangManager.PullControl(lang_element, f);
				return f.ShowDialog(owner);
			}
		}
	}

	public class FormMessageBox : Form
	{
		private PictureBox PictureIcon;
		private Label LabelText;
		private Button PushOK;
		private Button PushCancel;
		private Button PushYes;
		private Button PushNo;
		private Button PushAbort;
		private Button PushRetry;
		private Button PushIgnore;
		private Button[] shown;
		private float grow_rate;

		public FormMessageBox(XmlElement e)
		{
			InitializeComponent();
			// Writes every control's default text, visible or not, under a FormMessageBox element,
			// giving a language source to translate.
			LangManager.PushControl(e, this);
		}

		public FormMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, float grow_rate)
		{
			InitializeComponent();
			// Zero or negative rates fall back to 1, which keeps the layout at its base pixel
			// sizes.
			this.grow_rate = (grow_rate <= 0f) ? 1f : grow_rate;
			Text = caption;
			LabelText.Text = text;
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel: shown = new Button[] { PushOK, PushCancel }; break;
				case MessageBoxButtons.AbortRetryIgnore: shown = new Button[] { PushAbort, PushRetry, PushIgnore }; break;
				case MessageBoxButtons.YesNoCancel: shown = new Button[] { PushYes, PushNo, PushCancel }; break;
				case MessageBoxButtons.YesNo: shown = new Button[] { PushYes, PushNo }; break;
				case MessageBoxButtons.RetryCancel: shown = new Button[] { PushRetry, PushCancel }; break;
				default: shown = new Button[] { PushOK }; break;
			}
			foreach (Button b in shown) b.Visible = true;
			// Enter presses the first button and Esc the last, so with YesNo, Esc answers No.
			AcceptButton = shown[0];
			CancelButton = shown[shown.Length - 1];
			Icon i = null;
			switch (icon)
			{
				case MessageBoxIcon.Error: i = SystemIcons.Error; break;
				case MessageBoxIcon.Warning: i = SystemIcons.Warning; break;
				case MessageBoxIcon.Question: i = SystemIcons.Question; break;
				case MessageBoxIcon.Information: i = SystemIcons.Information; break;
			}
			if (i != null) PictureIcon.Image = i.ToBitmap();
			else PictureIcon.Visible = false;
			Load += new EventHandler(FormMessageBox_Load);
		}

		// lays the box out round the text, once the texts are final
		private void FormMessageBox_Load(object sender, EventArgs e)
		{
			// With grow rate 1: pad 12, icon 32, text starting at 56 and wrapping at 400; the font
			// is scaled first so every measurement below uses it.
			int pad = (int)(12 * grow_rate);
			Font = new Font(Font.FontFamily, Font.Size * grow_rate);
			int left = PictureIcon.Visible ? pad + (int)(32 * grow_rate) + pad : pad;
			PictureIcon.Bounds = new Rectangle(pad, pad, (int)(32 * grow_rate), (int)(32 * grow_rate));
			PictureIcon.SizeMode = PictureBoxSizeMode.StretchImage;
			Size t = TextRenderer.MeasureText(LabelText.Text, Font, new Size((int)(400 * grow_rate), 0), TextFormatFlags.WordBreak);
			LabelText.Bounds = new Rectangle(left, pad, t.Width + 4, Math.Max(t.Height, PictureIcon.Visible ? PictureIcon.Height : 0));
			Size b = new Size((int)(75 * grow_rate), (int)(23 * grow_rate));
			foreach (Button k in shown)
			{
				b.Width = Math.Max(b.Width, TextRenderer.MeasureText(k.Text, Font).Width + pad);
			}
			// Buttons share the widest needed width and are spaced by half a pad; three 75-pixel
			// buttons with pad 12 give a row of 3*75 + 2*12/2 = 237, right-aligned under the text.
			int row = shown.Length * b.Width + (shown.Length - 1) * pad / 2;
			// The box is as wide as the text plus a pad or the button row plus two pads, whichever
			// is larger.
			int width = Math.Max(LabelText.Right + pad, row + 2 * pad);
			int y = LabelText.Bottom + pad;
			int x = width - pad - row;
			foreach (Button k in shown)
			{
				k.Bounds = new Rectangle(x, y, b.Width, b.Height);
				x += b.Width + pad / 2;
			}
			ClientSize = new Size(width, y + b.Height + pad);
			if (Owner != null) Location = new Point(Owner.Left + (Owner.Width - Width) / 2, Owner.Top + (Owner.Height - Height) / 2);
			else CenterToScreen();
		}

		private Button NewButton(string name, string text, DialogResult result)
		{
			Button b = new Button();
			b.Name = name;
			b.Text = text;
			b.DialogResult = result;
			b.Size = new Size(75, 23);
			b.Visible = false;
			Controls.Add(b);
			return b;
		}

		/// <summary>
		/// No auto scaling, so grow_rate alone sets sizes; the manual start position keeps the Load
		/// handler's placement.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			PictureIcon = new PictureBox();
			PictureIcon.Name = "PictureIcon";
			PictureIcon.Size = new Size(32, 32);
			Controls.Add(PictureIcon);
			LabelText = new Label();
			LabelText.Name = "LabelText";
			LabelText.Size = new Size(300, 32);
			Controls.Add(LabelText);
			PushOK = NewButton("PushOK", "OK", DialogResult.OK);
			PushCancel = NewButton("PushCancel", "Cancel", DialogResult.Cancel);
			PushYes = NewButton("PushYes", "Yes", DialogResult.Yes);
			PushNo = NewButton("PushNo", "No", DialogResult.No);
			PushAbort = NewButton("PushAbort", "Abort", DialogResult.Abort);
			PushRetry = NewButton("PushRetry", "Retry", DialogResult.Retry);
			PushIgnore = NewButton("PushIgnore", "Ignore", DialogResult.Ignore);
			AutoScaleMode = AutoScaleMode.None;
			ClientSize = new Size(360, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormMessageBox";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			ResumeLayout(false);
		}
	}
}
