/*
 * Checks text against a list of masks. In a mask the Alpha character stands for any letter, the
 * Numeric character for any digit, and anything else must match literally; when Floating is set,
 * whitespace in the mask skips whitespace in the text. ParseDef builds the list from entries
 * separated by '|', each with five backslash-separated fields: mask, hint, alpha, numeric and
 * floating. GenValidate.Test accepts text that any mask matches, and Hint lists every mask's hint
 * under a message.
 */
using System;
using System.Collections;

namespace Library
{
	public class GenValidateMask
	{
		public	string		Mask;
		public	string		Hint;
		public	char		Alpha;
		public	char		Numeric;
		public	bool		Floating;

		public GenValidateMask ()
		{
			Mask = string.Empty;
			Hint = string.Empty;
			Alpha = 'a';
			Numeric = 'n';
			Floating = false;
		}

		public GenValidateMask (string mask, string hint)
		{
			Mask = mask;
			Hint = hint;
			Alpha = 'a';
			Numeric = 'n';
			Floating = false;
		}

		public GenValidateMask (string mask, string hint, char alpha, char numeric)
		{
			Mask = mask;
			Hint = hint;
			Alpha = alpha;
			Numeric = numeric;
			Floating = false;
		}

		public GenValidateMask (string mask, string hint, char alpha, char numeric, bool floating)
		{
			Mask = mask;
			Hint = hint;
			Alpha = alpha;
			Numeric = numeric;
			Floating = floating;
		}

		/// <summary>
		/// An empty mask accepts any text. Otherwise empty text fails, and the whole text must be
		/// used up, so mask nnn-nn accepts 123-45 but not 123-456.
		/// </summary>
		public bool Test(string t)
		{
			bool	r;
			int		m;
			int		n;
			int		i;
			char	c;

			r = true;

			m = Mask.Length;
			if (m > 0)
			{
				if (t.Length > 0)
				{
					n = 0;
					for (i = 0; i < m; i++)
					{
						c = Mask[i];

						// A floating whitespace skips any run of whitespace in the text, even an
						// empty one, so mask n n accepts both 1 2 and 12.
						if (Floating && Char.IsWhiteSpace(c))
						{
							for(;n<t.Length;n++)
							{
								if(!Char.IsWhiteSpace(t[n]))
								{
									break;
								}
							}
						}
						else
						{
							bool e = false;

							if (n < t.Length)
							{
								if (c == Alpha)
								{
									if (Char.IsLetter(t[n]))
									{
										n++;
									}
									else
									{
										e = true;
									}
								}
								else if (c == Numeric)
								{
									if (Char.IsDigit(t[n]))
									{
										n++;
									}
									else
									{
										e = true;
									}
								}
								else if (c == t[n])
								{
									n++;
								}
								else
								{
									e = true;
								}
							}
							else
							{
								e = true;
							}

							if (e)
							{
								r = false;
								break;
							}
						}
					}

					if (r && n < t.Length)
					{
						r = false;
					}
				}
				else
				{
					r = false;
				}
			}

			return(r);
		}
	}

	public class GenValidate
	{
		public static ArrayList ParseDef (string d)
		{
			ArrayList	m;
			string[]	t;
			string[]	i;
			int			j;
			int			n;
			GenValidateMask	o;
	
			m = new ArrayList();
			
			if (d.Length > 0)
			{
				t = d.Split('|');
				
				j = t.Length;
				for (n = 0; n < j; n++)
				{
					// Entries without exactly five fields are skipped silently. Empty alpha,
					// numeric or floating fields keep the defaults, and only the first character
					// of the alpha and numeric fields is used.
					if (t[n].Length > 0)
					{
						i = t[n].Split('\\');
						if (i.Length == 5)
						{
							o = new GenValidateMask();
							o.Mask = i[0];
							o.Hint = i[1];
							if (i[2].Length > 0)
							{
								o.Alpha = i[2][0];
							}
							if (i[3].Length > 0)
							{
								o.Numeric = i[3][0];
							}
							if (i[4].Length > 0)
							{
								o.Floating = MyConvert.ToBoolean(i[4]);
							}
							m.Add(o);
						}
					}
				}
			}

			return(m);
		}

		public static bool Test (string t, ArrayList list)
		{
			bool	r;
			int		n;
			int		j;
			GenValidateMask	m;

			// An empty list accepts everything; otherwise one matching mask is enough.
			r = false;

			n = list.Count;
			if (n > 0)
			{
				for (j = 0; j < n; j++)
				{
					m = (GenValidateMask)list[j];
					if (m.Test(t))
					{
						r = true;
						break;
					}
				}
			}
			else
			{
				r = true;
			}

			return(r);
		}

		public static string Hint (string m, ArrayList list)
		{
			string	t;
			int		n;
			int		j;
			GenValidateMask	v;

			t = string.Empty;

			// The output is the message, a blank line, then one bulleted hint per mask; with no
			// masks, only the message and one line break remain.
			t += m;
			t += "\r\n";

			n = list.Count;

			if (n > 0)
			{
				t += "\r\n";
				for (j = 0; j < n; j++)
				{
					v = (GenValidateMask)list[j];
					t += "    • " + v.Hint;
					t += "\r\n";
				}
			}

			return(t);
		}
	}
}
