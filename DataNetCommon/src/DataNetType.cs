using System;

namespace DataNetCommon
{
	// A record type is its table name and an extension: "Table.Ext" ("Table" when there is none).
	public class DataNetType
	{
		public static string Join(string table, string extension)
		{
			if (extension == null || extension.Length == 0)
				return table;
			return table + "." + extension;
		}

		public static void Split(string type, ref string table, ref string extension)
		{
			int i = type.IndexOf('.');
			if (i == -1)
			{
				table = type;
				extension = string.Empty;
			}
			else
			{
				table = type.Substring(0, i);
				extension = type.Substring(i + 1);
			}
		}

		// A pattern without an extension matches every extension of its table.
		public static bool IsMatch(string pattern, string type)
		{
			string p_table = string.Empty, p_ext = string.Empty;
			string t_table = string.Empty, t_ext = string.Empty;
			Split(pattern, ref p_table, ref p_ext);
			Split(type, ref t_table, ref t_ext);
			if (string.Compare(p_table, t_table, true) != 0)
				return false;
			return p_ext.Length == 0 || string.Compare(p_ext, t_ext, true) == 0;
		}
	}
}
