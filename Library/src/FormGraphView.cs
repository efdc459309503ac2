/*
 * Shows a Graph in a picture box that fills the form, drawing a new bitmap at the box's current
 * size on load and on every resize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	/// <summary>Shows a slide's graph large; OK asks the caller to draw the graph again.</summary>
	public class FormGraphView : Form
	{
		public Graph TheGraph;
		private PictureBox View;

		public FormGraphView()
		{
			Text = "Graph";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(640, 480);
			View = new PictureBox();
			View.Name = "View";
			View.Dock = DockStyle.Fill;
			View.SizeMode = PictureBoxSizeMode.CenterImage;
			Controls.Add(View);
			Button ok = new Button();
			ok.Name = "ButtonOK";
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Dock = DockStyle.Bottom;
			Controls.Add(ok);
			AcceptButton = ok;
			CancelButton = ok;
			Resize += new EventHandler(FormGraphView_Resize);
			// Load runs the same handler, so a graph set after construction is first drawn when
			// the form opens.
			Load += new EventHandler(FormGraphView_Resize);
		}

		private void FormGraphView_Resize(object sender, EventArgs e)
		{
			// Skips drawing while there is no graph or the box is under 2 pixels in either
			// direction.
			if (TheGraph == null || View.Width < 2 || View.Height < 2) return;
			// Each redraw makes a new bitmap, so the old one is disposed before it is replaced.
			if (View.Image != null) View.Image.Dispose();
			View.Image = TheGraph.Draw(View.Width, View.Height);
		}
	}
}
