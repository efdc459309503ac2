/*
 * Shows a small progress window centred on its owner, or on the primary screen's working area when
 * there is none, and takes percentages through CallbackProgress until MeterOff closes it. Each
 * update pumps the message queue so the window repaints while the job keeps the UI thread busy.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	// A small window with a progress bar over the owner while a long job runs; Form is the
	// window, to own message boxes shown meanwhile.
	public class PopupMeter
	{
		private Form form;
		private ProgressBar bar;

		public PopupMeter(Form owner, float grow_rate)
		{
			// A rate of zero or below would give an empty or negative window, so it falls back to
			// 1.
			if (grow_rate <= 0f) grow_rate = 1f;
			form = new Form();
			form.Name = "PopupMeter";
			form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			form.ControlBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.Manual;
			form.Text = string.Empty;
			// grow_rate scales every size: at 1.5 the client area is 450×60 and the bar 420×30 at
			// (15,15).
			form.ClientSize = new Size((int)(300 * grow_rate), (int)(40 * grow_rate));
			bar = new ProgressBar();
			bar.Minimum = 0;
			bar.Maximum = 100;
			bar.Bounds = new Rectangle((int)(10 * grow_rate), (int)(10 * grow_rate), (int)(280 * grow_rate), (int)(20 * grow_rate));
			form.Controls.Add(bar);
			Rectangle c = (owner != null) ? owner.Bounds : Screen.PrimaryScreen.WorkingArea;
			form.Location = new Point(c.Left + (c.Width - form.Width) / 2, c.Top + (c.Height - form.Height) / 2);
			if (owner != null) form.Show(owner);
			else form.Show();
			Application.DoEvents();
		}

		public Form Form
		{
			get { return form; }
		}

		public void CallbackProgress(int percent)
		{
			// After MeterOff the form is disposed, so later calls do nothing.
			if (form.IsDisposed) return;
			// ProgressBar throws for a Value outside Minimum..Maximum, hence the clamp to 0..100.
			bar.Value = Math.Max(0, Math.Min(100, percent));
			form.Update();
			Application.DoEvents();
		}

		public void MeterOff()
		{
			if (!form.IsDisposed)
			{
				form.Close();
				form.Dispose();
			}
		}
	}
}
