/*
 * Draws a bitmap taken from Parent.Parent.Pool inside the frame's area, either tiled or scaled to
 * fit, with an optional drop shadow and fade-in. FileOut and FileIn write and read the same field
 * order after the base frame data, and Import copies the fields from another image frame. The
 * frame holds only a pool index, and ImageOn, ImageOff, DoCut, DoPaste and DoUpdate pass that
 * index to the pool or replace it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Library
{
	public class PreFrameImage : PreFrame
	{
		//	Image
		public int ImageMode;	//	0 - None
								//	1 - Wallpaper
								//	2 - Stretched

		public long ImageIndex;

		public bool Shadow;

		public int Animate;		//	0 - No Animate
								//	1 - Fade In

		public int Opacity;		//	0 ~ 255

		public PreFrameImage()
		{
			ImageMode = 0;
			ImageIndex = 0;

			Shadow = false;

			Animate = 0;

			Opacity = 255;
		}

		//	Public Override Ones
		public override string Type
		{
			get
			{
				return "Image";
			}
		}

		/// <summary>
		/// Written as the first byte after the base data. FileIn rejects anything higher, and
		/// version 0 data has no opacity field.
		/// </summary>
		public int Version
		{
			get
			{
				//	If changed, make sure you apply ConvertPresent's
				return 1;
			}
		}

		public override void FileOut(FileStream f)
		{
			base.FileOut(f);

			//	Version
			ByteStream.PutByte(f, (byte)Version);

			//	Image Mode
			ByteStream.PutByte(f, (byte)ImageMode);

			ByteStream.PutInt64(f, ImageIndex);

			// Shadow is stored as 255 or 0, and FileIn reads any nonzero byte as true.
			if (Shadow) {
				ByteStream.PutByte(f, (byte)255);
			} else {
				ByteStream.PutByte(f, (byte)0);
			}

			//	Animate
			ByteStream.PutByte(f, (byte)Animate);

			//	Opacity
			ByteStream.PutInt16(f, (short)Opacity);
		}

		public override void FileIn(FileStream f)
		{
			base.FileIn(f);

			//	Version
			int T = ByteStream.GetByte(f);
			if (T > Version) {
				throw new Exception("Library.PreFrameImage.FileIn - Updated version required");
			}

			//	Image Mode
			ImageMode = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));

			ImageIndex = ByteStream.GetInt64(f);

			if (ByteStream.GetByte(f) == 0) {
				Shadow = false;

			} else {
				Shadow = true;

			}

			//	Animate
			Animate = Math.Min(1, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	Opacity
			if (T > 0) {
				// Only version 1 or later data carries opacity, so older data keeps the
				// constructor's 255. The remainder wraps the value, so a stored 300 reads as 44.
				Opacity = ByteStream.GetInt16(f) % 256;
			}
		}

		//	Public New Ones
		public override void Import(object data)
		{
			base.Import(data);

			// The cast throws InvalidCastException when data is not a PreFrameImage.
			PreFrameImage D = (PreFrameImage)data;

			ImageMode = D.ImageMode;

			ImageIndex = D.ImageIndex;

			Shadow = D.Shadow;

			Animate = D.Animate;

			Opacity = D.Opacity;
		}

		/// <summary>
		/// Returns false while a fade step is still running and true once it has finished or there
		/// is no animation, so callers can tell when the frame is complete.
		/// </summary>
		public override bool Paint(Graphics g, Size p_size, int step)
		{
			bool F = true;

			if (ImageMode > 0) {
				// my_area is kept in thousandths of the page size. For example, X = 250 on an
				// 800-pixel-wide page gives 200.
				int x = my_area.X * p_size.Width / 1000;
				int y = my_area.Y * p_size.Height / 1000;
				int w = my_area.Width * p_size.Width / 1000;
				int h = my_area.Height * p_size.Height / 1000;

				int Opa = Opacity;
				float Fa = 1F * Opa / 255F;
				if (step > 0) {
					switch (Animate) {
						case 1:
							if (step < 8) {
								// Fades over steps 1 to 7. With Opacity 255 at step 4, Opa is 127
								// and Fa is about 0.5; from step 8 on, the full opacity is used.
								Opa = Opacity * step / 8;
								Fa = 1F * Opa / 255F;

								F = false;
							}
							break;
					}
				}

				// The shadow alpha is one eighth of the current opacity. The three offset fills
				// overlap, so the shadow darkens toward its middle.
				Color c2 = Color.FromArgb(Opa / 8, 0, 0, 0);
				SolidBrush sdw = new SolidBrush(c2);

				ColorMatrix cm = new ColorMatrix();
				cm.Matrix00 = 1.0F;
				cm.Matrix11 = 1.0F;
				cm.Matrix22 = 1.0F;
				// Matrix33 scales the alpha channel, and this is how the fade and Opacity reach
				// the bitmap.
				cm.Matrix33 = Fa;
				cm.Matrix44 = 1.0F;

				ImageAttributes attr = new ImageAttributes();
				attr.SetColorMatrix(cm,
					ColorMatrixFlag.Default,
					ColorAdjustType.Bitmap);

				Bitmap bmp0 = Parent.Parent.Pool.ItemGet(ImageIndex);

				//	Make
				Bitmap bmp1 = null;
				switch (ImageMode) {
					// Wallpaper mode tiles from the top-left corner along each row. It starts a
					// new row once x1 passes w and stops when y1 passes h.
					case 1:
						//	Initial Data
						bmp1 = new Bitmap(w, h);
						Graphics g1 = Graphics.FromImage(bmp1);

						int x1 = 0;
						int y1 = 0;

						//	Plapping
						bool F1 = false;
						do {
							//	Image
							g1.DrawImage(bmp0, x1, y1);

							x1 += bmp0.Size.Width;
							if (x1 > w) {
								x1 = 0;
								y1 += bmp0.Size.Height;

								if (y1 > h) {
									F1 = true;
								}
							}

						} while (!F1);

						g1.Dispose();
						break;

					case 2:
						//	Initial Data
						float my_fhw = (float)w / (float)h;
						// Keeps the aspect ratio. For an area of 400x200 (ratio 2) and an image of
						// 300x100 (ratio 3), the wider image gets nw = 400 and nh = 133.
						float my_fic = bmp0.Size.Width / (float)bmp0.Size.Height;

						int nw, nh;
						if (my_fic > my_fhw) {
							nw = w;
							nh = (int)(w / my_fic);
						} else {
							nw = (int)(h * my_fic);
							nh = h;
						}

						bmp1 = new Bitmap(nw, nh);
						Graphics g2 = Graphics.FromImage(bmp1);
						g2.DrawImage(bmp0, new Rectangle(0, 0, nw, nh));
						g2.Dispose();
						break;
				}

				// Centres the result in the area. In the example above, the top edge lands (200 -
				// 133) >> 1 = 33 pixels down.
				Rectangle r = new Rectangle(x + ((w - bmp1.Width) >> 1), y + ((h - bmp1.Height) >> 1),
					bmp1.Width, bmp1.Height);
				// The shadow offset is 3% of the shorter side, so a 400x133 image gets 3 pixels.
				int my_delta = (int)(Math.Min(r.Width, r.Height) * 0.03F);

				if (Shadow) {
					g.FillRectangle(sdw, r.X + my_delta, r.Y + my_delta, r.Width, r.Height);
					g.FillRectangle(sdw, r.X + my_delta + 1, r.Y + my_delta + 1, r.Width, r.Height);
					g.FillRectangle(sdw, r.X + my_delta + 2, r.Y + my_delta + 2, r.Width, r.Height);
				}

				g.DrawImage(bmp1, r, 0, 0, r.Width, r.Height, GraphicsUnit.Pixel, attr);

				// Only the scratch bitmap made here is disposed; bmp0 from the pool is left as it
				// is.
				bmp1.Dispose();
				sdw.Dispose();
				attr.Dispose();
			}

			return F;
		}

		public override void DoCut()
		{
			if (ImageMode > 0) {
				Parent.Parent.Pool.ItemOut(ImageIndex);
			}
		}

		public override void DoPaste()
		{
			if (ImageMode > 0) {
				Parent.Parent.Pool.ItemCopy(ImageIndex);
			}
		}

		/// <summary>
		/// Replaces the stored index when the pool entry moves from index_from to index_to.
		/// </summary>
		public override void DoUpdate(long index_from, long index_to)
		{
			if (ImageMode > 0 &&
				ImageIndex == index_from) {
				ImageIndex = index_to;
			}
		}

		//	Public
		public void ImageOn(int mode, Bitmap b)
		{
			// Releases any earlier image first, so the old pool entry is handed to ItemOut before
			// the new one is added.
			ImageOff();

			ImageMode = mode;

			ImageIndex = Parent.Parent.Pool.ItemIn(b);
		}

		public void ImageOff()
		{
			// Touches the pool only while an image is set, so a second call does nothing.
			if (ImageMode > 0) {
				ImageMode = 0;

				Parent.Parent.Pool.ItemOut(ImageIndex);
				ImageIndex = 0;
			}
		}
	}
}
