using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Library
{
	// Pixel-level helpers for bitmaps: the pixels as 32-bit ARGB values, checksums of an image's
	// content, and tests on its pixels.
	public class Imaging
	{
		// the pixels row by row, each as 0xAARRGGBB
		public static int[] GetPixels(Bitmap b)
		{
			int w = b.Width, h = b.Height;
			int[] p = new int[w * h];
			BitmapData d = b.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < h; y++)
					Marshal.Copy(new IntPtr(d.Scan0.ToInt64() + (long)y * d.Stride), p, y * w, w);
			}
			finally
			{
				b.UnlockBits(d);
			}
			return p;
		}

		private static byte[] Content(Bitmap b)
		{
			int[] p = GetPixels(b);
			byte[] data = new byte[8 + p.Length * 4];
			int dpos = 0;
			ByteStream.PutInt32(data, ref dpos, b.Width);
			ByteStream.PutInt32(data, ref dpos, b.Height);
			Buffer.BlockCopy(p, 0, data, 8, p.Length * 4);
			return data;
		}

		public static long CRC32(Bitmap b)
		{
			byte[] data = Content(b);
			CRC32 crc = new CRC32();
			crc.Start();
			crc.DoData(data, data.Length);
			crc.Stop();
			return crc.CRC;
		}

		public static byte[] MD5Hash(Bitmap b)
		{
			using (MD5 md5 = MD5.Create())
			{
				return md5.ComputeHash(Content(b));
			}
		}

		// true when some pixel is not fully opaque
		public static bool HasMask(Bitmap b)
		{
			if (!Image.IsAlphaPixelFormat(b.PixelFormat)) return false;
			foreach (int c in GetPixels(b))
			{
				if (((c >> 24) & 0xFF) != 0xFF) return true;
			}
			return false;
		}

		// true when every pixel is black or white
		public static bool IsMonochrome(Bitmap b)
		{
			foreach (int c in GetPixels(b))
			{
				int rgb = c & 0xFFFFFF;
				if (rgb != 0 && rgb != 0xFFFFFF) return false;
			}
			return true;
		}
	}
}
