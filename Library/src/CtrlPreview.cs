/*
 * Shows page bitmaps in a vertical scrolling strip, each scaled to the client width less the
 * margins and the scroll bar width. PageRect is the single layout step: Relayout, OnPaint,
 * ImageToClient and ClientToImage each walk the pages from the top with a running y, so drawing,
 * scrolling and hit testing share one layout. Mouse moves and clicks are mapped from client points
 * to page image pixels and raised as ImageOver and ImageClick. Hot spots keep fractional
 * rectangles and are drawn as red outlines when active. A Suspend counter holds back relayout and
 * painting until Resume brings it back to zero.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public delegate void EventPreviewImageClick(int pnum, Point i_target, Point c_target, MouseButtons m_button);
	public delegate void EventPreviewImageOver(int pnum, Point i_target, Point c_target);
	public delegate void EventPreviewScrolled();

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

		/// <summary>
		/// pages, spots and titles are parallel lists: Add appends to all three and Reset clears
		/// all three, so one index names a page's bitmap, its hot spot list and its title.
		/// </summary>
		private ArrayList pages = new ArrayList();
		private ArrayList spots = new ArrayList();
		private ArrayList titles = new ArrayList();
		/// <summary>
		/// Nesting count from Suspend; while it is above zero, changes skip Relayout and
		/// Invalidate, and OnPaint draws nothing.
		/// </summary>
		private int suspend;
		private const int Gap = 8;

		public bool DrawBorder = true;
		public bool DrawPaper = true;
		public bool DrawShadow = false;
		public bool UseVisualStyleBackColor;
		public Font TitleFont = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
		public event EventPreviewImageClick ImageClick;
		public event EventPreviewImageOver ImageOver;
		public event EventPreviewScrolled Scrolled;

		public int Count
		{
			get { return pages.Count; }
		}

		/// <summary>Replaces a page's image (same size) and redraws it.</summary>
		public Bitmap this[int index]
		{
			get { return (Bitmap) pages[index]; }
			set
			{
				// Only repaints, so the scroll extent stays as computed from the previous image's
				// proportions.
				pages[index] = value;
				UpdateAt(index);
			}
		}

		public Bitmap GetAt(int index)
		{
			return (Bitmap) pages[index];
		}

		/// <summary>Redraws a page whose image was drawn on in place.</summary>
		public void UpdateAt(int index)
		{
			if (suspend == 0) Invalidate();
		}

		public void TitleSet(int index, string title)
		{
			titles[index] = title;
			if (suspend == 0) Relayout();
		}

		public void Reset()
		{
			pages.Clear();
			spots.Clear();
			titles.Clear();
			if (suspend == 0) Relayout();
		}

		/// <summary>The resolution at which a page inches wide fills the view's width.</summary>
		public int PixelPerInch(decimal inches)
		{
			// Example: client width 800 and a 17 px scroll bar give w = 800 - 16 - 17 = 767; a
			// page 8.5 inches wide gives 767 / 8.5 = 90 ppi. Zero or negative inches give 96.
			int w = Math.Max(1, ClientSize.Width - 2 * Gap - SystemInformation.VerticalScrollBarWidth);
			if (inches <= 0) return 96;
			return Math.Max(1, (int)(w / inches));
		}

		/// <summary>Scrolls so that an area of a page's image shows; returns the top-left in client pixels.</summary>
		public Rectangle BringIntoView(int index, Rectangle area)
		{
			Rectangle r = ImageToClient(index, area);
			// AutoScrollPosition reads back negative offsets, but the setter takes positive ones.
			Point scroll = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
			// An area above the view scrolls up by its overshoot. An area below scrolls down until
			// its bottom shows, but never past its top. Example: height 500, Top 450, Bottom 700
			// scrolls by min(450, 200) = 200.
			if (r.Top < 0) scroll.Y += r.Top;
			else if (r.Bottom > ClientSize.Height) scroll.Y += Math.Min(r.Top, r.Bottom - ClientSize.Height);
			AutoScrollPosition = scroll;
			// Measured again because the control may clamp the requested scroll position.
			return ImageToClient(index, area);
		}

		public Point BringIntoView(int index, Point point)
		{
			return BringIntoView(index, new Rectangle(point, new Size(1, 1))).Location;
		}

		private Rectangle ImageToClient(int index, Rectangle area)
		{
			int y = 0;
			Rectangle r = Rectangle.Empty;
			// Each page's top depends on the heights and titles of all pages above it, so the walk
			// starts at page 0.
			for (int i = 0; i <= index; i++) r = PageRect(i, ref y);
			Bitmap b = (Bitmap) pages[index];
			// Display pixels per image pixel, for example 767 / 2550 ≈ 0.3. The minimum size of 1
			// keeps a tiny area visible.
			float k = (float) r.Width / Math.Max(1, b.Width);
			return new Rectangle(r.X + (int)(area.X * k) + AutoScrollPosition.X, r.Y + (int)(area.Y * k) + AutoScrollPosition.Y,
				Math.Max(1, (int)(area.Width * k)), Math.Max(1, (int)(area.Height * k)));
		}

		/// <summary>The page under a client point and the point in that page's image pixels; -1 when none.</summary>
		private int ClientToImage(Point c, out Point i_target)
		{
			int y = 0;
			i_target = Point.Empty;
			// Client point to content coordinates, the space that PageRect works in.
			Point p = new Point(c.X - AutoScrollPosition.X, c.Y - AutoScrollPosition.Y);
			for (int i = 0; i < pages.Count; i++)
			{
				Rectangle r = PageRect(i, ref y);
				if (r.Contains(p))
				{
					Bitmap b = (Bitmap) pages[i];
					float k = (float) b.Width / Math.Max(1, r.Width);
					i_target = new Point((int)((p.X - r.X) * k), (int)((p.Y - r.Y) * k));
					return i;
				}
			}
			return -1;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Point i_target;
			int index = ClientToImage(e.Location, out i_target);
			// Raised with -1 when the pointer is over a gap, so listeners can clear their state.
			if (ImageOver != null) ImageOver(index, i_target, e.Location);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (ImageOver != null) ImageOver(-1, Point.Empty, Point.Empty);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Point i_target;
			int index = ClientToImage(e.Location, out i_target);
			// Clicks in gaps or on titles raise nothing.
			if (index != -1 && ImageClick != null) ImageClick(index, i_target, e.Location, e.Button);
		}

		protected override void OnScroll(ScrollEventArgs se)
		{
			base.OnScroll(se);
			if (Scrolled != null) Scrolled();
		}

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
			// Clamped at zero; any Resume that leaves the count at zero relayouts.
			if (suspend > 0) suspend--;
			if (suspend == 0) Relayout();
		}

		public int Add(Bitmap image)
		{
			pages.Add(image);
			spots.Add(new ArrayList());
			titles.Add(string.Empty);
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
			// Keeps the aspect ratio: for a 2550x3300 bitmap at w = 767, h = 3300 * 767 / 2550 =
			// 992.
			int h = Math.Max(1, b.Height * w / Math.Max(1, b.Width));
			// A titled page is pushed down by the font height plus a gap, and OnPaint draws the
			// title in that space.
			if (((string) titles[index]).Length > 0) y += TitleFont.Height + Gap;
			Rectangle r = new Rectangle(Gap, y + Gap, w, h);
			// y ends at the rectangle's bottom, so the next page starts one Gap lower.
			y += h + Gap;
			return r;
		}

		private void Relayout()
		{
			int y = 0;
			for (int i = 0; i < pages.Count; i++) PageRect(i, ref y);
			// A width of 0 means the control scrolls only vertically; the extra Gap leaves a
			// bottom margin.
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
			// Translating by the scroll offset lets the layout's content coordinates be drawn
			// directly.
			e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			int y = 0;
			for (int i = 0; i < pages.Count; i++)
			{
				Rectangle r = PageRect(i, ref y);
				string title = (string) titles[i];
				if (title.Length > 0) e.Graphics.DrawString(title, TitleFont, Brushes.Black, r.X, r.Y - TitleFont.Height - 2);
				// Offset by 4 px and drawn under the image, so only the right and bottom edges
				// show.
				if (DrawShadow) e.Graphics.FillRectangle(Brushes.DimGray, r.X + 4, r.Y + 4, r.Width, r.Height);
				e.Graphics.DrawImage((Bitmap) pages[i], r);
				if (DrawBorder) e.Graphics.DrawRectangle(Pens.Black, r);
				foreach (HotSpot h in (ArrayList) spots[i])
				{
					if (!h.active) continue;
					// The fractions scale with the displayed page, so a spot at X 0.5 on a 767 px
					// page starts 383.5 px right of the page's left edge.
					RectangleF a = new RectangleF(r.X + h.area.X * r.Width, r.Y + h.area.Y * r.Height, h.area.Width * r.Width, h.area.Height * r.Height);
					e.Graphics.DrawRectangle(Pens.Red, a.X, a.Y, a.Width, a.Height);
				}
			}
		}
	}
}
