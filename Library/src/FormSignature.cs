/*
 * Captures a signature as freehand strokes, each a list of pad points. MouseDown starts a stroke,
 * MouseMove extends the open stroke and repaints, and MouseUp closes it. Paint draws the base line
 * and then all strokes. Load sizes the pad from Ratio and places the buttons under it. OK renders
 * the strokes into the Signature bitmap and refuses to close while the pad has none.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Signature capture: the signer draws with the mouse (or pen) in a pad whose width over
	/// height is Ratio, above a base line at Base (0..1 of the height), in CPen. Signature is
	/// the drawing, the strokes on white.
	/// </summary>
	public class FormSignature : Form
	{
		public InitFile Init = new InitFile();
		public float Ratio = 4f;
		public float Base = 0.75f;
		public Color CPen = Color.Black;
		public Bitmap Signature;
		private Panel Pad;
		/// <summary>
		/// Holds the point lists of all strokes; stroke refers to the one being drawn, or null
		/// between strokes.
		/// </summary>
		private ArrayList strokes = new ArrayList();
		private ArrayList stroke;

		/// <summary>Language pass: CtrlLangDocument makes one with its document so the dialog's texts join it.</summary>
		public FormSignature(System.Xml.XmlElement e) : this()
		{
			LangManager.PushControl(e, this);
		}

		public FormSignature()
		{
			Text = "Signature";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			Pad = new Panel();
			Pad.Name = "Pad";
			Pad.BackColor = Color.White;
			Pad.BorderStyle = BorderStyle.FixedSingle;
			Pad.MouseDown += new MouseEventHandler(Pad_MouseDown);
			Pad.MouseMove += new MouseEventHandler(Pad_MouseMove);
			Pad.MouseUp += new MouseEventHandler(Pad_MouseUp);
			Pad.Paint += new PaintEventHandler(Pad_Paint);
			Controls.Add(Pad);
			Button clear = NewButton("ButtonClear", "Clear", DialogResult.None);
			clear.Click += new EventHandler(Clear_Click);
			Button ok = NewButton("ButtonOK", "OK", DialogResult.OK);
			ok.Click += new EventHandler(OK_Click);
			AcceptButton = ok;
			CancelButton = NewButton("ButtonCancel", "Cancel", DialogResult.Cancel);
			Load += new EventHandler(FormSignature_Load);
		}

		private Button NewButton(string name, string text, DialogResult r)
		{
			Button b = new Button();
			b.Name = name;
			b.Text = text;
			b.DialogResult = r;
			b.Size = new Size(76, 26);
			Controls.Add(b);
			return b;
		}

		public bool CanOpen(IWin32Window owner)
		{
			// Only a positive Ratio passes; Load divides the pad width by it.
			return Ratio > 0;
		}

		private void FormSignature_Load(object sender, EventArgs e)
		{
			int w = 480;
			// The pad width is fixed and the height follows Ratio with a 40-pixel floor: Ratio 4
			// gives 480 / 4 = 120, and Ratio 20 gives 24, which is raised to 40.
			int h = Math.Max(40, (int)(w / Ratio));
			Pad.SetBounds(8, 8, w, h);
			ClientSize = new Size(w + 16, h + 50);
			int x = ClientSize.Width - 8;
			// Places the buttons from the right edge leftwards with 8-pixel gaps: with 76-wide
			// buttons and width 496, Cancel lands at x 412, OK at 328 and Clear at 244.
			foreach (string n in new string[] { "ButtonCancel", "ButtonOK", "ButtonClear" })
			{
				Control b = Controls[n];
				x -= b.Width;
				b.Location = new Point(x, h + 16);
				x -= 8;
			}
		}

		private void Pad_MouseDown(object sender, MouseEventArgs e)
		{
			stroke = new ArrayList();
			stroke.Add(e.Location);
			// The stroke joins the list at once, so a lone click counts as a stroke even though
			// Draw skips it.
			strokes.Add(stroke);
		}

		private void Pad_MouseMove(object sender, MouseEventArgs e)
		{
			// Moves with no open stroke, i.e. without a press on the pad, draw nothing.
			if (stroke != null)
			{
				stroke.Add(e.Location);
				Pad.Invalidate();
			}
		}

		private void Pad_MouseUp(object sender, MouseEventArgs e)
		{
			stroke = null;
		}

		private void Clear_Click(object sender, EventArgs e)
		{
			// Clearing leaves an earlier Signature bitmap as it is.
			strokes.Clear();
			Pad.Invalidate();
		}

		private void Draw(Graphics g)
		{
			g.SmoothingMode = SmoothingMode.AntiAlias;
			using (Pen p = new Pen(CPen, 2f))
			{
				foreach (ArrayList s in strokes)
				{
					// DrawLines needs at least two points, so one-point strokes are left out.
					if (s.Count > 1) g.DrawLines(p, (Point[]) s.ToArray(typeof(Point)));
				}
			}
		}

		private void Pad_Paint(object sender, PaintEventArgs e)
		{
			// The base line sits at Base of the client height, e.g. 0.75 of 120 is 90, with
			// 8-pixel margins at both ends.
			int y = (int)(Pad.ClientSize.Height * Base);
			e.Graphics.DrawLine(Pens.LightGray, 8, y, Pad.ClientSize.Width - 8, y);
			Draw(e.Graphics);
		}

		private void OK_Click(object sender, EventArgs e)
		{
			if (strokes.Count == 0)
			{
				// Setting None cancels the close that the OK button's DialogResult would cause, so
				// an empty pad keeps the dialog open.
				DialogResult = DialogResult.None;
				return;
			}
			// The bitmap matches the pad's client size, so the stroke points, taken in pad
			// coordinates, land where they were drawn.
			Signature = new Bitmap(Pad.ClientSize.Width, Pad.ClientSize.Height);
			using (Graphics g = Graphics.FromImage(Signature))
			{
				g.Clear(Color.White);
				Draw(g);
			}
		}
	}
}
