using System;
using System.Collections;

namespace DataNetCommon
{
	// The alerts that modules add for the host to show.
	public class AlertList
	{
		public ArrayList list;

		public AlertList()
		{
			list = new ArrayList();
		}
	}
}
