/*
 * Collects drawing operations (text, images, filled or outlined paths, lines, highlights) in a
 * list and paints them in the order they were added, so later items cover earlier ones. Each item
 * keeps its own parameters and creates and disposes its pens, brushes and fonts inside its own
 * Draw. The shared Lighter helper gives the pale end of the gradients. The engine's size is only
 * stored and returned; Draw does not clip to it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace DataNetModule
{
	// A list of drawing operations on a canvas of a given size, painted in order by Draw.
	public class DrawEngine
	{
		private Size the_size;
		private ArrayList the_list;

		public DrawEngine(Size the_size)
		{
			this.the_size = the_size;
			the_list = new ArrayList();
		}

		public Size TheSize { get { return the_size; } }

		/// <summary>
		/// Starts a new drawing: the item list is emptied, so items must be added again after each
		/// Reset.
		/// </summary>
		public void Reset(Size the_size)
		{
			this.the_size = the_size;
			the_list.Clear();
		}

		public void Add(DrawItem item)
		{
			the_list.Add(item);
		}

		public void Draw(Graphics g)
		{
			// Anti-aliasing is set on the caller's Graphics and left in place after the items are
			// drawn.
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;
			foreach (DrawItem item in the_list)
				item.Draw(g);
		}
	}

	public abstract class DrawItem
	{
		public abstract void Draw(Graphics g);

		/// <summary>
		/// Moves each color channel halfway toward 255 and keeps the alpha: (0, 128, 200) becomes
		/// (127, 191, 227) by integer division.
		/// </summary>
		protected static Color Lighter(Color c)
		{
			return Color.FromArgb(c.A, (c.R + 255) / 2, (c.G + 255) / 2, (c.B + 255) / 2);
		}
	}

	public class DrawText : DrawItem
	{
		string the_string;
		Color the_color;
		bool use_gdi;
		Point draw_pos;
		DrawTextXAlign x_align;
		DrawTextYAlign y_align;
		string font_name;
		float font_size;
		FontStyle font_style;

		public DrawText(string the_string, Color the_color, bool use_gdi, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, string font_name, float font_size, FontStyle font_style)
		{
			this.the_string = the_string;
			this.the_color = the_color;
			this.use_gdi = use_gdi;
			this.draw_pos = draw_pos;
			this.x_align = x_align;
			this.y_align = y_align;
			this.font_name = font_name;
			this.font_size = font_size;
			this.font_style = font_style;
		}

		public override void Draw(Graphics g)
		{
			if (the_string.Length == 0 || font_size <= 0) return;
			Font f = new Font(font_name, font_size, font_style, GraphicsUnit.Pixel);
			// The anchor point is shifted by the measured typographic size: centered text 40
			// pixels wide anchored at X = 100 starts at X = 80, and right-aligned at X = 60.
			Size s = g.MeasureString(the_string, f, 0, StringFormat.GenericTypographic).ToSize();
			Point p = draw_pos;
			if (x_align == DrawTextXAlign.Center) p.X -= s.Width / 2;
			if (x_align == DrawTextXAlign.Right) p.X -= s.Width;
			if (y_align == DrawTextYAlign.Center) p.Y -= s.Height / 2;
			if (y_align == DrawTextYAlign.Bottom) p.Y -= s.Height;
			// GDI-style text keeps the default layout (with its padding), the other the typographic one
			SolidBrush b = new SolidBrush(the_color);
			g.DrawString(the_string, f, b, p, use_gdi ? StringFormat.GenericDefault : StringFormat.GenericTypographic);
			b.Dispose();
			f.Dispose();
		}
	}

	public class DrawImage : DrawItem
	{
		Bitmap the_image;
		bool do_shadow;
		bool do_border;
		Rectangle draw_area;

		public DrawImage(Bitmap the_image, bool do_shadow, bool do_border, Rectangle draw_area)
		{
			this.the_image = the_image;
			this.do_shadow = do_shadow;
			this.do_border = do_border;
			this.draw_area = draw_area;
		}

		public override void Draw(Graphics g)
		{
			if (do_shadow)
			{
				Brush s = new SolidBrush(Color.FromArgb(64, Color.Black));
				// The shadow is a 25 percent black rectangle offset 3 pixels right and down,
				// painted first so the image covers all of it but its right and bottom edges.
				g.FillRectangle(s, draw_area.X + 3, draw_area.Y + 3, draw_area.Width, draw_area.Height);
				s.Dispose();
			}
			g.DrawImage(the_image, draw_area);
			// The border is inset by one pixel so its right and bottom edges stay inside
			// draw_area.
			if (do_border)
				g.DrawRectangle(Pens.Black, draw_area.X, draw_area.Y, draw_area.Width - 1, draw_area.Height - 1);
		}
	}

	public class DrawMat : DrawItem
	{
		GraphicsPath the_path;
		Color the_color;
		bool draw_fill;
		bool fade_draw;
		bool draw_edge;

		public DrawMat(GraphicsPath the_path, Color the_color, bool draw_fill, bool fade_draw, bool draw_edge)
		{
			this.the_path = the_path;
			this.the_color = the_color;
			this.draw_fill = draw_fill;
			this.fade_draw = fade_draw;
			this.draw_edge = draw_edge;
		}

		public override void Draw(Graphics g)
		{
			// A path with zero width or height is not filled, and then gets an outline only when
			// draw_edge is set.
			RectangleF r = the_path.GetBounds();
			if (draw_fill && r.Width > 0 && r.Height > 0)
			{
				Brush b;
				// The vertical gradient runs from the lighter color at the top to the full color
				// at the bottom, over a rectangle one pixel taller at each end so the path's first
				// and last rows fall inside the gradient rather than where the brush wraps.
				if (fade_draw)
					b = new LinearGradientBrush(new RectangleF(r.X, r.Y - 1, r.Width, r.Height + 2), Lighter(the_color), the_color, LinearGradientMode.Vertical);
				else
					b = new SolidBrush(the_color);
				g.FillPath(b, the_path);
				b.Dispose();
			}
			// A mat that isn't filled gets its outline whatever draw_edge says.
			if (draw_edge || !draw_fill)
			{
				Pen p = new Pen(the_color);
				g.DrawPath(p, the_path);
				p.Dispose();
			}
		}
	}

	public class DrawLine : DrawItem
	{
		Color the_color;
		bool fade_draw;
		Point draw_a;
		Point draw_b;
		float line_size;
		LineCap cap_a;
		LineCap cap_b;

		public DrawLine(Color the_color, bool fade_draw, Point draw_a, Point draw_b, float line_size)
			: this(the_color, fade_draw, draw_a, draw_b, line_size, LineCap.Flat, LineCap.Flat)
		{
		}

		public DrawLine(Color the_color, bool fade_draw, Point draw_a, Point draw_b, float line_size, LineCap cap_a, LineCap cap_b)
		{
			this.the_color = the_color;
			this.fade_draw = fade_draw;
			this.draw_a = draw_a;
			this.draw_b = draw_b;
			this.line_size = line_size;
			this.cap_a = cap_a;
			this.cap_b = cap_b;
		}

		public override void Draw(Graphics g)
		{
			// A gradient needs two distinct points, so a zero-length line falls back to a solid
			// pen; the gradient fades from the full color at draw_a to the lighter one at draw_b.
			Pen p;
			// a size of zero draws the thinnest line
			if (fade_draw && draw_a != draw_b)
				p = new Pen(new LinearGradientBrush(draw_a, draw_b, the_color, Lighter(the_color)), line_size);
			else
				p = new Pen(the_color, line_size);
			p.StartCap = cap_a;
			p.EndCap = cap_b;
			g.DrawLine(p, draw_a, draw_b);
			p.Dispose();
		}
	}

	public class DrawHighlight : DrawItem
	{
		GraphicsPath the_path;
		Color the_color;

		public DrawHighlight(GraphicsPath the_path, Color the_color)
		{
			this.the_path = the_path;
			this.the_color = the_color;
		}

		public override void Draw(Graphics g)
		{
			// The fill replaces the color's own alpha with 96 (about 38 percent), and then the
			// outline is drawn in the full color.
			Brush b = new SolidBrush(Color.FromArgb(96, the_color));
			g.FillPath(b, the_path);
			b.Dispose();
			Pen p = new Pen(the_color);
			g.DrawPath(p, the_path);
			p.Dispose();
		}
	}
}
