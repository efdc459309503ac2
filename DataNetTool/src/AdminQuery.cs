/*
 * Passes the three name parts to SQLWhere.Name and returns its string unchanged.
 */
using Library;

namespace DataNetTool
{
	public class AdminQuery
	{
		public static string WhereName(string n_first, string n_middle, string n_last)
		{
			return SQLWhere.Name(n_first, n_middle, n_last);
		}
	}
}
