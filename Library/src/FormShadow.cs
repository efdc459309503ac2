using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Library
{
	// A dark translucent form that lies under a popup, a little down and to the right, as its shadow.
	public class FormShadow : Form
	{
		private const int Offset = 6;
		private const double Dark = 0.35;

		public FormShadow()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			BackColor = Color.Black;
			Opacity = 0;
		}

		public void Start(Form owner)
		{
			Owner = owner;
		}

		// places the shadow under the form and shows it behind
		public void ShadowTo(Form f)
		{
			Bounds = new Rectangle(f.Left + Offset, f.Top + Offset, f.Width, f.Height);
			Show();
			f.BringToFront();
		}

		public void FadeIn(Form f)
		{
			Fade(0, Dark);
			f.Refresh();
		}

		public void FadeOut(Form f)
		{
			Fade(Dark, 0);
		}

		private void Fade(double from, double to)
		{
			for (int i = 1; i <= 5; i++)
			{
				Opacity = from + (to - from) * i / 5;
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public void Stop()
		{
			Hide();
			Owner = null;
		}
	}
}
