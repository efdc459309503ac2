using System;

namespace Library
{
	// The street part of a postal address: its two lines, one under the other (the empty ones left out).
	public class AddressMultiline
	{
		public static string Assemble(string line1, string line2)
		{
			line1 = (line1 == null) ? "" : line1.Trim();
			line2 = (line2 == null) ? "" : line2.Trim();
			if (line1.Length == 0) return line2;
			if (line2.Length == 0) return line1;
			return line1 + "\r\n" + line2;
		}
	}
}
