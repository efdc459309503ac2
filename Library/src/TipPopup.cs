/*
 * Builds a borderless, topmost hint window from text with tilde commands and runs its showing and
 * closing on a timer. DisplayTimer first closes any earlier hint. It then lays the text out into
 * positioned pieces, sizes the window, keeps it on screen and starts the timer. Timer_Tick shows
 * the hint when the step count reaches on and closes it at on plus off, so only one hint is held
 * at a time.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Library
{
	// A hint window at a screen point. Its text may hold commands between tildes:
	// "~Font,name,size,bold,underline,italic~", "~XTab,x~" (the x of what follows),
	// "~YTab,y~" (the y of what follows; -1 is the next line) and "~Scale,f~" (times all sizes).
	public class TipPopup
	{
		/// <summary>
		/// One run of text to draw, with the font in force when it was read and its top-left point
		/// inside the window, padding included.
		/// </summary>
		private class Piece
		{
			public string Text;
			public Font Font;
			public Point At;
		}

		private class TipForm : Form
		{
			public ArrayList Pieces = new ArrayList();

			public TipForm()
			{
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				StartPosition = FormStartPosition.Manual;
				TopMost = true;
				BackColor = SystemColors.Info;
				ForeColor = SystemColors.InfoText;
				Size = new Size(16, 16);
			}

			/// <summary>
			/// Returning true lets the hint appear without taking focus from the form the user is
			/// working in.
			/// </summary>
			protected override bool ShowWithoutActivation
			{
				get { return true; }
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				foreach (Piece p in Pieces)
				{
					TextRenderer.DrawText(e.Graphics, p.Text, p.Font, p.At, ForeColor, TextFormatFlags.NoPadding);
				}
				// Drawn after the text; Width - 1 and Height - 1 keep the right and bottom edges
				// of the border inside the window.
				e.Graphics.DrawRectangle(SystemPens.InfoText, 0, 0, Width - 1, Height - 1);
			}
		}

		// the timer's step in milliseconds: DisplayTimer's on and off count these steps
		private const int Step = 50;

		private Timer timer;
		private TipForm tip;
		private Form owner;
		private int count;
		private int on;
		private int off;

		public TipPopup()
		{
			timer = new Timer();
			timer.Interval = Step;
			timer.Tick += new EventHandler(Timer_Tick);
		}

		// Shows text at the screen point (x, y) after on steps (at once when wait is false) and
		// takes it away after off more steps.
		public void DisplayTimer(bool wait, Form owner, string text, int x, int y, int on, int off)
		{
			DisplayOff();
			this.owner = owner;
			tip = new TipForm();
			Layout(tip, text);
			tip.Location = new Point(x, y);
			Rectangle work = Screen.FromPoint(new Point(x, y)).WorkingArea;
			// Shifts the hint left or up by however far it runs past the working area of the
			// screen under (x, y), but not past that area's left or top edge.
			if (tip.Right > work.Right) tip.Left = Math.Max(work.Left, work.Right - tip.Width);
			if (tip.Bottom > work.Bottom) tip.Top = Math.Max(work.Top, work.Bottom - tip.Height);
			// Example: on 10 and off 40 show the hint at tick 10, after 500 ms, and close it at
			// tick 50. Off is raised to at least 1.
			this.on = wait ? Math.Max(0, on) : 0;
			this.off = Math.Max(1, off);
			count = 0;
			if (this.on == 0) Show();
			timer.Start();
		}

		public void DisplayOff()
		{
			timer.Stop();
			if (tip != null)
			{
				tip.Close();
				tip.Dispose();
				tip = null;
			}
		}

		private void Show()
		{
			if (owner != null && !owner.IsDisposed) tip.Show(owner);
			else tip.Show();
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			// A tick that arrives after DisplayOff finds no tip and only stops the timer.
			if (tip == null)
			{
				timer.Stop();
				return;
			}
			count++;
			// Count is at least 1 here, so with on 0 the tip already shown by DisplayTimer is not
			// shown again.
			if (count == on) Show();
			if (count >= on + off) DisplayOff();
		}

		private static void Layout(TipForm f, string text)
		{
			const int pad = 4;
			float scale = 1f;
			Font font = SystemFonts.StatusFont;
			int x = 0;
			int y = 0;
			int line = 0;
			Size all = Size.Empty;
			// Odd-numbered parts are commands and even ones are text: "A~XTab,40~B" gives text A,
			// command XTab,40 and text B.
			string[] parts = text.Split('~');
			for (int i = 0; i < parts.Length; i++)
			{
				string s = parts[i];
				if (i % 2 == 1)
				{
					string[] a = s.Split(',');
					switch (a[0])
					{
						case "Scale":
							scale = Number(a, 1, 1f);
							break;
						case "Font":
							if (a.Length >= 6)
							{
								FontStyle style = FontStyle.Regular;
								if (Flag(a[3])) style |= FontStyle.Bold;
								if (Flag(a[4])) style |= FontStyle.Underline;
								if (Flag(a[5])) style |= FontStyle.Italic;
								font = new Font(a[1], Math.Max(1f, Number(a, 2, 8f) * scale), style);
							}
							break;
						case "XTab":
							x = (int)(Number(a, 1, 0f) * scale);
							break;
						case "YTab":
							float t = Number(a, 1, 0f);
							// A negative value moves down by the tallest piece on the current line
							// and starts a new line from 0.
							if (t < 0f)
							{
								y += line;
								line = 0;
							}
							else y = (int)(t * scale);
							x = 0;
							break;
					}
					continue;
				}
				if (s.Length == 0) continue;
				Size m = TextRenderer.MeasureText(s, font, Size.Empty, TextFormatFlags.NoPadding);
				Piece p = new Piece();
				p.Text = s;
				p.Font = font;
				p.At = new Point(x + pad, y + pad);
				f.Pieces.Add(p);
				x += m.Width;
				line = Math.Max(line, m.Height);
				all.Width = Math.Max(all.Width, x);
				all.Height = Math.Max(all.Height, y + m.Height);
			}
			// The pad is added on both sides, so empty text gives a 16 by 16 window.
			f.Size = new Size(Math.Max(8, all.Width) + 2 * pad, Math.Max(8, all.Height) + 2 * pad);
		}

		private static float Number(string[] a, int i, float none)
		{
			float f;
			// Parsing uses the invariant culture, so "1.5" means one and a half on any machine; a
			// missing or unparsable field gives none.
			if (a.Length > i && float.TryParse(a[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
			return none;
		}

		private static bool Flag(string s)
		{
			return string.Compare(s.Trim(), "true", true) == 0;
		}
	}
}
