/*
 * Turns card expiry dates into month/year text and back, pinning every date it builds to the last
 * day of its month. Parse reads month digits, a separator and year digits, checks them, and builds
 * its result through Normalize. ToString writes the same MM/yyyy shape.
 */
using System;

namespace Library
{
	public class CreditCardDate
	{
		public static DateTime Normalize(DateTime d)
		{
			DateTime	r;
			int			y;
			int			m;

			y = d.Year;
			m = d.Month;

			r = Normalize(y, m);

			return(r);
		}

		/// <summary>
		/// Uses DaysInMonth, so year 2024 and month 2 give February 29, 2024 at midnight; the
		/// DateTime overload passes only the year and month, so it drops the day and time.
		/// </summary>
		public static DateTime Normalize(int year, int month)
		{
			return(new DateTime(year, month, DateTime.DaysInMonth(year, month)));
		}

		public static string ToString(DateTime d)
		{
			return(d.ToString("MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
		}

		public static DateTime Parse(string t, int min_year, int max_year)
		{
			DateTime	r;
			string		m;
			string		y;
			string		c;
			int			x;
			int			n;
			int			i;
			char		p;
			bool		b;

			// Tick zero is what comes back whenever the text is rejected.
			r = new DateTime(0);

			m = string.Empty;
			y = string.Empty;
			c = string.Empty;
			x = 0;
			b = false;

			n = t.Length;
			for (i = 0; i < n; i++)
			{
				p = t[i];
				// Each state can hand the current character on to the next state, so that
				// character is tested again by the blocks below. Any non-whitespace after the year
				// rejects the text.
				if (x == 0)
				{
					if (Char.IsWhiteSpace(p) == false || m.Length != 0)
					{
						if (Char.IsDigit(p))
						{
							m += p;
						}
						else
						{
							x++;
						}
					}
				}
				if (x == 1)
				{
					if (Char.IsWhiteSpace(p) == false || y.Length != 0)
					{
						if (Char.IsDigit(p) || Char.IsWhiteSpace(p))
						{
							x++;
						}
						else
						{
							y += p;
						}
					}
				}
				if (x == 2)
				{
					if (Char.IsWhiteSpace(p) == false || c.Length != 0)
					{
						if (Char.IsDigit(p))
						{
							c += p;
						}
						else
						{
							x++;
						}
					}
				}
				if (x == 3)
				{
					if (Char.IsWhiteSpace(p) == false)
					{
						b = true;
						break;
					}
				}
			}

			if (b == false)
			{
				if (x == 2 || x == 3)
				{
					if (y == "" || y == @"\" || y == "/" || y == "-")
					{
						n = MyConvert.ToInt32(m);
						if (n >= 1 && n <= 12)
						{
							x = MyConvert.ToInt32(c);
							// Two-digit years pivot at 80: 25 becomes 2025 and 85 becomes 1985,
							// before the min/max window is checked.
							if (x < 100)
							{
								if (x < 80)
								{
									x += 2000;
								}
								else
								{
									x += 1900;
								}
							}
							if (x >= min_year && x <= max_year)
							{
								r = Normalize(x, n);
							}
						}
					}
				}
			}

			return(r);
		}
	}
}
