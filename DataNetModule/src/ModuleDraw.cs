/*
 * Collects the drawing commands for one page into a DrawEngine and keeps a list of clickable link
 * areas. Callers pass layout in unscaled units. Each Put method runs its points, rectangles or
 * paths through the private Scale helpers, multiplying them by the one factor fixed at
 * construction, and adds one draw object to the engine. PutLink also records a MyLink whose area
 * GetArea measures in unscaled units. Reset starts a new page: it resizes the engine and clears
 * the links, while fonts, colors and scale stay as given to the constructor.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

using Library;

namespace DataNetModule
{
	/// <summary>
	/// One clickable region, pairing its area with the hint and command strings given by the
	/// caller.
	/// </summary>
	public class MyLink
	{
		/// <summary>
		/// When added by PutLink, this is in the caller's unscaled units, not multiplied by the
		/// scale.
		/// </summary>
		public Rectangle Area;
		public String Hint;
		public String Command;
		//
		public MyLink()
		{ Area = Rectangle.Empty; Hint = String.Empty; Command = String.Empty; }
		public MyLink(Rectangle Area, String Hint, String Command)
		{ this.Area = Area; this.Hint = Hint; this.Command = Command; }
	}
	//
	public class ModuleDraw
	{
		string font_head;
		string font_text;
		string font_link;
		//
		Color color_head;
		Color color_text;
		Color color_link;
		Color color_mat;
		Color color_line;
		//
		float the_scale;
		/// <summary>
		/// Page size in unscaled units; the engine itself works at this size times the_scale.
		/// </summary>
		Size the_size;
		//
		protected DrawEngine the_draw;
		/// <summary>
		/// MyLink entries in the order they were added; only Reset clears them.
		/// </summary>
		protected ArrayList list_link;
		//
		public ModuleDraw(
			string font_head,
			string font_text,
			string font_link,
			//
			Color color_head,
			Color color_text,
			Color color_link,
			Color color_mat,
			Color color_line,
			//
			float the_scale,
			Size the_size)
		{
			this.font_head = font_head;
			this.font_text = font_text;
			this.font_link = font_link;
			//
			this.color_head = color_head;
			this.color_text = color_text;
			this.color_link = color_link;
			this.color_mat = color_mat;
			this.color_line = color_line;
			//
			this.the_scale = the_scale;
			this.the_size = the_size;
			//
			the_draw = new DrawEngine(ScaleSize(the_size));
			list_link = new ArrayList();
		}
		//
		public string FontHead { get { return font_head; } }
		public string FontText { get { return font_text; } }
		public string FontLink { get { return font_link; } }
		//
		public Color ColorHead { get { return color_head; } }
		public Color ColorText { get { return color_text; } }
		public Color ColorLink { get { return color_link; } }
		public Color ColorMat { get { return color_mat; } }
		public Color ColorLine { get { return color_line; } }
		//
		public float TheScale { get { return the_scale; } }
		public Size TheSize { get { return the_size; } }
		//
		public void Reset(Size the_size)
		{
			this.the_size = the_size;
			// The engine is reset to the scaled size, as in the constructor, and the old links are
			// dropped so areas from the previous page do not remain.
			the_draw.Reset(ScaleSize(the_size));
			list_link.Clear();
		}
		//
		public void PutImage(Bitmap the_image, bool do_shadow, bool do_border, Rectangle draw_area)
		{ the_draw.Add(new DrawImage(the_image, do_shadow, do_border, ScaleRectangle(draw_area))); }
		//
		public void PutHead(string the_string, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, int font_size, FontStyle font_style)
		{
			bool use_gdi = true;
			// Headings pass true for this DrawText flag, while text and links pass false; the font
			// size is scaled, e.g. 12 at scale 1.5 becomes 18.
			the_draw.Add(new DrawText(the_string, color_head, use_gdi, ScalePoint(draw_pos), x_align, y_align, font_head, the_scale * font_size, font_style));
		}
		public void PutText(string the_string, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, int font_size, FontStyle font_style)
		{ PutText(the_string, draw_pos, x_align, y_align, font_size, font_style, false); }
		public void PutText(string the_string, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, int font_size, FontStyle font_style, bool disable)
		{
			Color color_use = color_text;
			// Disabled text keeps the text color's RGB but with alpha 128, about half opacity.
			if (disable) { color_use = Color.FromArgb(128, color_text); }
			bool use_gdi = false;
			the_draw.Add(new DrawText(the_string, color_use, use_gdi, ScalePoint(draw_pos), x_align, y_align, font_text, the_scale * font_size, font_style));
		}
		public void PutLink(string the_string, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, int font_size, string the_hint, string the_command)
		{
			bool use_gdi = false;
			FontStyle font_style = FontStyle.Underline;
			the_draw.Add(new DrawText(the_string, color_link, use_gdi, ScalePoint(draw_pos), x_align, y_align, font_link, the_scale * font_size, font_style));
			// The link area comes from GetArea with the unscaled font size and position, so stored
			// link areas are in caller units while the drawn text is scaled.
			LinkAdd(GetArea(the_string, font_link, font_size, font_style, draw_pos, x_align, y_align), the_hint, the_command);
		}
		//
		public void PutMat(DrawMatShape the_shape, Rectangle draw_area)
		{ PutMat(the_shape, draw_area, 1.0f); }
		public void PutMat(DrawMatShape the_shape, Rectangle draw_area, float gamma)
		{
			GraphicsPath the_path = null;
			//
			switch (the_shape)
			{
				case DrawMatShape.Rectangle:
					the_path = AutoShape.Rectangle(draw_area);
					break;
				case DrawMatShape.Ellipse:
					the_path = AutoShape.Ellipse(draw_area);
					break;
				case DrawMatShape.Rounded:
					// The corner radius is 7.5% of the shorter side, truncated and kept within
					// 1..5: a 40x100 area gives 3, 200x100 gives 7.5 and then 5, and 10x10 gives 0
					// and then 1.
					int radius = Math.Min(5, Math.Max(1, (int)(Math.Min(draw_area.Width, draw_area.Height) * 0.075f)));
					the_path = AutoShape.RectangleRounded(draw_area, radius);
					break;
				default:
					// Other shape values yield an empty path, so a mat is still added but covers
					// nothing.
					the_path = new GraphicsPath();
					break;
			}
			//
			PutMat(the_path, gamma);
		}
		public void PutMat(GraphicsPath the_path)
		{ PutMat(the_path, 1.0f); }
		public void PutMat(GraphicsPath the_path, float gamma)
		{
			// Gamma multiplies each RGB channel of the mat color, and the result is opaque because
			// this FromArgb overload sets alpha to 255; e.g. R=200 with gamma 0.5 becomes 100.
			Color color_mat_new = Color.FromArgb((int)(color_mat.R * gamma), (int)(color_mat.G * gamma), (int)(color_mat.B * gamma));
			bool draw_fill = true;
			bool fade_draw = true;
			//
			Matrix the_matrix = new Matrix();
			the_matrix.Scale(the_scale, the_scale);
			// The path is scaled in place, so the caller's GraphicsPath is changed and then handed
			// to the engine.
			the_path.Transform(the_matrix);
			the_matrix.Dispose();
			the_draw.Add(new DrawMat(the_path, color_mat_new, draw_fill, fade_draw, false));
		}
		//
		public void PutLine(Point draw_a, Point draw_b, int line_size)
		{ PutLine(draw_a, draw_b, line_size, LineCap.Flat, LineCap.Flat); }
		public void PutLine(Point draw_a, Point draw_b, int line_size, LineCap cap_a, LineCap cap_b)
		{ PutLine(draw_a, draw_b, line_size, cap_a, cap_b, 1.0f); }
		public void PutLine(Point draw_a, Point draw_b, int line_size, LineCap cap_a, LineCap cap_b, float gamma)
		{
			// Applies the same gamma rule as PutMat to the line color; the line width is scaled
			// too.
			Color color_line_new = Color.FromArgb((int)(color_line.R * gamma), (int)(color_line.G * gamma), (int)(color_line.B * gamma));
			bool fade_draw = true;
			the_draw.Add(new DrawLine(color_line_new, fade_draw, ScalePoint(draw_a), ScalePoint(draw_b), the_scale * line_size, cap_a, cap_b));
		}
		//
		public void PutBorder(Point draw_a, Point draw_b)
		{ PutBorder(draw_a, draw_b, false); }
		public void PutBorder(Point draw_a, Point draw_b, bool disable)
		{
			Color color_use = color_text;
			if (disable) { color_use = Color.FromArgb(128, color_text); }
			bool fade_draw = false;
			int visible_offset = 0;
			// Border lines use the text color, with alpha halved when disabled, and are not faded;
			// the last argument is zero whatever the scale.
			the_draw.Add(new DrawLine(color_use, fade_draw, ScalePoint(draw_a), ScalePoint(draw_b), the_scale * visible_offset));
		}
		//
		public void PutHighlight(Rectangle draw_area, Color color_highlight)
		{
			// Unlike PutMat, the rectangle is scaled before the path is built, and the 3.0 corner
			// radius is not scaled.
			GraphicsPath the_path = AutoShape.RectangleRounded(ScaleRectangle(draw_area), 3.0f);
			the_draw.Add(new DrawHighlight(the_path, color_highlight));
		}
		//
		public void LinkAdd(Rectangle link_area, string the_hint, string the_command)
		{ list_link.Add(new MyLink(link_area, the_hint, the_command)); }
		//
		public Rectangle GetArea(string the_string, string font_name, int font_size, FontStyle font_style, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align)
		{
			// Measures at the unscaled size, then moves the anchor back by the alignment: Center
			// on text 60 wide at X=100 gives a left edge of 70, and Right gives 40; Left and Top
			// leave the point as it is.
			Size the_text = GetSize(the_string, font_name, font_size, font_style);
			//
			switch (x_align)
			{
				case DrawTextXAlign.Center:
					draw_pos.X -= (the_text.Width / 2);
					break;
				case DrawTextXAlign.Right:
					draw_pos.X -= the_text.Width;
					break;
			}
			switch (y_align)
			{
				case DrawTextYAlign.Center:
					draw_pos.Y -= the_text.Height / 2;
					break;
				case DrawTextYAlign.Bottom:
					draw_pos.Y -= the_text.Height;
					break;
			}
			//
			Rectangle draw_area = new Rectangle(draw_pos.X, draw_pos.Y, the_text.Width, the_text.Height);
			//
			return draw_area;
		}
		public Size GetSize(string the_string, string font_name, int font_size, FontStyle font_style)
		{
			// The 1x1 bitmap only supplies a Graphics to measure with; nothing is drawn, and all
			// three objects are disposed before the method returns.
			Bitmap temp_image = new Bitmap(1, 1);
			Graphics temp_graph = Graphics.FromImage(temp_image);
			//
			Font temp_font = new Font(font_name, font_size, font_style, GraphicsUnit.Pixel);
			// The font size is in pixels, typographic formatting leaves out GDI+'s default
			// padding, and ToSize truncates the measured float size.
			Size the_size = temp_graph.MeasureString(the_string, temp_font, 0, StringFormat.GenericTypographic).ToSize();
			temp_font.Dispose();
			//
			temp_graph.Dispose();
			temp_image.Dispose();
			//
			return the_size;
		}
		//
		public string FixWidth(string the_string, string font_name, int font_size, FontStyle font_style, int the_width)
		{
			// Tries the whole string first and returns it unchanged if it fits. While it is too
			// wide, one trailing character is dropped and the shortened text plus "..." is
			// measured. If no prefix fits, the result is "...", and an empty input is returned as
			// is.
			string fix_string = the_string;
			while (the_string.Length > 0)
			{
				Size the_size = GetSize(fix_string, font_name, font_size, font_style);
				if (the_size.Width <= the_width) { break; }
				else
				{
					the_string = the_string.Substring(0, the_string.Length - 1);
					fix_string = the_string + "...";
				}
			}
			return fix_string;
		}
		//
		Size ScaleSize(Size t)
		{ return new Size((int)(the_scale * t.Width), (int)(the_scale * t.Height)); }
		/// <summary>
		/// Scaling truncates toward zero: scale 1.5 maps (3,5) to (4,7).
		/// </summary>
		Point ScalePoint(Point t)
		{ return new Point((int)(the_scale * t.X), (int)(the_scale * t.Y)); }
		Rectangle ScaleRectangle(Rectangle t)
		{ return new Rectangle((int)(the_scale * t.X), (int)(the_scale * t.Y), (int)(the_scale * t.Width), (int)(the_scale * t.Height)); }
	}
}
