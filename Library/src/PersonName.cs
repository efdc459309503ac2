using System;

namespace Library
{
	// A person's name put together from its parts; empty parts are left out.
	public class PersonName
	{
		private static string Join(string sep, params string[] parts)
		{
			string s = string.Empty;
			foreach (string p in parts)
			{
				string t = (p == null) ? string.Empty : p.Trim();
				if (t.Length == 0) continue;
				s += (s.Length > 0 ? sep : string.Empty) + t;
			}
			return s;
		}

		// "First Middle"
		public static string NameFirst(string first, string middle)
		{
			return Join(" ", first, middle);
		}

		// "First Middle Last"
		public static string NameFull(string first, string middle, string last)
		{
			return Join(" ", first, middle, last);
		}

		// "Last, First Middle"
		public static string NameFullReverse(string first, string middle, string last)
		{
			return Join(", ", last, NameFirst(first, middle));
		}

		// "Prefix First Middle Last, Suffix"
		public static string NameFormal(string prefix, string first, string middle, string last, string suffix)
		{
			return Join(", ", Join(" ", prefix, first, middle, last), suffix);
		}
	}
}
