using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public enum FormSizeMode
	{
		Absolute,
		Relative,
		InitPixels
	}

	/// <summary>
	/// A form's default size for when no stored size is known: each side either in pixels
	/// (Absolute) or as a fraction of the screen's working area (Relative, InitPixels).
	/// </summary>
	public class FormSize
	{
		public FormSizeMode ModeX;
		public float X;
		public FormSizeMode ModeY;
		public float Y;
		public float Aspect;

		public FormSize(FormSizeMode mode_x, float x, FormSizeMode mode_y, float y)
		{
			ModeX = mode_x;
			X = x;
			ModeY = mode_y;
			Y = y;
		}

		/// <summary>aspect (width over height) fits the client area to that ratio inside the size asked.</summary>
		public FormSize(FormSizeMode mode_x, float x, FormSizeMode mode_y, float y, float aspect)
			: this(mode_x, x, mode_y, y)
		{
			Aspect = aspect;
		}

		/// <summary>Sizes the form and centres it on its screen's working area.</summary>
		public void Apply(Form f)
		{
			Rectangle work = Screen.FromControl(f).WorkingArea;
			int w = (ModeX == FormSizeMode.Absolute) ? (int)X : (int)(work.Width * X);
			int h = (ModeY == FormSizeMode.Absolute) ? (int)Y : (int)(work.Height * Y);
			if (Aspect > 0)
			{
				int dx = f.Width - f.ClientSize.Width;
				int dy = f.Height - f.ClientSize.Height;
				int cw = w - dx;
				int ch = h - dy;
				if (cw > ch * Aspect) cw = (int)(ch * Aspect);
				else ch = (int)(cw / Aspect);
				w = cw + dx;
				h = ch + dy;
			}
			f.StartPosition = FormStartPosition.Manual;
			f.Bounds = new Rectangle(work.X + (work.Width - w) / 2, work.Y + (work.Height - h) / 2, w, h);
		}
	}
}
