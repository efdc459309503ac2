using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	// Shows page images one under the other, scaled to the control's width, with a scroll bar.
	// Hot spots are areas of a page (in the page's 0..1 fractions) tied to a tag, e.g. a signature box.
	public class CtrlPreview : UserControl
	{
		private class HotSpot
		{
			public RectangleF area;
			public object tag;
			public bool active;
		}

		private ArrayList pages = new ArrayList();
		private ArrayList spots = new ArrayList();
		private int suspend;
		private const int Gap = 8;

		public CtrlPreview()
		{
			AutoScroll = true;
			DoubleBuffered = true;
			BackColor = SystemColors.AppWorkspace;
		}

		public void Suspend()
		{
			suspend++;
		}

		public void Resume()
		{
			if (suspend > 0) suspend--;
			if (suspend == 0) Relayout();
		}

		public int Add(Bitmap image)
		{
			pages.Add(image);
			spots.Add(new ArrayList());
			if (suspend == 0) Relayout();
			return pages.Count - 1;
		}

		public void HotSpotAdd(int index, RectangleF area, object tag, bool active)
		{
			HotSpot h = new HotSpot();
			h.area = area;
			h.tag = tag;
			h.active = active;
			((ArrayList) spots[index]).Add(h);
			if (suspend == 0) Invalidate();
		}

		private Rectangle PageRect(int index, ref int y)
		{
			Bitmap b = (Bitmap) pages[index];
			int w = Math.Max(1, ClientSize.Width - 2 * Gap - SystemInformation.VerticalScrollBarWidth);
			int h = Math.Max(1, b.Height * w / Math.Max(1, b.Width));
			Rectangle r = new Rectangle(Gap, y + Gap, w, h);
			y += h + Gap;
			return r;
		}

		private void Relayout()
		{
			int y = 0;
			for (int i = 0; i < pages.Count; i++) PageRect(i, ref y);
			AutoScrollMinSize = new Size(0, y + Gap);
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (suspend == 0) Relayout();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (suspend > 0) return;
			e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			int y = 0;
			for (int i = 0; i < pages.Count; i++)
			{
				Rectangle r = PageRect(i, ref y);
				e.Graphics.DrawImage((Bitmap) pages[i], r);
				e.Graphics.DrawRectangle(Pens.Black, r);
				foreach (HotSpot h in (ArrayList) spots[i])
				{
					if (!h.active) continue;
					RectangleF a = new RectangleF(r.X + h.area.X * r.Width, r.Y + h.area.Y * r.Height, h.area.Width * r.Width, h.area.Height * r.Height);
					e.Graphics.DrawRectangle(Pens.Red, a.X, a.Y, a.Width, a.Height);
				}
			}
		}
	}
}
