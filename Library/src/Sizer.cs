using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	// Scales a form laid out at its design size by a grow rate: made after InitializeComponent, it
	// keeps each control's design bounds and font, and Update sets them again times the rate.
	public class Sizer
	{
		private class Item
		{
			public Control Ctrl;
			public Rectangle Bounds;
			public Font Font;
		}

		private Form form;
		private Size client;
		private Font font;
		private ArrayList items;

		public Sizer(Form form)
		{
			this.form = form;
			client = form.ClientSize;
			font = form.Font;
			items = new ArrayList();
			Keep(form);
		}

		private void Keep(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				Item i = new Item();
				i.Ctrl = c;
				i.Bounds = c.Bounds;
				// a font that only follows the parent's is left to follow it
				i.Font = c.Font.Equals(parent.Font) ? null : c.Font;
				items.Add(i);
				Keep(c);
			}
		}

		private static Font Scale(Font f, float rate)
		{
			return new Font(f.FontFamily, f.Size * rate, f.Style, f.Unit);
		}

		private static int Scale(int n, float rate)
		{
			return (int)Math.Round(n * rate);
		}

		// the form's client area, then every control's bounds and font, times rate
		public void Update(float rate)
		{
			if (rate <= 0f) rate = 1f;
			form.ClientSize = new Size(Scale(client.Width, rate), Scale(client.Height, rate));
			form.SuspendLayout();
			form.Font = Scale(font, rate);
			foreach (Item i in items)
			{
				if (i.Font != null) i.Ctrl.Font = Scale(i.Font, rate);
				if (i.Ctrl.Dock == DockStyle.None)
				{
					i.Ctrl.Bounds = new Rectangle(Scale(i.Bounds.X, rate), Scale(i.Bounds.Y, rate), Math.Max(1, Scale(i.Bounds.Width, rate)), Math.Max(1, Scale(i.Bounds.Height, rate)));
				}
			}
			form.ResumeLayout(true);
		}

		// the form at its design size times rate
		public void FormSize(float rate)
		{
			if (rate <= 0f) rate = 1f;
			form.ClientSize = new Size(Scale(client.Width, rate), Scale(client.Height, rate));
		}

		// as FormSize, which also becomes the least size the user can drag the form to
		public void FormMin(float rate)
		{
			FormSize(rate);
			form.MinimumSize = form.Size;
		}
	}
}
