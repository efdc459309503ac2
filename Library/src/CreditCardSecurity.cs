/*
 * Maps each card type code to its security code's short name, full name and required length, and
 * checks and masks a security code. Codes are matched after trimming and upper-casing; unknown
 * codes give empty names and fail IsValid.
 */
using System;

namespace Library
{
	public class CreditCardSecurity
	{
		public static string GetType(string type_code)
		{
			string	t;

			t = "";

			switch (type_code.Trim().ToUpper())
			{
				case "VISA":
					t = "CVV2";
					break;

				case "MASTERCARD":
					t = "CVC2";
					break;

				case "AMEX":
					t = "CID";
					break;

				case "DINERS":
					t = "CVV2";
					break;

				case "DISCOVER":
					t = "CID";
					break;
			}

			return(t);
		}

		public static string GetName(string type_code)
		{
			string	n;

			n = string.Empty;

			switch (type_code.Trim().ToUpper())
			{
				case "VISA":
					n = "Card Verification Value";
					break;

				case "MASTERCARD":
					n = "Card Validation Code";
					break;

				case "AMEX":
					n = "Card Identification Number";
					break;

				case "DINERS":
					n = "Card Verification Value";
					break;

				case "DISCOVER":
					n = "Card Identification Number";
					break;
			}

			return(n);
		}

		/// <summary>
		/// Checks only that every character is a digit; an empty string passes.
		/// </summary>
		public static bool CanParse(string security)
		{
			uint	i;
			char	c;
			bool	b;

			b = false;

			for (i = 0; i < security.Length; i++)
			{
				c = security[(int)i];
				if (Char.IsDigit(c) == false)
				{
					b = true;
					break;
				}
			}

			return(!b);
		}

		public static bool IsValid(string security, string type_code)
		{
			bool	b;
			int		n;
			int		i;
			char	c;

			b = false;
			n = 0;

			switch (type_code.Trim().ToUpper())
			{
				case "VISA":
					n = 3;
					break;

				case "MASTERCARD":
					n = 3;
					break;

				case "AMEX":
					n = 4;
					break;

				case "DINERS":
					n = 3;
					break;

				case "DISCOVER":
					n = 3;
					break;

				default:
					b = true;
					break;
			}

			if (!b)
			{
				for (i = 0; i < security.Length; i++)
				{
					c = security[i];
					if (Char.IsDigit(c) == false)
					{
						b = true;
						break;
					}
				}

				if (!b)
				{
					// AMEX needs exactly 4 digits and the other known types 3. The digit check
					// runs first, so an empty code passes it and then fails here.
					if (security.Length != n)
					{
						b = true;
					}
				}
			}

			return(!b);
		}

		/// <summary>
		/// Replaces every character with x and keeps the length, so 123 becomes xxx.
		/// </summary>
		public static string Display(string security)
		{
			string	t;
			int		n;
			char	c;

			t = string.Empty;

			n = security.Length;
			if (n > 0)
			{
				c = 'x';
				t = (new string(c, n));
			}

			return(t);
		}
	}
}
