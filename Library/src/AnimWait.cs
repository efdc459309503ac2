using System;
using System.Threading;
using System.Windows.Forms;

namespace Library
{
	// Waiting on an animation's timer without spinning the processor.
	public class AnimWait
	{
		public static void DoEvents()
		{
			Application.DoEvents();
			Thread.Sleep(5);
		}
	}
}
