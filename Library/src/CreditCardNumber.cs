/*
 * Validates, identifies, formats and masks card numbers for the type codes VISA, MASTERCARD, AMEX,
 * DINERS and DISCOVER, matched after trimming and upper-casing. IsValid checks a number's length,
 * prefix and checksum against one type, and AutoType tries the codes in order. Collapse reduces
 * text to its digits and feeds Expand, which regroups them by type, and IsMatch. Display masks the
 * expanded form.
 */
using System;
using System.Collections;
namespace Library
{
	/// <summary>
	/// Pairs a type code with a display name; ToString returns the name.
	/// </summary>
	public class CreditCardType
	{
		public string		type_code;
		public string		type_name;

		public CreditCardType(string type_code, string type_name)
		{
			this.type_code = type_code;
			this.type_name = type_name;
		}

		public override string ToString()
		{
			return(type_name);
		}
	}

	public class CreditCardNumber
	{
		public static string[] GetTypeCodes()
		{
			string t;
			char[] c;

			// The trailing tab is trimmed so that Split does not return an empty last code; the
			// order here decides which type AutoType tries first.
			t = "";
			t += "VISA\t";
			t += "MASTERCARD\t";
			t += "AMEX\t";
			t += "DINERS\t";
			t += "DISCOVER\t";
			t = t.Trim();

			c = new char[1];
			c[0] = (char)9;

			return(t.Split(c));
		}

		public static string GetTypeName(string type_code)
		{
			string n;

			n = "";

			// Unknown codes give an empty string.
			switch (type_code.Trim().ToUpper())
			{
				case "VISA":
					n = "VISA";
					break;

				case "MASTERCARD":
					n = "MasterCard";
					break;

				case "AMEX":
					n = "American Express";
					break;

				case "DINERS":
					n = "Diners Club";
					break;

				case "DISCOVER":
					n = "Discover";
					break;
			}

			return(n);
		}

		/// <summary>
		/// True when the text holds only digits and whitespace, including when it is empty; length,
		/// prefix and checksum are not checked.
		/// </summary>
		public static bool CanParse(string number)
		{
			uint	i;
			char	c;
			bool	b;

			b = false;

			for (i = 0; i < number.Length; i++)
			{
				c = number[(int)i];
				if (Char.IsDigit(c) == false && Char.IsWhiteSpace(c) == false)
				{
					b = true;
					break;
				}
			}

			return(!b);
		}

		public static bool IsValid(string number, string type_code)
		{
			bool		b;
			int			i;
			int			k;
			ArrayList	t;
			ArrayList	p;
			string		num;
			char		c;
			int			d;
			int			sum;
			int			factor;

			b = false;
			t = new ArrayList();
			p = new ArrayList();

			// Each known code sets its allowed lengths and prefixes; any other code fails
			// validation at once.
			switch (type_code.Trim().ToUpper())
			{
				case "VISA":
					t.Add(13);
					t.Add(16);
					p.Add("4");
					break;

				case "MASTERCARD":
					t.Add(16);
					p.Add("51");
					p.Add("52");
					p.Add("53");
					p.Add("54");
					p.Add("55");
					break;

				case "AMEX":
					t.Add(15);
					p.Add("34");
					p.Add("37");
					break;

				case "DINERS":
					t.Add(14);
					p.Add("300");
					p.Add("301");
					p.Add("302");
					p.Add("303");
					p.Add("304");
					p.Add("305");
					p.Add("36");
					p.Add("38");
					break;

				case "DISCOVER":
					t.Add(16);
					p.Add("6011");
					break;

				default:
					b = true;
					break;
			}

			if (!b)
			{
				num = string.Empty;

				// Whitespace is skipped, so spaced groups are accepted; any other non-digit fails.
				for (i = 0; i < number.Length; i++)
				{
					c = number[i];
					if (Char.IsDigit(c))
					{
						num += c;
					}
					else if (!Char.IsWhiteSpace(c))
					{
						b = true;
						break;
					}
				}

				if (!b)
				{
					i = -1;
					// The digit count must equal one of the type's lengths, for example 13 or 16
					// for VISA.
					for (k = 0; k < t.Count; k++)
					{
						if (num.Length == (int)t[k])
						{
							i = k;
							break;
						}
					}

					if (i == -1)
					{
						b = true;
					}
					else
					{
						i = -1;
						for (k = 0; k < p.Count; k++)
						{
							if (num.StartsWith((string)p[k]))
							{
								i = k;
								break;
							}
						}

						if (i == -1)
						{
							b = true;
						}
						else
						{
							// Luhn check from the rightmost digit: digits at even offsets are
							// added, and digits at odd offsets are doubled with the two resulting
							// digits added, so 7 adds 1+4=5. The total must be a multiple of 10.
							sum = 0;
							for (i = 0; i < num.Length; i++)
							{
								k = num.Length - i - 1;
								c = num[k];
								d = (int)c - 48;
								if (i % 2 == 0)
								{
									sum += d;
								}
								else
								{
									factor = d * 2;
									sum += factor / 10;
									sum += factor % 10;
								}
							}

							if (sum % 10 != 0)
							{
								b = true;
							}
						}
					}
				}
			}

			return(!b);
		}

		public static string AutoType(string number)
		{
			string[]	the_codes;

			the_codes = GetTypeCodes();

			return(AutoType(number, the_codes));
		}

		public static string AutoType(string number, string[] the_codes)
		{
			string	u;
			string	t;
			int		m;
			int		i;

			u = string.Empty;;
			m = the_codes.Length;

			for (i = 0; i < m; i++)
			{
				t = the_codes[i];
				// The first code that passes IsValid wins; an empty string means none did.
				if (IsValid(number, t))
				{
					u = t;
					break;
				}
			}

			return(u);
		}

		public static string Collapse(string number)
		{
			uint	i;
			char	c;
			string	t;

			t = "";

			for (i = 0; i < number.Length; i++)
			{
				c = number[(int)i];
				if (Char.IsDigit(c))
				{
					t += c;
				}
			}

			return(t);
		}

		public static string Expand(string number, string type_code)
		{
			string	t;

			// Unknown types or unexpected lengths return the bare digits ungrouped.
			t = Collapse(number);

			switch (type_code.Trim().ToUpper())
			{
				case "VISA":
					if (t.Length == 16)
					{
						t = t.Substring(0, 4) + " " + t.Substring(4, 4) + " " + t.Substring(8, 4) + " " + t.Substring(12, 4);
					}
					break;

				case "MASTERCARD":
					if (t.Length == 16)
					{
						t = t.Substring(0, 4) + " " + t.Substring(4, 4) + " " + t.Substring(8, 4) + " " + t.Substring(12, 4);
					}
					break;

				case "AMEX":
					if (t.Length == 15)
					{
						// AMEX groups as 4-6-5, so 378282246310005 becomes 3782 822463 10005.
						t = t.Substring(0, 4) + " " + t.Substring(4, 6) + " " + t.Substring(10, 5);
					}
					break;

				case "DINERS":
					if (t.Length == 14)
					{
						t = t.Substring(0, 4) + " " + t.Substring(4, 6) + " " + t.Substring(10, 4);
					}
					break;

				case "DISCOVER":
					if (t.Length == 16)
					{
						t = t.Substring(0, 4) + " " + t.Substring(4, 4) + " " + t.Substring(8, 4) + " " + t.Substring(12, 4);
					}
					break;
			}

			return(t);
		}

		public static string Display(string number, string type_code)
		{
			string	t;
			int		i;
			int		x;
			char	m;
			char	c;

			t = string.Empty;

			number = Expand(number, type_code);

			// Digits after the last space stay visible. With no spaces and more than four
			// characters, the last four stay, so 4111 1111 1111 1111 becomes xxxx xxxx xxxx 1111.
			// Non-digits are kept as they are.
			x = number.LastIndexOf(' ');
			if (x == -1 && number.Length > 4)
			{
				x = number.Length - 4 - 1;
			}
			m = 'x';

			for (i = 0; i < number.Length; i++)
			{
				c = number[i];
				if (Char.IsDigit(c))
				{
					if (i > x)
					{
						t += c;
					}
					else
					{
						t += m;
					}
				}
				else
				{
					t += c;
				}
			}

			return(t);
		}

		/// <summary>
		/// Compares the digit-only forms, so numbers that differ only in spacing or punctuation
		/// still match.
		/// </summary>
		public static bool IsMatch(string a, string b)
		{
			bool	r;
			string	u;
			string	n;

			r = false;
			u = Collapse(a);
			n = Collapse(b);

			if (String.Compare(u, n, true) == 0)
			{
				r = true;
			}

			return(r);
		}
	}
}
