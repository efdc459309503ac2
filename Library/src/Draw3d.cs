using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Library
{
	// Stands in for the 3D renderer that Graph's own engine (ModeRender 0) drives; that renderer is
	// not rebuilt. This plain stand-in draws a flat front view of the shapes it is given: x and y of
	// the render space (origin at the middle, y up) onto the bitmap, depth, rotations, lighting and
	// shading are not done. The flat chart engine (ModeRender 1, PlotGraph) draws the real pictures.
	public class Vector3d
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3d()
		{
		}

		public Vector3d(float X, float Y, float Z)
		{
			this.X = X;
			this.Y = Y;
			this.Z = Z;
		}

		public Vector3d(float[] v)
		{
			X = v[0];
			Y = v[1];
			Z = v[2];
		}
	}

	// a rotation of Angle degrees about the axis (X,Y,Z)
	public class Rotate3d
	{
		public float Angle;
		public Vector3d Axis;

		public Rotate3d(float Angle, float X, float Y, float Z)
		{
			this.Angle = Angle;
			Axis = new Vector3d(X, Y, Z);
		}
	}

	public class Draw3d
	{
		private Bitmap bitmap;
		private Graphics graphics;
		private Vector3d size;
		private IntPtr handle;

		public Draw3d()
		{
		}

		public void BitmapNew(int x, int y)
		{
			bitmap = new Bitmap(x, y);
		}

		public IntPtr BitmapHandle
		{
			get
			{
				if (handle == IntPtr.Zero) handle = bitmap.GetHbitmap();
				return handle;
			}
		}

		public void BitmapDelete()
		{
			handle = IntPtr.Zero;
			bitmap.Dispose();
			bitmap = null;
		}

		// color is a Windows COLORREF (red in the low byte)
		private static Color ToColor(int c)
		{
			return Color.FromArgb(c & 0xFF, (c >> 8) & 0xFF, (c >> 16) & 0xFF);
		}

		private PointF ToBitmapPoint(Vector3d v)
		{
			return new PointF((v.X / size.X + 0.5f) * bitmap.Width, (0.5f - v.Y / size.Y) * bitmap.Height);
		}

		private float ToBitmapLength(float d)
		{
			return d / size.Y * bitmap.Height;
		}

		public void RenderStart(Vector3d size, ArrayList view, ArrayList light, int mask)
		{
			this.size = size;
			graphics = Graphics.FromImage(bitmap);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.Clear(ToColor(mask));
		}

		public void RenderStop()
		{
			graphics.Dispose();
			graphics = null;
		}

		public void TextFont(IntPtr hfont, float scale)
		{
		}

		public void MatrixPush(Vector3d move, ArrayList turn, Vector3d scale)
		{
		}

		public void MatrixPull()
		{
		}

		public void DrawCube(Vector3d at, ArrayList section, Vector3d box, int color, int type)
		{
			PointF c = ToBitmapPoint(at);
			float w = box.X / size.X * bitmap.Width;
			float h = ToBitmapLength(box.Y);
			using (Brush b = new SolidBrush(ToColor(color))) graphics.FillRectangle(b, c.X - w / 2, c.Y - h / 2, w, h);
		}

		public void DrawPolygon(ArrayList points, int color)
		{
			PointF[] p = new PointF[points.Count];
			for (int i = 0; i < p.Length; i++) p[i] = ToBitmapPoint((Vector3d)points[i]);
			using (Brush b = new SolidBrush(ToColor(color))) graphics.FillPolygon(b, p);
		}

		public void DrawSphere(Vector3d at, float radius, int slices, int stacks, int color)
		{
			PointF c = ToBitmapPoint(at);
			float r = ToBitmapLength(radius);
			using (Brush b = new SolidBrush(ToColor(color))) graphics.FillEllipse(b, c.X - r, c.Y - r, r * 2, r * 2);
		}

		// a cylinder of the given length centred on at, turned about z by the rotations
		public void DrawCylinder(Vector3d at, ArrayList turn, float radius_a, float radius_b, float length, int slices, int color, int type)
		{
			double a = 0;
			foreach (Rotate3d r in turn) a += r.Angle * Math.PI / 180;
			float dx = (float)Math.Cos(a) * length / 2;
			float dy = (float)Math.Sin(a) * length / 2;
			DrawLine(new Vector3d(at.X - dx, at.Y - dy, at.Z), new Vector3d(at.X + dx, at.Y + dy, at.Z), radius_a * 2, color);
		}

		public void DrawLine(Vector3d from, Vector3d to, float wide, int color)
		{
			using (Pen p = new Pen(ToColor(color), Math.Max(1, ToBitmapLength(wide)))) graphics.DrawLine(p, ToBitmapPoint(from), ToBitmapPoint(to));
		}

		// a wedge of the pie from start to end (radians), seen from the front as a flat slice
		public void DrawWedge(Vector3d at, ArrayList section, float height, float radius, float start, float end, int steps, int color, int type)
		{
			PointF c = ToBitmapPoint(at);
			float r = ToBitmapLength(radius + height);
			using (Brush b = new SolidBrush(ToColor(color)))
				graphics.FillPie(b, c.X - r, c.Y - r, r * 2, r * 2, (float)(start * 180 / Math.PI) - 90, (float)((end - start) * 180 / Math.PI));
		}

		// text with its lower left corner at at, of the given height
		public void DrawString(Vector3d at, float height, int color, string text)
		{
			PointF c = ToBitmapPoint(at);
			using (Font f = new Font("Arial", Math.Max(1, ToBitmapLength(height)), GraphicsUnit.Pixel))
			using (Brush b = new SolidBrush(ToColor(color)))
				graphics.DrawString(text, f, b, c.X, c.Y - f.GetHeight());
		}
	}
}
