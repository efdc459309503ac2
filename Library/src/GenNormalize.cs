/*
 * Filter keeps only the characters its flags allow and drops the rest: letters for Alpha, digits
 * for Numeric or its alias Number. With All, A-1 b2 becomes A1b2; with no flags set the result is
 * empty.
 */
using System;

namespace Library
{
	[FlagsAttribute]
	public enum GenNormalizeChar
	{
		Alpha		= 1,
		Numeric		= 2,
		Number		= Numeric,
		All			= Alpha | Numeric,
	}

	public class GenNormalize
	{
		public static string Filter (string t, GenNormalizeChar f)
		{
			string	r;
			int		n;
			int		i;
			char	c;
			bool	x;

			r = string.Empty;

			n = t.Length;

			if (n > 0)
			{
				for (i = 0; i < n; i++)
				{
					c = t[i];

					x = false;
					if (((f & GenNormalizeChar.Alpha) != 0) && Char.IsLetter(c))
					{
						x = true;
					}
					if (((f & GenNormalizeChar.Numeric) != 0) && Char.IsDigit(c))
					{
						x = true;
					}

					if (x)
					{
						r += c;
					}
				}
			}

			return(r);
		}
	}
}
