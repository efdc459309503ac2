/*
 * Converts drawing values to comma-separated invariant text and back. Each parser treats null or
 * blank text as the empty value and otherwise needs exactly the expected number of parts, throwing
 * FormatException on a wrong count or a bad number.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace Library
{
	// Drawing values as XML attribute text and back: points, sizes and rectangles as "x,y" and
	// "x,y,w,h", colors as "R,G,B" or "A,R,G,B" (a known color name is read too), font styles by name.
	// An empty text gives the empty value.
	public class MyDrawing
	{
		private static readonly IFormatProvider inv = CultureInfo.InvariantCulture;

		private static string Join(params float[] v)
		{
			string[] s = new string[v.Length];
			for (int i = 0; i < v.Length; i++) s[i] = v[i].ToString("R", inv);
			return String.Join(",", s);
		}

		/// <summary>
		/// Parts are read as floats, so "10.5,3" is accepted even where integers are built later.
		/// </summary>
		private static float[] Split(string t, int n)
		{
			string[] s = t.Split(',');
			if (s.Length != n) throw new FormatException("MyDrawing - Invalid value \"" + t + "\"");
			float[] v = new float[n];
			for (int i = 0; i < n; i++) v[i] = float.Parse(s[i].Trim(), NumberStyles.Float, inv);
			return v;
		}

		public static string ToString(Point p) { return Join(p.X, p.Y); }
		public static string ToString(PointF p) { return Join(p.X, p.Y); }
		public static string ToString(Size s) { return Join(s.Width, s.Height); }
		public static string ToString(Rectangle r) { return Join(r.X, r.Y, r.Width, r.Height); }
		public static string ToString(FontStyle f) { return f.ToString(); }

		public static string ToString(Color c)
		{
			if (c.IsEmpty) return String.Empty;
			if (c.A == 255) return Join(c.R, c.G, c.B);
			return Join(c.A, c.R, c.G, c.B);
		}

		public static PointF ToPointF(string t)
		{
			if (t == null || t.Trim().Length == 0) return PointF.Empty;
			float[] v = Split(t, 2);
			return new PointF(v[0], v[1]);
		}

		public static Point ToPoint(string t)
		{
			PointF p = ToPointF(t);
			// Coordinates round to the nearest integer; ToSize goes through here, so "10.6,3"
			// gives a size of 11 by 3.
			return new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
		}

		public static Size ToSize(string t)
		{
			Point p = ToPoint(t);
			return new Size(p.X, p.Y);
		}

		public static Rectangle ToRectangle(string t)
		{
			if (t == null || t.Trim().Length == 0) return Rectangle.Empty;
			float[] v = Split(t, 4);
			// Casting truncates toward zero here, so "10.6,0,5,5" gives X = 10.
			return new Rectangle((int)v[0], (int)v[1], (int)v[2], (int)v[3]);
		}

		public static FontStyle ToFontStyle(string t)
		{
			if (t == null || t.Trim().Length == 0) return FontStyle.Regular;
			// Enum.Parse ignores case and reads a comma-joined flag list such as "Bold, Italic",
			// the form FontStyle.ToString writes.
			return (FontStyle)Enum.Parse(typeof(FontStyle), t, true);
		}

		public static Color ToColor(string t)
		{
			if (t == null || t.Trim().Length == 0) return Color.Empty;
			t = t.Trim();
			if (t.IndexOf(',') == -1)
			{
				Color n = Color.FromName(t);
				if (!n.IsKnownColor) throw new FormatException("MyDrawing - Invalid color \"" + t + "\"");
				return n;
			}
			// Four parts are read as alpha, red, green, blue; any other count is checked against
			// three, so "1,2" or five parts throw. Components outside 0 to 255 make FromArgb throw
			// ArgumentException.
			float[] v = Split(t, t.Split(',').Length == 4 ? 4 : 3);
			if (v.Length == 4) return Color.FromArgb((int)v[0], (int)v[1], (int)v[2], (int)v[3]);
			return Color.FromArgb((int)v[0], (int)v[1], (int)v[2]);
		}
	}
}
