/*
 * Holds the panel subclass that carries the slide display.
 */
using System.Windows.Forms;
using Library;

namespace Library
{
	// local control classes
	public partial class FormShow
	{
		/// <summary>
		/// Skips background painting at run time, so PanelShow_Paint alone fills the panel.
		/// </summary>
		protected class MyPanel : Panel
		{
			// this override is so the Panel.BackColor is the show background
			// it only bites when the mouse leaves the Panel area, without it...
			// ...it does not colour the backgrpound
			protected override void OnPaintBackground(PaintEventArgs pevent)
			{
				if (this.DesignMode)
				{
					// its normal stuff at design time..
					base.OnPaintBackground(pevent);
				}
			}
		}
	}
}
