/*
 * Draws a filled rectangle or ellipse over the frame's area in TheColor, with an optional bevelled
 * edge, drop shadow, and fade or grow animation. FileOut and FileIn write and read the same field
 * order after the base frame data, and Import copies from another mat frame. Paint scales the area
 * from thousandths to pixels, applies the animation step, and then paints shadow, edge and fill in
 * that order.
 */
using System;
using System.IO;
using System.Drawing;

namespace Library
{
	public class PreFrameMat : PreFrame
	{
		//	Mat
		public int Shape;		//	0 - None
								//	1 - Rectangle
								//	2 - Ellipse

		public Color TheColor;

		public bool Edge;
		public bool Shadow;

		public int Animate;		//	0 - No Animate
								//	1 - Expand
								//	2 - Grow

		public int Opacity;		//	0 ~ 255

		public PreFrameMat()
		{
			Shape = 0;

			TheColor = Color.Black;

			Edge = false;
			Shadow = false;

			Animate = 0;

			Opacity = 255;
		}

		//	Public Override Ones
		public override string Type
		{
			get
			{
				return "Mat";
			}
		}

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

			//	Shape
			ByteStream.PutByte(f, (byte)Shape);

			//	Color
			ByteStream.PutInt32(f, TheColor.ToArgb());

			//	Edge
			if (Edge) {
				// Edge and Shadow are each stored as 255 or 0; FileIn reads any nonzero byte as
				// true.
				ByteStream.PutByte(f, (byte)255);
			} else {
				ByteStream.PutByte(f, (byte)0);
			}

			//	Shadow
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
				throw new Exception("Library.PreFrameMat.FileIn - Updated version required");
			}

			//	Shape
			Shape = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	Color
			TheColor = Color.FromArgb(ByteStream.GetInt32(f));

			//	Edge
			if (ByteStream.GetByte(f) == 0) {
				Edge = false;

			} else {
				Edge = true;

			}

			//	Shadow
			if (ByteStream.GetByte(f) == 0) {
				Shadow = false;

			} else {
				Shadow = true;

			}

			//	Animate
			Animate = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	Opacity
			if (T > 0) {
				// Only version 1 or later data has opacity, so older data keeps 255.
				Opacity = ByteStream.GetInt16(f) % 256;
			}
		}

		//	Public New Ones
		public override void Import(object data)
		{
			base.Import(data);

			PreFrameMat D = (PreFrameMat)data;

			Shape = D.Shape;

			TheColor = D.TheColor;

			Edge = D.Edge;
			Shadow = D.Shadow;

			Animate = D.Animate;

			Opacity = D.Opacity;
		}

		/// <summary>
		/// Returns false while an animation step is in progress and true otherwise.
		/// </summary>
		public override bool Paint(Graphics g, Size p_size, int step)
		{
			bool F = true;

			if (Shape > 0) {
				int X = my_area.X * p_size.Width / 1000;
				int Y = my_area.Y * p_size.Height / 1000;
				int W = my_area.Width * p_size.Width / 1000;
				int H = my_area.Height * p_size.Height / 1000;

				int T = Opacity;

				if (step > 0) {
					switch (Animate) {
						case 1:
							// Fades over steps 1 to 7.
							if (step < 8) {
								T = Opacity * step / 8;

								F = false;
							}
							break;

						case 2:
							// Grow runs over steps 1 to 8 and scales the size about the centre by
							// table f, overshooting to 1.05. For W = 400 at step 2, W becomes 80
							// and X moves so the shape stays centred.
							if (step < 9) {
								double[] f = new double[]{ 0.1, 0.2, 0.4, 0.7, 0.9, 1, 1.05, 0.98 };

								int cx = X + (W >> 1);
								int cy = Y + (H >> 1);
								W = (int)(W * f[step - 1]);
								H = (int)(H * f[step - 1]);
								X = cx - (W >> 1);
								Y = cy - (H >> 1);

								F = false;
							}
							break;
					}
				}

				Color c1 = Color.FromArgb(T,
					(int)(TheColor.R),
					(int)(TheColor.G),
					(int)(TheColor.B));
				Color c2 = Color.FromArgb(T / 8, 0, 0, 0);
				// The highlight is 25% brighter, capped at 255. For example, R = 220 gives 275,
				// which is capped to 255.
				Color c3 = Color.FromArgb(T,
					(int)Math.Min(255, (int)(TheColor.R * 125 / 100)),
					(int)Math.Min(255, (int)(TheColor.G * 125 / 100)),
					(int)Math.Min(255, (int)(TheColor.B * 125 / 100)));
				// The dark edge uses half of each channel.
				Color c4 = Color.FromArgb(T,
					(int)(TheColor.R * 50 / 100),
					(int)(TheColor.G * 50 / 100),
					(int)(TheColor.B * 50 / 100));
				SolidBrush	sb = new SolidBrush(c1);
				SolidBrush	sc = new SolidBrush(c2);
				Pen			p1 = new Pen(c3, 2);
				Pen			p2 = new Pen(c4, 2);

				// The shadow offset is 5% of the shorter side, so a 200x100 shape gets 5 pixels.
				int d = (int)(Math.Min(W, H) * 0.05F);

				// The fill is painted last, so it covers the inner halves of both edge outlines.
				// This leaves a light rim on the top-left and a dark rim on the bottom-right.
				switch (Shape) {
					case 1:
						if (Shadow) {
							g.FillRectangle(sc, X + d, Y + d, W, H);
							g.FillRectangle(sc, X + d + 1, Y + d + 1, W, H);
							g.FillRectangle(sc, X + d + 2, Y + d + 2, W, H);
						}
						if (Edge) {
							g.DrawRectangle(p1, X - 1, Y - 1, W, H);
							g.DrawRectangle(p2, X + 1, Y + 1, W, H);
						}
						g.FillRectangle(sb, X, Y, W, H);
						break;

					case 2:
						if (Shadow) {
							g.FillEllipse(sc, X + d, Y + d, W, H);
							g.FillEllipse(sc, X + d + 1, Y + d + 1, W, H);
							g.FillEllipse(sc, X + d + 2, Y + d + 2, W, H);
						}
						if (Edge) {
							g.DrawEllipse(p1, X - 1, Y - 1, W, H);
							g.DrawEllipse(p2, X + 1, Y + 1, W, H);
						}
						g.FillEllipse(sb, X, Y, W, H);
						break;
				}

				sb.Dispose();
				sc.Dispose();
				p1.Dispose();
				p2.Dispose();
			}

			return F;
		}
	}
}
