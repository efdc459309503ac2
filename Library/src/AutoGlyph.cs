using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Library
{
	// Small pictures drawn in code for grids and lists.
	public class AutoGlyph
	{
		// a check mark of width by height pixels, its pen width times scale
		public static Bitmap Check(float scale, int width, int height)
		{
			Bitmap b = new Bitmap(Math.Max(1, width), Math.Max(1, height));
			using (Graphics g = Graphics.FromImage(b))
			using (Pen p = new Pen(Color.Black, Math.Max(1f, scale * Math.Min(width, height) / 6f)))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.Clear(Color.Transparent);
				p.StartCap = LineCap.Round;
				p.EndCap = LineCap.Round;
				p.LineJoin = LineJoin.Round;
				g.DrawLines(p, new PointF[] {
					new PointF(width * 0.1f, height * 0.55f),
					new PointF(width * 0.4f, height * 0.85f),
					new PointF(width * 0.9f, height * 0.15f) });
			}
			return b;
		}
	}
}
