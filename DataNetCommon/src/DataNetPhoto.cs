/*
 * Renders a stored photo into a new bitmap, either of a given size or of the standard 120 by 150
 * scaled by a factor, keeping the picture's aspect ratio and centering it. When the bytes are
 * missing or can't be read as an image, it paints a WhiteSmoke background with a gray border and
 * an optional centered gray text instead. The caller owns the returned bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace DataNetCommon
{
	// A person's photo at its standard size: the stored picture scaled to fit, or a blank frame with a text.
	public class DataNetPhoto
	{
		public static int Width { get { return 120; } }
		public static int Height { get { return 150; } }

		public static Bitmap MakeBitmap(byte[] data, string blank, float scale)
		{
			// Each side is truncated and kept at least 1: a scale of 0.5 gives 60 by 75, and a
			// scale of 0.001 gives 1 by 1.
			return MakeBitmap(data, blank, new Size(Math.Max(1, (int)(Width * scale)), Math.Max(1, (int)(Height * scale))));
		}

		public static Bitmap MakeBitmap(byte[] data, string blank, Size size)
		{
			Bitmap b = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
			Graphics g = Graphics.FromImage(b);
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			Image photo = null;
			if (data != null && data.Length > 0)
			{
				try { photo = Image.FromStream(new MemoryStream(data)); }
				catch { photo = null; }
			}
			if (photo != null)
			{
				// The smaller ratio makes the whole picture fit: a 400 by 300 photo in 120 by 150
				// gives min(0.3, 0.5) = 0.3, so it is drawn 120 by 90 at (0, 30).
				float s = Math.Min((float)b.Width / photo.Width, (float)b.Height / photo.Height);
				int w = (int)(photo.Width * s), h = (int)(photo.Height * s);
				g.DrawImage(photo, (b.Width - w) / 2, (b.Height - h) / 2, w, h);
				photo.Dispose();
			}
			else
			{
				g.Clear(Color.WhiteSmoke);
				g.DrawRectangle(Pens.Gray, 0, 0, b.Width - 1, b.Height - 1);
				if (blank != null && blank.Length > 0)
				{
					Font f = new Font(FontFamily.GenericSansSerif, Math.Max(6f, b.Height / 12f), GraphicsUnit.Pixel);
					StringFormat sf = new StringFormat();
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					g.DrawString(blank, f, Brushes.Gray, new RectangleF(0, 0, b.Width, b.Height), sf);
					f.Dispose();
				}
			}
			g.Dispose();
			return b;
		}
	}
}
