using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace Library
{
	// A filled or outlined shape of a ChartList. Path is in the chart's units (x a fraction of the
	// width, y a fraction of the height). Mode: Fill fills the whole outline, FillPath fills by the
	// path's own rule (an inner figure leaves a hole), Draw outlines it, Both does FillPath and Draw.
	public class ChartPath : ChartItem
	{
		public GraphicsPath Path;
		public ChartRender Mode;
		public float Wide;	// outline width, a fraction of the height (0: one pixel)

		public ChartPath()
		{
			Path = new GraphicsPath();
			Mode = ChartRender.Fill;
			Wide = 0;
		}

		public static string Name
		{
			get { return "Path"; }
		}

		// a node mark centred on (x,y), sx and sy its half width and half height; the "80" marks
		// are hollow, an inner copy at 80% leaves a ring
		public void AutoNode(PlotNode node, float x, float y, float sx, float sy)
		{
			Path.Reset();
			AddNode(node, x, y, sx, sy);
			switch (node)
			{
			case PlotNode.Square80:
			case PlotNode.Circle80:
			case PlotNode.Star80:
				AddNode(node, x, y, sx * 0.8f, sy * 0.8f);
				break;
			}
		}

		private void AddNode(PlotNode node, float x, float y, float sx, float sy)
		{
			switch (node)
			{
			case PlotNode.Circle:
			case PlotNode.Circle80:
				Path.AddEllipse(x - sx, y - sy, sx * 2, sy * 2);
				break;
			case PlotNode.Square:
			case PlotNode.Square80:
				Path.AddRectangle(new RectangleF(x - sx, y - sy, sx * 2, sy * 2));
				break;
			case PlotNode.Diamond:
				Path.AddPolygon(new PointF[] { new PointF(x, y - sy), new PointF(x + sx, y), new PointF(x, y + sy), new PointF(x - sx, y) });
				break;
			case PlotNode.Triangle:
				Path.AddPolygon(new PointF[] { new PointF(x, y - sy), new PointF(x + sx, y + sy), new PointF(x - sx, y + sy) });
				break;
			case PlotNode.Star80:
				{
					PointF[] p = new PointF[10];
					for (int i = 0; i < 10; i++)
					{
						double a = Math.PI * i / 5;
						float r = (i % 2 == 0) ? 1f : 0.45f;
						p[i] = new PointF(x + (float)Math.Sin(a) * sx * r, y - (float)Math.Cos(a) * sy * r);
					}
					Path.AddPolygon(p);
					break;
				}
			}
		}

		public override XmlElement MakeElement(XmlElement e_root)
		{
			XmlElement e = e_root.OwnerDocument.CreateElement(Name);
			e_root.AppendChild(e);
			return e;
		}

		public override void MarkupOut(XmlElement e)
		{
			base.MarkupOut(e);
			if (Mode != ChartRender.Fill)
				e.SetAttribute("Mode", MyConvert.ToString((int)Mode));
			if (Wide != 0)
				e.SetAttribute("Wide", MyConvert.ToString(Wide));
			if (Path.PointCount == 0)
				return;
			PointF[] p = Path.PathPoints;
			byte[] t = Path.PathTypes;
			for (int i = 0; i < p.Length; i++)
			{
				XmlElement n = e.OwnerDocument.CreateElement("Node");
				e.AppendChild(n);
				n.SetAttribute("Location", MyDrawing.ToString(p[i]));
				n.SetAttribute("Type", MyConvert.ToString((int)t[i]));
			}
		}

		public override void MarkupIn(XmlElement e)
		{
			base.MarkupIn(e);
			if (e.HasAttribute("Mode"))
				Mode = (ChartRender)MyConvert.ToInt32(e.GetAttribute("Mode"));
			if (e.HasAttribute("Wide"))
				Wide = MyConvert.ToSingle(e.GetAttribute("Wide"));
			XmlNodeList l = e.SelectNodes("Node");
			if (l.Count == 0)
				return;
			PointF[] p = new PointF[l.Count];
			byte[] t = new byte[l.Count];
			for (int i = 0; i < l.Count; i++)
			{
				XmlElement n = (XmlElement)l[i];
				p[i] = MyDrawing.ToPointF(n.GetAttribute("Location"));
				t[i] = (byte)MyConvert.ToInt32(n.GetAttribute("Type"));
			}
			Path.Dispose();
			Path = new GraphicsPath(p, t);
		}

		public override void Render(Color DefaultColor, Graphics MyGraphics, RectangleF MyRect)
		{
			if (Path.PointCount == 0)
				return;
			GraphicsPath p = (GraphicsPath)Path.Clone();
			Matrix m = new Matrix(MyRect.Width, 0, 0, MyRect.Height, MyRect.X, MyRect.Y);
			p.Transform(m);
			if (Mode == ChartRender.Fill)
				p.FillMode = FillMode.Winding;
			Color c = GetObjectColor(DefaultColor);
			if (Shadow)
			{
				float f_sh = Math.Max(1, MyRect.Height * 0.005f);
				GraphicsPath s = (GraphicsPath)p.Clone();
				Matrix o = new Matrix();
				o.Translate(f_sh, f_sh);
				s.Transform(o);
				Brush sb = new SolidBrush(GetShadowColor(c));
				MyGraphics.FillPath(sb, s);
				sb.Dispose();
				o.Dispose();
				s.Dispose();
			}
			if (Mode != ChartRender.Draw)
			{
				Brush b = new SolidBrush(c);
				MyGraphics.FillPath(b, p);
				b.Dispose();
			}
			if (Mode == ChartRender.Draw || Mode == ChartRender.Both)
			{
				Pen pen = new Pen(c, Math.Max(1, Wide * MyRect.Height));
				MyGraphics.DrawPath(pen, p);
				pen.Dispose();
			}
			m.Dispose();
			p.Dispose();
		}

		public override void Free()
		{
			if (Path != null)
				Path.Dispose();
		}
	}
}
