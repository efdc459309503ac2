using System;

namespace Library
{
	// A postal address as lines: street lines, then "City, ST Zip", then the country; empty parts
	// are left out.
	public class AddressFull
	{
		private const string NewLine = "\r\n";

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

		public static string Assemble(string lines, string locale)
		{
			return Join(NewLine, lines, locale);
		}

		public static string Assemble(string address, string address2, string city, string state_code, string country, string zip)
		{
			string locale = Join(" ", Join(", ", city, state_code), zip);
			return Join(NewLine, address, address2, locale, country);
		}
	}
}
