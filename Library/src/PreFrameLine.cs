/*
 * Draws a straight line across the frame's area along one of eight compass directions. It has
 * optional round or arrow caps, a drop shadow, and expand, bend or grow animations. FileOut and
 * FileIn write and read the same field order after the base frame data, and Import copies from
 * another line frame. Paint computes endpoints A and B from Direction, may shorten or move them
 * for the current animation step, and then draws with a pen whose caps come from SetPenCaps.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Library
{
	public class PreFrameLine : PreFrame
	{
		//	Line
		public int Direction;	//	0 - None
								//	1 - Up
								//	2 - Up Right
								//	3 - Right
								//	4 - Down Right
								//	5 - Down
								//	6 - Down Left
								//	7 - Left
								//	8 - Up Left

		public int Width;		//	0 ~ 

		public Color TheColor;

		public int EndStart;	//	0 - No End
								//	1 - Round
								//	2 - Arrow

		public int EndStop;		//	0 - No End
								//	1 - Round
								//	2 - Arrow

		public bool Shadow;

		public int Animate;		//	0 - No Animate
								//	1 - Expand
								//	2 - Bend
								//	3 - Grow

		public int Opacity;		//	0 ~ 255

		public PreFrameLine()
		{
			Direction = 0;

			Width = 0;

			TheColor = Color.Black;

			EndStart = 0;
			EndStop = 0;

			Shadow = false;

			Animate = 0;

			Opacity = 255;
		}

		//	Public Override Ones
		public override string Type
		{
			get
			{
				return "Line";
			}
		}

		/// <summary>
		/// FileIn rejects any higher version, and version 0 data stops before the opacity field.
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

			//	Direction
			ByteStream.PutByte(f, (byte)Direction);

			//	Width
			ByteStream.PutByte(f, (byte)Width);

			//	Color
			ByteStream.PutInt32(f, TheColor.ToArgb());

			//	EndStart
			ByteStream.PutByte(f, (byte)EndStart);

			//	EndStop
			ByteStream.PutByte(f, (byte)EndStop);

			//	Shadow
			if (Shadow) {
				// Written as 255 or 0; FileIn reads any nonzero byte as true.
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
				throw new Exception("Library.PreFrameLine.FileIn - Updated version required");
			}

			//	Direction
			Direction = Math.Min(8, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	Width
			Width = ByteStream.GetByte(f);

			//	TheColor
			TheColor = Color.FromArgb(ByteStream.GetInt32(f));

			//	EndStart
			EndStart = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	EndStop
			EndStop = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	Shadow
			if (ByteStream.GetByte(f) == 0) {
				Shadow = false;

			} else {
				Shadow = true;

			}

			//	Animate
			Animate = Math.Min(3, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	Opacity
			if (T > 0) {
				// Older data keeps the default opacity of 255. Newer values wrap through % 256, so
				// 300 becomes 44.
				Opacity = ByteStream.GetInt16(f) % 256;
			}
		}

		//	Public New Ones
		public override void Import(object data)
		{
			base.Import(data);

			// The cast throws InvalidCastException when data is not a PreFrameLine.
			PreFrameLine D = (PreFrameLine)data;

			Direction = D.Direction;

			Width = D.Width;

			TheColor = D.TheColor;

			EndStart = D.EndStart;
			EndStop = D.EndStop;

			Shadow = D.Shadow;

			Animate = D.Animate;

			Opacity = D.Opacity;
		}

		/// <summary>
		/// Returns false while an animation step is still in progress and true otherwise.
		/// </summary>
		public override bool Paint(Graphics g, Size p_size, int step)
		{
			bool F = true;

			if (Direction > 0) {
				int px = my_area.X * p_size.Width / 1000;
				int py = my_area.Y * p_size.Height / 1000;
				int pw = my_area.Width * p_size.Width / 1000;
				int ph = my_area.Height * p_size.Height / 1000;

				Point A = Point.Empty;
				Point B = Point.Empty;
				// A is the edge midpoint or corner that Direction names, and B is the one
				// opposite. For example, Up Right runs from B at the bottom-left to A at the
				// top-right, so the start cap sits at the named end.
				switch (Direction) {
					case 1:	//	Up
						A.X = px + (pw >> 1);
						A.Y = py;
						B.X = px + (pw >> 1);
						B.Y = py + ph;
						break;

					case 2:	//	Up Right
						A.X = px + pw;
						A.Y = py;
						B.X = px;
						B.Y = py + ph;
						break;

					case 3:	//	Right
						A.X = px + pw;
						A.Y = py + (ph >> 1);
						B.X = px;
						B.Y = py + (ph >> 1);
						break;

					case 4:	//	Down Right
						A.X = px + pw;
						A.Y = py + ph;
						B.X = px;
						B.Y = py;
						break;

					case 5:	//	Down
						A.X = px + (pw >> 1);
						A.Y = py + ph;
						B.X = px + (pw >> 1);
						B.Y = py;
						break;

					case 6:	//	Down Left
						A.X = px;
						A.Y = py + ph;
						B.X = px + pw;
						B.Y = py;
						break;

					case 7:	//	Left
						A.X = px;
						A.Y = py + (ph >> 1);
						B.X = px + pw;
						B.Y = py + (ph >> 1);
						break;

					case 8:	//	Up Left
						A.X = px;
						A.Y = py;
						B.X = px + pw;
						B.Y = py + ph;
						break;
				}

				int T = Opacity;

				// When step is 0 or less, the line is drawn at full length and opacity.
				if (step > 0) {
					switch (Animate) {
						case 1:	//	Expand
							if (step < 8) {
								// Fades over steps 1 to 7. With Opacity 255 at step 2, T is 63.
								T = Opacity * step / 8;

								F = false;
							}
							break;

						case 2:	//	Bend
							// Bend runs over steps 1 to 8 and keeps the midpoint fixed while the
							// half-length follows table L, overshooting to 1.05 before settling.
							// For a 200-pixel line at step 3, s = 0.4 * 0.5 * 200 = 40, so the
							// drawn line is 80 pixels long.
							if (step < 9) {
								double[] L = new double[]{
									0.1, 0.2, 0.4, 0.7, 0.9, 1.0, 1.05, 0.98 };

								//	中点
								double s = L[step - 1] * 0.5 *
									Math.Sqrt(Math.Pow((double)(B.X - A.X), 2) + Math.Pow((double)(B.Y - A.Y), 2));
								double a = GetTheAngle(A, B);

								// Addition binds tighter than the shift, so this is (A.X + B.X) /
								// 2.
								int cx = A.X + B.X >> 1;
								int cy = A.Y + B.Y >> 1;
								A.X = cx + (int)(s * Math.Cos(a + Math.PI));
								A.Y = cy + (int)(s * Math.Sin(a + Math.PI));
								B.X = cx + (int)(s * Math.Cos(a));
								B.Y = cy + (int)(s * Math.Sin(a));

								F = false;
							}
							break;

						case 3:	//	Grow
							// Grow keeps A fixed and places B along the same angle at L[step - 1]
							// of the full length. For a 200-pixel line at step 1, the line is 20
							// pixels long.
							if (step < 9) {
								double[] L = new double[]{
									0.1, 0.2, 0.4, 0.7, 0.9, 1.0, 1.05, 0.98 };

								double s = L[step - 1] *
									Math.Sqrt(Math.Pow((double)(B.X - A.X), 2) + Math.Pow((double)(B.Y - A.Y), 2));
								double a = GetTheAngle(A, B);

								B.X = A.X + (int)(s * Math.Cos(a));
								B.Y = A.Y + (int)(s * Math.Sin(a));

								F = false;
							}
							break;
					}
				}

				// Width is in thousandths of the page height, with a minimum of one pixel. For
				// example, Width 5 on a 600-pixel-high page gives 3.
				int w = Math.Max(1, Width * p_size.Height / 1000);

				//	クレヨン作り
				Color c = Color.FromArgb(T,
					(int)(TheColor.R),
					(int)(TheColor.G),
					(int)(TheColor.B));
				Pen p = new Pen(c, w);
				SetPenCaps(p);

				if (Shadow) {
					Color cs = Color.FromArgb(T / 8, 0, 0, 0);
					Pen ps = new Pen(cs, w);
					SetPenCaps(ps);

					// With w = 4, delta is 1, and the loop's first offset puts the three shadow
					// passes at 2, 3 and 4 pixels.
					int delta = (int)(w * 0.5F) - 1;

					Point pA = A;
					pA.Offset(delta, delta);
					Point pB = B;
					pB.Offset(delta, delta);

					for (int i = 0; i < 3; i++) {
						pA.Offset(1, 1);
						pB.Offset(1, 1);

						g.DrawLine(ps, pA, pB);
					}

					ps.Dispose();
				}

				g.DrawLine(p, A, B);

				p.Dispose();
			}

			return F;
		}

		//	Private
		private void SetPenCaps(Pen p)
		{
			// A value of 0 leaves the pen's default cap.
			switch (EndStart) {
				case 1:
					p.StartCap = LineCap.RoundAnchor;
					break;
				case 2:
					p.StartCap = LineCap.ArrowAnchor;
					break;
			}
			switch (EndStop) {
				case 1:
					p.EndCap = LineCap.RoundAnchor;
					break;
				case 2:
					p.EndCap = LineCap.ArrowAnchor;
					break;
			}
		}

		/// <summary>
		/// Returns the angle of a to b in radians, in screen coordinates where y grows downward.
		/// When dx is 0, dy / dx is infinite, so Atan gives plus or minus PI/2. When both points
		/// are equal, the result is PI.
		/// </summary>
		private double GetTheAngle(Point a, Point b)
		{
			double dx = b.X - a.X;
			double dy = b.Y - a.Y;

			double r;
			if (dy == 0) {
				if (dx > 0) {
					r = 0;
				} else {
					r = Math.PI;
				}
			} else {
				r = Math.Atan(dy / dx);

				if (dx < 0) {
					r += Math.PI;
				}
			}

			return r;
		}

		/// <summary>
		/// Fills a circle of radius w centred on a.
		/// </summary>
		private void Draw_Dot(Graphics g, Color c, int w, Point a)
		{
			Rectangle b = new Rectangle(
				a.X - w, a.Y - w, w * 2, w * 2);
			SolidBrush sb = new SolidBrush(c);
			g.FillEllipse(sb, b);
			sb.Dispose();
		}

		/// <summary>
		/// With s = 4w, pt[0] is a moved 0.75s away from b. The other two corners lie s from pt[0]
		/// at plus and minus 20 degrees around the a-to-b direction.
		/// </summary>
		private void Draw_Arrow(Graphics g, Color c, int w, Point a, Point b)
		{
			double r0 = GetTheAngle(a, b);
			double r1 = Math.PI / 9;
			double s = w * 4;

			Point[] pt = new Point[3];
			pt[0].X = a.X + (int)(s * 0.75 * Math.Cos(r0 + Math.PI));
			pt[0].Y = a.Y + (int)(s * 0.75 * Math.Sin(r0 + Math.PI));
			pt[1].X = pt[0].X + (int)(s * Math.Cos(r0 + r1));
			pt[1].Y = pt[0].Y + (int)(s * Math.Sin(r0 + r1));
			pt[2].X = pt[0].X + (int)(s * Math.Cos(r0 - r1));
			pt[2].Y = pt[0].Y + (int)(s * Math.Sin(r0 - r1));

			SolidBrush sb = new SolidBrush(c);
			g.FillPolygon(sb, pt);
			sb.Dispose();
		}
	}
}
