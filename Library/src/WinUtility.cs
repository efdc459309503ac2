using System.Windows.Forms;

namespace Library
{
	public class WinUtility
	{
		// lets the window messages waiting in the queue be handled while a caller waits
		public static void DoEvents()
		{
			Application.DoEvents();
		}
	}
}
