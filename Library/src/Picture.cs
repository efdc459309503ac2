using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Library
{
	// Bitmaps to and from files and text without holding the file open: a loaded bitmap is a copy in
	// memory, so the file may be deleted or written over while the bitmap is still drawn.
	public class Picture
	{
		public static Bitmap FromByte(byte[] data)
		{
			using (MemoryStream m = new MemoryStream(data))
			using (Image i = Image.FromStream(m))
			{
				return new Bitmap(i);
			}
		}

		public static Bitmap SafeLoad(string fname)
		{
			return FromByte(File.ReadAllBytes(fname));
		}

		public static void SafeSave(Image image, string fname, ImageFormat format)
		{
			using (MemoryStream m = new MemoryStream())
			{
				using (Bitmap b = new Bitmap(image)) b.Save(m, format);
				File.WriteAllBytes(fname, m.ToArray());
			}
		}

		public static Bitmap FromBase64(string text)
		{
			return FromByte(Convert.FromBase64String(text));
		}

		public static string ToBase64(Image image)
		{
			return ToBase64(image, ImageFormat.Png);
		}

		public static string ToBase64(Image image, ImageFormat format)
		{
			using (MemoryStream m = new MemoryStream())
			{
				using (Bitmap b = new Bitmap(image)) b.Save(m, format);
				return Convert.ToBase64String(m.ToArray());
			}
		}
	}
}
