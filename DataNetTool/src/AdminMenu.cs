/*
 * Pairs menu text with a Packet of parameters; constructors default the text to empty and the
 * packet to a new one.
 */
using Library;

namespace DataNetTool
{
	public class AdminMenu
	{
		public string Text;
		public Packet DataParam;

		public AdminMenu()
		{
			this.Text = string.Empty;
			this.DataParam = new Packet();
		}

		public AdminMenu(string Text)
		{
			this.Text = Text;
			this.DataParam = new Packet();
		}

		public AdminMenu(string Text, Packet DataParam)
		{
			this.Text = Text;
			this.DataParam = DataParam;
		}
	}
}
