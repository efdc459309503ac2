using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public class PopupUtility
	{
		// where a popup goes: centred on its owner (on the screen when there is none), moved by the offsets,
		// and kept inside the screen's working area
		public static Point Location(Form owner, Form popup, int x_pos, int y_pos)
		{
			Rectangle work = (owner != null) ? Screen.FromControl(owner).WorkingArea : Screen.PrimaryScreen.WorkingArea;
			Rectangle over = (owner != null) ? owner.Bounds : work;
			int x = over.X + (over.Width - popup.Width) / 2 + x_pos;
			int y = over.Y + (over.Height - popup.Height) / 2 + y_pos;
			x = Math.Max(work.Left, Math.Min(x, work.Right - popup.Width));
			y = Math.Max(work.Top, Math.Min(y, work.Bottom - popup.Height));
			return new Point(x, y);
		}
	}
}
