using System;
using System.Drawing;

namespace Library
{
	// Where a smooth scroll puts the view at each step.
	public delegate void CallbackScrollToPoint(Point p);

	// Glides the view from one scroll position to another, a share of the way left at each
	// Timer step, calling ScrollToPoint for each position.
	public class SmoothScroll
	{
		private const int Steps = 8;

		public event CallbackScrollToPoint ScrollToPoint;

		private Point from;
		private Point to;
		private int step;
		private bool busy;

		public bool Busy
		{
			get { return busy; }
		}

		public void Setup(Point from, Point to)
		{
			this.from = from;
			this.to = to;
			step = 0;
		}

		public void Begin()
		{
			busy = true;
		}

		public void Reset()
		{
			busy = false;
		}

		// one step; false once the end is reached (or nothing runs)
		public bool Timer()
		{
			if (!busy) return false;
			step++;
			Point p = to;
			if (step < Steps)
			{
				// eases out: each step covers more of the way at first, less at the end
				double f = 1.0 - Math.Pow(1.0 - (double)step / Steps, 2);
				p = new Point(from.X + (int)Math.Round((to.X - from.X) * f), from.Y + (int)Math.Round((to.Y - from.Y) * f));
			}
			else busy = false;
			if (ScrollToPoint != null) ScrollToPoint(p);
			return busy;
		}
	}

	// Carries the view on after a wheel turn: Force adds a speed, each Timer step moves by it and
	// slows it down, keeping the position within 0 and the limit.
	public class SmoothWheel
	{
		public event CallbackScrollToPoint ScrollToPoint;

		private PointF pos;
		private PointF speed;
		private Size limit;
		private bool busy;

		public void Force(Point start, Size limit, Point push)
		{
			if (!busy) pos = start;
			this.limit = limit;
			speed = new PointF(speed.X + push.X, speed.Y + push.Y);
			busy = true;
		}

		public void Reset()
		{
			busy = false;
			speed = PointF.Empty;
		}

		// one step; false once the view stands still
		public bool Timer()
		{
			if (!busy) return false;
			pos.X = Math.Max(0f, Math.Min(limit.Width, pos.X + speed.X));
			pos.Y = Math.Max(0f, Math.Min(limit.Height, pos.Y + speed.Y));
			speed.X *= 0.7f;
			speed.Y *= 0.7f;
			if (Math.Abs(speed.X) < 0.5f && Math.Abs(speed.Y) < 0.5f) Reset();
			if (ScrollToPoint != null) ScrollToPoint(new Point((int)Math.Round(pos.X), (int)Math.Round(pos.Y)));
			return busy;
		}
	}
}
