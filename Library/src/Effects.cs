using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Library
{
	// Drawing effects for owner-drawn popups.
	public class Effects
	{
		// a raised bevel round the area: light top and left, dark bottom and right
		public static void Make3dEdge(Graphics g, Rectangle r)
		{
			using (Pen light = new Pen(Color.FromArgb(160, Color.White)))
			using (Pen dark = new Pen(Color.FromArgb(160, Color.Black)))
			{
				g.DrawLine(light, r.Left, r.Top, r.Right - 1, r.Top);
				g.DrawLine(light, r.Left, r.Top, r.Left, r.Bottom - 1);
				g.DrawLine(dark, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
				g.DrawLine(dark, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
			}
		}

		// a glassy face over the area: a white sheen fading out towards its middle
		public static void Make3dFace(Graphics g, Rectangle r)
		{
			if (r.Width <= 0 || r.Height < 2) return;
			Rectangle top = new Rectangle(r.X, r.Y, r.Width, r.Height / 2);
			using (LinearGradientBrush b = new LinearGradientBrush(top, Color.FromArgb(64, Color.White), Color.FromArgb(0, Color.White), LinearGradientMode.Vertical))
			{
				g.FillRectangle(b, top);
			}
		}
	}
}
