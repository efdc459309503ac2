using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Library
{
	// The flat chart engine: puts a PlotList onto a ChartList as bars, areas, lines, pie wedges,
	// axes or a legend line. Every series shares one plot rectangle (in the chart's units: x a
	// fraction of the width, y of the height); item i of n sits at the middle of the i-th of n
	// equal columns, a value v (0..1) at the height v of the plot.
	public class PlotGraph
	{
		private const float Left = 0.12f;
		private const float Top = 0.22f;
		private const float Width = 0.66f;
		private const float Height = 0.63f;

		private static float X(int i, int n)
		{
			return Left + Width * (i + 0.5f) / n;
		}

		private static float Y(float v)
		{
			return Top + Height * (1 - v);
		}

		private static void AddPath(ChartList chart, GraphicsPath path, Color color, ChartRender mode)
		{
			ChartPath p = new ChartPath();
			p.TheColor = color;
			p.Path = path;
			p.Mode = mode;
			chart.Add(p);
		}

		// the runs of items without a gap, each as {first, last}
		private static ArrayList Runs(PlotList plot)
		{
			ArrayList runs = new ArrayList();
			int first = -1;
			for (int i = 0; i <= plot.Count; i++)
			{
				bool has = i < plot.Count && plot[i] != null;
				if (has && first == -1) first = i;
				if (!has && first != -1)
				{
					runs.Add(new int[] { first, i - 1 });
					first = -1;
				}
			}
			return runs;
		}

		// the points of a run along From (upper=false) or To (upper=true), with lead in/out
		private static PointF[] Points(PlotList plot, int[] run, bool upper)
		{
			ArrayList p = new ArrayList();
			int n = plot.Count;
			if (run[0] == 0 && (plot.Option & PlotList.OptLeadIn) != 0)
				p.Add(new PointF(Left, Y(upper ? plot[0].To : plot[0].From)));
			for (int i = run[0]; i <= run[1]; i++)
				p.Add(new PointF(X(i, n), Y(upper ? plot[i].To : plot[i].From)));
			if (run[1] == n - 1 && (plot.Option & PlotList.OptLeadOut) != 0)
				p.Add(new PointF(Left + Width, Y(upper ? plot[n - 1].To : plot[n - 1].From)));
			return (PointF[])p.ToArray(typeof(PointF));
		}

		public static void Bar(ChartList chart, PlotList plot)
		{
			int n = plot.Count;
			float w = Width / Math.Max(1, n) * 0.8f;
			for (int i = 0; i < n; i++)
			{
				PlotData d = plot[i];
				if (d == null || d.From == d.To) continue;
				float y0 = Y(Math.Max(d.From, d.To));
				float y1 = Y(Math.Min(d.From, d.To));
				GraphicsPath path = new GraphicsPath();
				path.AddRectangle(new RectangleF(X(i, n) - w / 2, y0, w, y1 - y0));
				AddPath(chart, path, plot.TheColor, ChartRender.Fill);
			}
		}

		public static void Area(ChartList chart, PlotList plot)
		{
			foreach (int[] run in Runs(plot))
			{
				PointF[] upper = Points(plot, run, true);
				PointF[] lower = Points(plot, run, false);
				Array.Reverse(lower);
				PointF[] all = new PointF[upper.Length + lower.Length];
				upper.CopyTo(all, 0);
				lower.CopyTo(all, upper.Length);
				if (upper.Length == 1) continue;
				GraphicsPath path = new GraphicsPath();
				path.AddPolygon(all);
				AddPath(chart, path, plot.TheColor, ChartRender.Fill);
			}
		}

		public static void Line(ChartList chart, PlotList plot, float Wide)
		{
			Line(chart, plot, Wide, PlotNode.None, DashStyle.Solid);
		}

		public static void Line(ChartList chart, PlotList plot, float Wide, PlotNode Node)
		{
			Line(chart, plot, Wide, Node, DashStyle.Solid);
		}

		public static void Line(ChartList chart, PlotList plot, float Wide, DashStyle Dash)
		{
			Line(chart, plot, Wide, PlotNode.None, Dash);
		}

		private static void Line(ChartList chart, PlotList plot, float Wide, PlotNode Node, DashStyle Dash)
		{
			int n = plot.Count;
			foreach (int[] run in Runs(plot))
			{
				ChartLine line = new ChartLine();
				line.TheColor = plot.TheColor;
				line.Wide = Wide;
				line.Dash = Dash;
				line.CapStart = LineCap.Round;
				line.CapStop = LineCap.Round;
				foreach (PointF p in Points(plot, run, true))
					line.Add(p);
				chart.Add(line);
			}
			for (int i = 0; i < n; i++)
			{
				PlotData d = plot[i];
				if (d == null) continue;
				PointF p = new PointF(X(i, n), Y(d.To));
				if (Node != PlotNode.None)
				{
					ChartPath node = new ChartPath();
					node.TheColor = plot.TheColor;
					node.AutoNode(Node, p.X, p.Y, Wide / chart.Ratio, Wide);
					node.Mode = ChartRender.Both;
					chart.Add(node);
				}
				if (d.Label.Length > 0)
					Label(chart, plot, d.Label, p, Wide);
			}
		}

		// a point's label: above the point (as the list's alignment has it), or with Cursor right of
		// it and with Over level with it
		private static void Label(ChartList chart, PlotList plot, string text, PointF p, float gap)
		{
			ChartText t = new ChartText();
			t.Text = text;
			t.TheColor = plot.TheColor;
			t.FName = plot.FName;
			t.FSize = plot.FSize;
			t.FStyle = plot.FStyle;
			t.XAlign = plot.XAlign;
			t.YAlign = plot.YAlign;
			if (plot.XAlign == ChartXAlign.Cursor)
			{
				t.XAlign = ChartXAlign.Left;
				p.X += gap * 2 / chart.Ratio;
			}
			if (plot.YAlign == ChartYAlign.Over)
				t.YAlign = ChartYAlign.Center;
			else if (plot.YAlign == ChartYAlign.Bottom)
				p.Y -= gap * 1.5f;
			else if (plot.YAlign == ChartYAlign.Top)
				p.Y += gap * 1.5f;
			t.ThePoint = p;
			chart.TextIntegrity(t);
			chart.Add(t);
		}

		// each item a wedge from From to To (fractions of a turn, counter-clockwise from the right;
		// 0.25 is the top), Label its tag, OptBreakout set to draw it out of the pie
		public static void Pie(ChartList chart, PlotList plot)
		{
			float r = 0.3f;
			PointF c = new PointF(Left + Width / 2, Top + Height / 2);
			foreach (PlotData d in plot.List)
			{
				if (d == null || d.From == d.To) continue;
				double mid = Math.PI * (d.From + d.To);
				PointF o = c;
				if ((d.Option & PlotData.OptBreakout) != 0)
				{
					o.X += (float)Math.Cos(mid) * r * 0.1f / chart.Ratio;
					o.Y -= (float)Math.Sin(mid) * r * 0.1f;
				}
				int steps = Math.Max(2, (int)(Math.Abs(d.To - d.From) * 72));
				PointF[] p = new PointF[steps + 2];
				p[0] = o;
				for (int i = 0; i <= steps; i++)
				{
					double a = 2 * Math.PI * (d.From + (d.To - d.From) * i / steps);
					p[i + 1] = new PointF(o.X + (float)Math.Cos(a) * r / chart.Ratio, o.Y - (float)Math.Sin(a) * r);
				}
				GraphicsPath path = new GraphicsPath();
				path.AddPolygon(p);
				AddPath(chart, path, plot.TheColor, ChartRender.Fill);
				if (d.Label.Length > 0)
				{
					ChartText t = new ChartText();
					t.Text = d.Label;
					t.TheColor = plot.TheColor;
					t.FName = plot.FName;
					t.FSize = plot.FSize;
					t.FStyle = plot.FStyle;
					t.ThePoint = new PointF(o.X + (float)Math.Cos(mid) * r * 1.1f / chart.Ratio, o.Y - (float)Math.Sin(mid) * r * 1.1f);
					t.XAlign = (Math.Cos(mid) >= 0) ? ChartXAlign.Left : ChartXAlign.Right;
					t.YAlign = ChartYAlign.Center;
					chart.Add(t);
				}
			}
		}

		// a legend line at Offset: a swatch of the list's color and the text
		public static void Legend(ChartList chart, PlotList plot, string Text, Color TextColor, PointF Offset)
		{
			float s = plot.FSize * 0.7f;
			GraphicsPath path = new GraphicsPath();
			path.AddRectangle(new RectangleF(Offset.X, Offset.Y + plot.FSize * 0.15f, s / chart.Ratio, s));
			AddPath(chart, path, plot.TheColor, ChartRender.Fill);
			ChartText t = new ChartText();
			t.Text = Text;
			t.TheColor = TextColor;
			t.FName = plot.FName;
			t.FSize = plot.FSize * 0.85f;
			t.FStyle = plot.FStyle;
			t.ThePoint = new PointF(Offset.X + plot.FSize / chart.Ratio, Offset.Y);
			chart.Add(t);
		}

		private static void Rule(ChartList chart, Color color, float wide, float x0, float y0, float x1, float y1)
		{
			ChartLine line = new ChartLine();
			line.TheColor = color;
			line.Wide = wide;
			line.Add(new PointF(x0, y0));
			line.Add(new PointF(x1, y1));
			chart.Add(line);
		}

		private static void Text(ChartList chart, PlotList plot, string text, float x, float y, ChartXAlign xa, ChartYAlign ya)
		{
			ChartText t = new ChartText();
			t.Text = text;
			t.TheColor = plot.TheColor;
			t.FName = plot.FName;
			t.FSize = plot.FSize;
			t.FStyle = plot.FStyle;
			t.ThePoint = new PointF(x, y);
			t.XAlign = xa;
			t.YAlign = ya;
			chart.Add(t);
		}

		public static void XAxis(ChartList chart, PlotList plot)
		{
			XAxis(chart, plot, true, false);
		}

		public static void XAxis(ChartList chart, PlotList plot, bool Line)
		{
			XAxis(chart, plot, Line, false);
		}

		// the column labels (the items' Label) under the plot; Line draws the base line and
		// ticks, Grid a faint line up each column
		public static void XAxis(ChartList chart, PlotList plot, bool Line, bool Grid)
		{
			int n = plot.Count;
			float bottom = Top + Height;
			if (Line)
				Rule(chart, plot.TheColor, 0.004f, Left, bottom, Left + Width, bottom);
			for (int i = 0; i < n; i++)
			{
				if (plot[i] == null) continue;
				float x = X(i, n);
				if (Grid)
					Rule(chart, Color.FromArgb(48, plot.TheColor), 0.002f, x, Top, x, bottom);
				if (Line)
					Rule(chart, plot.TheColor, 0.003f, x, bottom, x, bottom + 0.012f);
				Text(chart, plot, plot[i].Label, x, bottom + 0.015f, ChartXAlign.Center, ChartYAlign.Top);
			}
		}

		// the row labels (the items' Label at the height To) at the plot's side; Line draws the
		// side line and ticks, Grid a faint line across the plot at each row
		public static void YAxis(ChartList chart, PlotList plot, PlotSide Side, bool Line, bool Grid)
		{
			float x = (Side == PlotSide.Left) ? Left : Left + Width;
			float tick = ((Side == PlotSide.Left) ? -0.012f : 0.012f) / chart.Ratio;
			if (Line)
				Rule(chart, plot.TheColor, 0.004f, x, Top, x, Top + Height);
			foreach (PlotData d in plot.List)
			{
				if (d == null) continue;
				float y = Y(d.To);
				if (Grid)
					Rule(chart, Color.FromArgb(48, plot.TheColor), 0.002f, Left, y, Left + Width, y);
				if (Line)
					Rule(chart, plot.TheColor, 0.003f, x, y, x + tick, y);
				Text(chart, plot, d.Label, x + tick * 1.5f, y,
					(Side == PlotSide.Left) ? ChartXAlign.Right : ChartXAlign.Left, ChartYAlign.Center);
			}
		}
	}
}
