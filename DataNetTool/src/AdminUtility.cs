/*
 * Joins the second tab-separated field of every link_list entry with tabs, last entry first.
 */
using System;
using Library;

namespace DataNetTool
{
	public class AdminUtility
	{
		public static string ChainToPath(BasicChainList c)
		{
			string s = string.Empty;

			int n = c.link_list.Count;

			// With three entries, this reads indices 2, 1, 0.
			for(int i = n - 1; i > 0; i--)
			{
				string item = (string)c.link_list[i - 1];
				string[] x = item.Split('\t');

				if (s.Length>0) { s += '\t'; }
				s += x[1];
			}

			return s;			
		}
	}
}
