using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Library
{
	// Outlines built in code.
	public class AutoShape
	{
		// the rectangle's outline
		public static GraphicsPath Rectangle(Rectangle r)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddRectangle(r);
			return path;
		}
		// the ellipse inside the rectangle
		public static GraphicsPath Ellipse(Rectangle r)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddEllipse(r);
			return path;
		}
		// the rectangle with its corners rounded to radius
		public static GraphicsPath RectangleRounded(Rectangle r, float radius)
		{
			GraphicsPath path = new GraphicsPath();
			float d = Math.Min(radius * 2f, Math.Min(r.Width, r.Height));
			if (d <= 0f)
			{
				path.AddRectangle(r);
				return path;
			}
			path.AddArc(r.Left, r.Top, d, d, 180f, 90f);
			path.AddArc(r.Right - d, r.Top, d, d, 270f, 90f);
			path.AddArc(r.Right - d, r.Bottom - d, d, d, 0f, 90f);
			path.AddArc(r.Left, r.Bottom - d, d, d, 90f, 90f);
			path.CloseFigure();
			return path;
		}
	}

	// Fills of outlines.
	public class ShapeRender
	{
		// a see-through wash of the colour inside the outline, edged in the colour
		public static void Highlight(Graphics g, GraphicsPath path, Color c)
		{
			if (c.IsEmpty) return;
			using (Brush b = new SolidBrush(Color.FromArgb(64, c)))
			using (Pen p = new Pen(c))
			{
				g.FillPath(b, path);
				g.DrawPath(p, path);
			}
		}
	}
}
