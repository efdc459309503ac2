/*
 * Converts between numbers and display text for a chosen NumberFormatInfo. Parsing methods strip
 * currency and percent symbols, parse leniently, and return 0 on any failure. Formatting methods
 * clone the format, set digits, grouping or currency placement on the copy, and format with "N",
 * "C" or "P". Currency helpers map six ISO codes to names and to cloned formats with a custom
 * symbol placed by CustomCurrency. Hex helpers, a key-to-value text substitution, and NumberToText
 * classes that spell numbers as words complete the set.
 */
using System;

namespace Library
{
  using System.Globalization;
  using System.Collections;

  /// <summary>
  /// Stateless static helpers. Every overload without a NumberFormatInfo uses CultureInfoCurrent,
  /// which builds a fresh clone of the current culture on each call.
  /// </summary>
  public class TextForm
  {
    //********************************

		public static decimal GetDecimal(string t)
		{
			// Uses the current culture's format, with the en-US percent patterns adjusted as in
			// CultureInfoCurrent.
			return TextForm.GetDecimal(t,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// Strips i's currency and percent symbols, then parses with Style.Real. Any exception is
		/// swallowed and 0 is returned: null t or i, bad text, or overflow. A result of 0 therefore
		/// cannot be told apart from a failure. For example, "$1,234.50" under en-US gives 1234.50.
		/// </summary>
		public static decimal GetDecimal(string t,NumberFormatInfo i)
		{
			decimal X = 0;
			try
			{
				// Style.Real has no exponent or currency-symbol flag, so "1e3" fails here and the
				// method returns 0.
				X = decimal.Parse(Filter.Text(t,i),TextForm.Style.Real,i);
			}
			catch
			{
			}
			return X;
		}

		public static double GetDouble(string t)
		{
			return TextForm.GetDouble(t,CultureInfoCurrent.NumberFormat);
		}
		public static double GetDouble(string t,NumberFormatInfo i)
		{
			double X = 0;
			try
			{
				// Same path as GetDecimal. Parentheses mark a negative, so "(2.5)" gives -2.5.
				X = double.Parse(Filter.Text(t,i),TextForm.Style.Real,i);
			}
			catch
			{
			}
			return X;
		}
		
    public static float GetSingle(string t)
		{
			return TextForm.GetSingle(t,CultureInfoCurrent.NumberFormat);
		}
		public static float GetSingle(string t,NumberFormatInfo i)
		{
			float X = 0;
			try
			{
				X = float.Parse(Filter.Text(t,i),TextForm.Style.Real,i);
			}
			catch
			{
			}
			return X;
		}

		public static long GetInt64(string t)
		{
			return TextForm.GetInt64(t,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// Style.Integer does not allow a decimal point, so "12.5" gives 0, not 12. Text beyond the
		/// long range also gives 0.
		/// </summary>
		public static long GetInt64(string t,NumberFormatInfo i)
		{
			long X = 0;
			try
			{
				X = long.Parse(Filter.Text(t,i),TextForm.Style.Integer,i);
			}
			catch
			{
			}
			return X;
		}

		public static int GetInt32(string t)
		{
			return TextForm.GetInt32(t,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// Trailing signs are accepted, so "1,234-" gives -1234 under en-US.
		/// </summary>
		public static int GetInt32(string t,NumberFormatInfo i)
		{
      int X = 0;
			try
			{
				X = int.Parse(Filter.Text(t,i),TextForm.Style.Integer,i);
			}
			catch
			{
			}
			return X;
		}

		public static short GetInt16(string t)
		{
			return TextForm.GetInt16(t,CultureInfoCurrent.NumberFormat);
		}
    /// <summary>
    /// The short range is narrow: "40000" overflows inside Parse and the method returns 0.
    /// </summary>
    public static short GetInt16(string t,NumberFormatInfo i)
		{
			short X = 0;
			try
			{
				X = short.Parse(Filter.Text(t,i),TextForm.Style.Integer,i);
			}
			catch
			{
			}
			return X;
		}

		//********************************

		public static string SetInteger(decimal v)
		{
			return TextForm.SetInteger(v,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// Changes a clone, so the caller's format is left unchanged, including a read-only one
		/// from a culture. Zero decimal digits round away the fraction: 1234.56 becomes "1,235"
		/// under en-US.
		/// </summary>
		public static string SetInteger(decimal v,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = 0;
			return v.ToString("N",x);
		}

		public static string SetInteger(double v)
		{
			return TextForm.SetInteger(v,CultureInfoCurrent.NumberFormat);
		}
		public static string SetInteger(double v,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = 0;
			return v.ToString("N",x);
		}

		public static string SetInteger(float v)
		{
			return TextForm.SetInteger(v,CultureInfoCurrent.NumberFormat);
		}
		public static string SetInteger(float v,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = 0;
			return v.ToString("N",x);
		}

		public static string SetInteger(long v)
		{
			return TextForm.SetInteger(v,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// For the integer types the zero digit count only removes the ".00" that "N" would add.
		/// </summary>
		public static string SetInteger(long v,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = 0;
			return v.ToString("N",x);
		}

		public static string SetInteger(int v)
		{
			return TextForm.SetInteger(v,CultureInfoCurrent.NumberFormat);
		}
		public static string SetInteger(int v,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = 0;
			return v.ToString("N",x);
		}

		public static string SetInteger(short v)
		{
			return TextForm.SetInteger(v,CultureInfoCurrent.NumberFormat);
		}
		public static string SetInteger(short v,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = 0;
			return v.ToString("N",x);
		}

		//********************************

		public static string SetReal(decimal v,int p)
		{
			return TextForm.SetReal(v,p,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// p becomes NumberDecimalDigits. That setter throws ArgumentOutOfRangeException for values
		/// outside 0 to 99. For example, 1234.5 with p=2 gives "1,234.50" under en-US.
		/// </summary>
		public static string SetReal(decimal v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
			return v.ToString("N",x);
		}

    public static string SetReal(double v,int p)
		{
      return TextForm.SetReal(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetReal(double v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
			return v.ToString("N",x);
		}

		public static string SetReal(float v,int p)
		{
			return TextForm.SetReal(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetReal(float v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
			return v.ToString("N",x);
		}

    public static string SetReal(long v,int p)
		{
			return TextForm.SetReal(v,p,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// Integer input gets a zero fraction: SetReal(7,2) gives "7.00".
		/// </summary>
		public static string SetReal(long v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
			return v.ToString("N",x);
		}

    public static string SetReal(int v,int p)
		{
			return TextForm.SetReal(v,p,CultureInfoCurrent.NumberFormat);
		}
    public static string SetReal(int v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
			return v.ToString("N",x);
		}

    public static string SetReal(short v,int p)
		{
			return TextForm.SetReal(v,p,CultureInfoCurrent.NumberFormat);
		}
    public static string SetReal(short v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
			return v.ToString("N",x);
		}

		//********************************

    public static string SetDollar(decimal v,int p=0)
		{
      // Only the decimal and double overloads default p to 0; the other types must pass it.
      return TextForm.SetDollar(v,p,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// The symbol and its placement come from i. Pair this with GetCurrencyInfo to show another
		/// currency: SetDollar(1234.5m,2,GetCurrencyInfo("EUR")) under en-US gives "1,234.50 €".
		/// </summary>
		public static string SetDollar(decimal v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.CurrencyDecimalDigits = p;
			return v.ToString("C",x);
		}

		public static string SetDollar(double v,int p=0)
		{
			return TextForm.SetDollar(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetDollar(double v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.CurrencyDecimalDigits = p;
			return v.ToString("C",x);
		}

		public static string SetDollar(float v,int p)
		{
			return TextForm.SetDollar(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetDollar(float v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.CurrencyDecimalDigits = p;
			return v.ToString("C",x);
		}

		public static string SetDollar(long v,int p)
		{
			return TextForm.SetDollar(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetDollar(long v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.CurrencyDecimalDigits = p;
			return v.ToString("C",x);
		}

		public static string SetDollar(int v,int p)
		{
			return TextForm.SetDollar(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetDollar(int v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.CurrencyDecimalDigits = p;
			return v.ToString("C",x);
		}

    public static string SetDollar(short v,int p)
		{
			return TextForm.SetDollar(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetDollar(short v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.CurrencyDecimalDigits = p;
			return v.ToString("C",x);
		}

		//********************************

		public static string SetPercent(decimal v,int p)
		{
			return TextForm.SetPercent(v,p,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// "P" multiplies by 100, so scaling by 0.01 first means v is taken as already in percent
		/// units. For example, 12.5 with p=1 gives "12.5%" under the en-US patterns set in
		/// CultureInfoCurrent.
		/// </summary>
		public static string SetPercent(decimal v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.PercentDecimalDigits = p;
			return (v * (decimal)0.01).ToString("P",x);
		}

    public static string SetPercent(double v,int p)
		{
      return TextForm.SetPercent(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetPercent(double v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.PercentDecimalDigits = p;
			return (v * 0.01).ToString("P",x);
		}

		public static string SetPercent(float v,int p)
		{
			return TextForm.SetPercent(v,p,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// The product is computed in float, and 0.01f is not exact, so large p can show tiny
		/// binary errors.
		/// </summary>
		public static string SetPercent(float v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.PercentDecimalDigits = p;
			return (v * 0.01f).ToString("P",x);
		}

    public static string SetPercent(long v,int p)
		{
			return TextForm.SetPercent(v,p,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// Converted to decimal so the 0.01 scaling is exact: 7 becomes 0.07 and prints as "7%"
		/// with p=0.
		/// </summary>
		public static string SetPercent(long v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.PercentDecimalDigits = p;
			return ((decimal)v * (decimal)0.01).ToString("P",x);
		}

    public static string SetPercent(int v,int p)
		{
			return TextForm.SetPercent(v,p,CultureInfoCurrent.NumberFormat);
		}
    public static string SetPercent(int v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.PercentDecimalDigits = p;
			return ((decimal)v * (decimal)0.01).ToString("P",x);
		}

    public static string SetPercent(short v,int p)
		{
			return TextForm.SetPercent(v,p,CultureInfoCurrent.NumberFormat);
		}
    public static string SetPercent(short v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.PercentDecimalDigits = p;
			return ((decimal)v * (decimal)0.01).ToString("P",x);
		}

		//********************************

    public static string SetNoFormat(decimal v,int p)
		{
      return TextForm.SetNoFormat(v,p,CultureInfoCurrent.NumberFormat);
		}
		/// <summary>
		/// An empty NumberGroupSizes turns off group separators but keeps the culture's decimal
		/// separator and negative sign. For example, 1234567.891 with p=2 gives "1234567.89" under
		/// en-US.
		/// </summary>
		public static string SetNoFormat(decimal v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
			x.NumberGroupSizes = new int[0];
			return v.ToString("N",x);
		}

		public static string SetNoFormat(double v,int p)
		{
			return TextForm.SetNoFormat(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetNoFormat(double v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
      x.NumberGroupSizes = new int[0];
			return v.ToString("N",x);
		}

		public static string SetNoFormat(float v,int p)
		{
			return TextForm.SetNoFormat(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetNoFormat(float v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
      x.NumberGroupSizes = new int[0];
			return v.ToString("N",x);
		}

		public static string SetNoFormat(long v,int p)
		{
			return TextForm.SetNoFormat(v,p,CultureInfoCurrent.NumberFormat);
		}
		public static string SetNoFormat(long v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
      x.NumberGroupSizes = new int[0];
			return v.ToString("N",x);
		}

		public static string SetNoFormat(int v,int p)
		{
			return TextForm.SetNoFormat(v,p,CultureInfoCurrent.NumberFormat);
		}
    public static string SetNoFormat(int v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
      x.NumberGroupSizes = new int[0];
			return v.ToString("N",x);
		}

		public static string SetNoFormat(short v,int p)
		{
			return TextForm.SetNoFormat(v,p,CultureInfoCurrent.NumberFormat);
		}
    public static string SetNoFormat(short v,int p,NumberFormatInfo i)
		{
			NumberFormatInfo x = (NumberFormatInfo)i.Clone();
			x.NumberDecimalDigits = p;
      x.NumberGroupSizes = new int[0];
			return v.ToString("N",x);
		}

		//********************************

    public static string SetHex(long v,int d)
    {
      // "X" prints negative values as two's complement of the type's width: int -1 gives
      // "FFFFFFFF", short -1 gives "FFFF". PadLeft only widens to d and never truncates: (255,4)
      // gives "00FF", while (0x12345,2) stays "12345".
      return v.ToString("X").PadLeft(d,'0');
    }
    public static string SetHex(int v,int d)
    {
      return v.ToString("X").PadLeft(d,'0');
    }
    public static string SetHex(short v,int d)
    {
      return v.ToString("X").PadLeft(d,'0');
    }
    public static string SetHex(byte v,int d)
    {
      return v.ToString("X").PadLeft(d,'0');
    }

    /// <summary>
    /// Builds the value four bits per recognised hex digit and silently skips any other character.
    /// For example, "0x1F" reads '0', skips 'X', then reads '1' and 'F' to give 31. A '-' is
    /// skipped too, so the result is never negative from a sign. Empty text gives 0. Unlike the Get
    /// parsers, null h throws here.
    /// </summary>
    public static long GetHex(string h)
    {
      long v = 0;

      // Uppercasing lets lower-case digits match the digit table.
      string H = h.ToUpper();
      string d = "0123456789ABCDEF";

      int f = H.Length;
      for (int i=0;i < f;i++)
      {
        char c = H[i];
        int n = d.IndexOf(c);
        if (n != -1)
        {
          // With more than 16 digits, in the default unchecked context, the earliest digits are
          // shifted out of the 64 bits.
          v = (v << 4) + n;
        }
      }

      return v;
    }

		//********************************

		public static void Substitute(ref string t,SortedList h)
		{
			// Replaces each key of h found in t with its value, working from the last sorted key
			// to the first. With ordinal-style string order, a key that extends another sorts
			// after it, so it is replaced first. For example, t="AB A" with {"A":"x","AB":"y"}
			// gives "y x"; going forward would give "xB x". Keys and values must be strings, or
			// the casts throw. Text inserted by one replacement can still be matched by keys
			// handled later.
			int c = h.Count;
			for (int i=c;i > 0;i--)
			{
				int j = i - 1;
				string k = (string)h.GetKey(j);
				// Skips Replace when the key is absent, leaving t as the same string.
				if (t.IndexOf(k) != -1)
				{
					string p = (string)h[k];
					t = t.Replace(k,p);
				}
			}
		}

		//*****************************
		//  Currency Information
		//*****************************

		public static string[] GetCurrencyCodes()
		{
			// Joins the codes with tabs. Trim drops the trailing tab, so Split gives exactly these
			// six codes in this order with no empty last entry. GetCurrencyName and
			// GetCurrencyInfo switch on the same codes, so adding one means changing all three.
			string h = string.Empty;
			h += "USD\t";
			h += "GBP\t";
			h += "EUR\t";
			h += "JPY\t";
			h += "CNY\t";
			h += "HTG\t";

      return h.Trim().Split('\t');
		}

    public static string GetCurrencyName(string code)
    {
			string h = string.Empty;

      // Trimming and uppercasing let " usd" match. A null code throws NullReferenceException.
      switch (code.Trim().ToUpper())
      {
				case "USD" : h = "Dollar";
		      break;
				case "GBP" : h = "Pound";
		      break;
				case "EUR" : h = "Euro";
		      break;
				case "JPY" : h = "Yen";
		      break;
				case "CNY" : h = "Yuan";
		      break;
				case "HTG" : h = "Gourde";
		      break;
				// Blank or whitespace-only input gives an empty name without throwing. Any other
				// unknown code throws.
				case ""    : break;
				default    : throw new Exception("Unknown currency code \"" + code + "\"");
      }

			return h;
    }

    public static NumberFormatInfo GetCurrencyInfo(string code)
    {
			// Each branch returns a property that builds a new NumberFormatInfo, so the caller may
			// change the result freely. Blank input gives the current culture's own currency
			// format.
			NumberFormatInfo i = null;

      switch (code.Trim().ToUpper())
      {
				case ""    : i = CurrencyInfoCurrent;
		                 break;
				case "USD" : i = CurrencyInfoUSD;
		                 break;
				case "GBP" : i = CurrencyInfoGBP;
		                 break;
				case "EUR" : i = CurrencyInfoEUR;
		                 break;
				case "JPY" : i = CurrencyInfoJPY;
		                 break;
				// JPY and CNY get the same symbol and placement, so formatted amounts look the
				// same for both.
				case "CNY" : i = CurrencyInfoCNY;
		                 break;
				case "HTG" : i = CurrencyInfoHTG;
		                 break;
				default    : throw new Exception("Unknown currency code \"" + code + "\"");
      }

			return i;
    }

    //*****************************

    protected class Style
    {
			/// <summary>
			/// Allows surrounding whitespace, a leading or trailing sign, parentheses as negative,
			/// and group separators. It does not allow a decimal point, exponent or currency
			/// symbol.
			/// </summary>
			public static NumberStyles Integer = NumberStyles.AllowLeadingWhite |
			                                     NumberStyles.AllowTrailingWhite |
			                                     NumberStyles.AllowLeadingSign |
			                                     NumberStyles.AllowTrailingSign |
			                                     NumberStyles.AllowParentheses |
			                                     NumberStyles.AllowThousands;

			/// <summary>
			/// Differs from Integer only by also allowing the decimal point.
			/// </summary>
			public static NumberStyles Real = NumberStyles.AllowLeadingWhite |
			                                  NumberStyles.AllowTrailingWhite |
			                                  NumberStyles.AllowLeadingSign |
			                                  NumberStyles.AllowTrailingSign |
			                                  NumberStyles.AllowParentheses |
			                                  NumberStyles.AllowDecimalPoint |
			                                  NumberStyles.AllowThousands;
    }

    /// <summary>
    /// Neither parse style accepts a currency symbol, so Filter removes symbols before parsing.
    /// Only i's symbols are removed: another currency's symbol stays and makes the parse fail,
    /// giving 0. The percent sign is removed without scaling, so "12%" parses as 12, not 0.12.
    /// </summary>
    protected class Filter
    {
		  public static string Text(string t,NumberFormatInfo i)
		  {
			  t = t.Replace(i.CurrencySymbol,string.Empty);
			  t = t.Replace(i.PercentSymbol,string.Empty);

			  return t;
		  }
    }

		//********************************

    public static CultureInfo CultureInfoCurrent
    {
      get
      {
        // Clones on each call, so changes never reach the thread's culture and the NumberFormat
        // can be replaced. Name matching is case-insensitive. For en-US only, percent pattern 1 is
        // used for both signs: "n%" and "-n%", with no space, matching what SetPercent prints.
        // Other cultures keep their own patterns.
        CultureInfo ci = (CultureInfo)CultureInfo.CurrentCulture.Clone();
		if (string.Compare(ci.Name,"en-US",true) == 0)
		{
			NumberFormatInfo nfi = (NumberFormatInfo)ci.NumberFormat.Clone();
			nfi.PercentPositivePattern = 1;
			nfi.PercentNegativePattern = 1;
			ci.NumberFormat = nfi;
		}

        return ci;
      }
    }
    public static NumberFormatInfo CurrencyInfoCurrent
    {
      get
      {
        // A second clone gives callers an instance separate from the one inside the CultureInfo,
        // which CustomCurrency can then change.
        NumberFormatInfo i = (NumberFormatInfo)CultureInfoCurrent.NumberFormat.Clone();

        return i;
      }
    }
    public static NumberFormatInfo CurrencyInfoUSD
    {
      get
      {
        // Starts from the current culture's separators and digit counts; only the symbol and its
        // placement change.
        NumberFormatInfo i = CurrencyInfoCurrent;
        CustomCurrency(i,"$",CustomSymbol.Prefix);

        return i;
      }
    }
    public static NumberFormatInfo CurrencyInfoGBP
    {
      get
      {
        NumberFormatInfo i = CurrencyInfoCurrent;
        CustomCurrency(i,"£",CustomSymbol.Prefix);

        return i;
      }
    }
    public static NumberFormatInfo CurrencyInfoEUR
    {
      get
      {
        NumberFormatInfo i = CurrencyInfoCurrent;
        CustomCurrency(i,"€",CustomSymbol.SpaceSuffix);

        return i;
      }
    }
    public static NumberFormatInfo CurrencyInfoJPY
    {
      get
      {
        NumberFormatInfo i = CurrencyInfoCurrent;
        CustomCurrency(i,"¥",CustomSymbol.Prefix);

        return i;
      }
    }
    public static NumberFormatInfo CurrencyInfoCNY
    {
      get
      {
        NumberFormatInfo i = CurrencyInfoCurrent;
        CustomCurrency(i,"¥",CustomSymbol.Prefix);

        return i;
      }
    }
    public static NumberFormatInfo CurrencyInfoHTG
    {
      get
      {
        NumberFormatInfo i = CurrencyInfoCurrent;
        CustomCurrency(i,"G",CustomSymbol.SpaceSuffix);

        return i;
      }
    }

    //********************************

    public static void CustomCurrency(NumberFormatInfo i,string s,CustomSymbol p)
    {
			// Changes i in place, so i must be writable (a read-only NumberFormatInfo throws
			// InvalidOperationException). The positive pattern is set from .NET's indices: 0 "$n",
			// 1 "n$", 2 "$ n", 3 "n $". The existing negative pattern is mapped to one that keeps
			// its negative style (parentheses, leading minus, or minus beside the number or at the
			// end) while moving the symbol. A p matching no case changes only the symbol.
			i.CurrencySymbol = s;
			switch (p)
			{
				// Symbol before with a space. For example, 0 "($n)" becomes 14 "($ n)" and 1 "-$n"
				// becomes 9 "-$ n".
				case CustomSymbol.PrefixSpace : i.CurrencyPositivePattern = 2;
				                                switch (i.CurrencyNegativePattern)
				                                {
				                                  case 0  : i.CurrencyNegativePattern = 14;
				                                            break;
				                                  case 1  : i.CurrencyNegativePattern = 9;
				                                            break;
				                                  case 2  : i.CurrencyNegativePattern = 12;
				                                            break;
				                                  case 3  : i.CurrencyNegativePattern = 11;
				                                            break;
				                                  case 4  : i.CurrencyNegativePattern = 14;
				                                            break;
				                                  case 5  : i.CurrencyNegativePattern = 12;
				                                            break;
				                                  case 6  : i.CurrencyNegativePattern = 11;
				                                            break;
				                                  case 7  : i.CurrencyNegativePattern = 11;
				                                            break;
				                                  case 8  : i.CurrencyNegativePattern = 12;
				                                            break;
				                                  case 9  : i.CurrencyNegativePattern = 9;
				                                            break;
				                                  case 10 : i.CurrencyNegativePattern = 11;
				                                            break;
				                                  case 11 : i.CurrencyNegativePattern = 11;
				                                            break;
				                                  case 12 : i.CurrencyNegativePattern = 12;
				                                            break;
				                                  case 13 : i.CurrencyNegativePattern = 12;
				                                            break;
				                                  case 14 : i.CurrencyNegativePattern = 14;
				                                            break;
				                                  case 15 : i.CurrencyNegativePattern = 14;
				                                            break;
				                                }

				                                break;

				// Symbol before with no space. For example, 4 "(n$)" becomes 0 "($n)" and 5 "-n$"
				// becomes 1 "-$n".
				case CustomSymbol.Prefix      : i.CurrencyPositivePattern = 0;
				                                switch (i.CurrencyNegativePattern)
				                                {
				                                  case 0  : i.CurrencyNegativePattern = 0;
				                                            break;
				                                  case 1  : i.CurrencyNegativePattern = 1;
				                                            break;
				                                  case 2  : i.CurrencyNegativePattern = 2;
				                                            break;
				                                  case 3  : i.CurrencyNegativePattern = 3;
				                                            break;
				                                  case 4  : i.CurrencyNegativePattern = 0;
				                                            break;
				                                  case 5  : i.CurrencyNegativePattern = 1;
				                                            break;
				                                  case 6  : i.CurrencyNegativePattern = 3;
				                                            break;
				                                  case 7  : i.CurrencyNegativePattern = 3;
				                                            break;
				                                  case 8  : i.CurrencyNegativePattern = 1;
				                                            break;
				                                  case 9  : i.CurrencyNegativePattern = 1;
				                                            break;
				                                  case 10 : i.CurrencyNegativePattern = 3;
				                                            break;
				                                  case 11 : i.CurrencyNegativePattern = 3;
				                                            break;
				                                  case 12 : i.CurrencyNegativePattern = 2;
				                                            break;
				                                  case 13 : i.CurrencyNegativePattern = 3;
				                                            break;
				                                  case 14 : i.CurrencyNegativePattern = 0;
				                                            break;
				                                  case 15 : i.CurrencyNegativePattern = 0;
				                                            break;
				                                }

				                                break;

				// Symbol after with no space. For example, 0 "($n)" becomes 4 "(n$)" and 1 "-$n"
				// becomes 5 "-n$".
				case CustomSymbol.Suffix      : i.CurrencyPositivePattern = 1;
				                                switch (i.CurrencyNegativePattern)
				                                {
				                                  case 0  : i.CurrencyNegativePattern = 4;
				                                            break;
				                                  case 1  : i.CurrencyNegativePattern = 5;
				                                            break;
				                                  case 2  : i.CurrencyNegativePattern = 5;
				                                            break;
				                                  case 3  : i.CurrencyNegativePattern = 5;
				                                            break;
				                                  case 4  : i.CurrencyNegativePattern = 4;
				                                            break;
				                                  case 5  : i.CurrencyNegativePattern = 5;
				                                            break;
				                                  case 6  : i.CurrencyNegativePattern = 6;
				                                            break;
				                                  case 7  : i.CurrencyNegativePattern = 7;
				                                            break;
				                                  case 8  : i.CurrencyNegativePattern = 5;
				                                            break;
				                                  case 9  : i.CurrencyNegativePattern = 5;
				                                            break;
				                                  case 10 : i.CurrencyNegativePattern = 7;
				                                            break;
				                                  case 11 : i.CurrencyNegativePattern = 7;
				                                            break;
				                                  case 12 : i.CurrencyNegativePattern = 5;
				                                            break;
				                                  case 13 : i.CurrencyNegativePattern = 6;
				                                            break;
				                                  case 14 : i.CurrencyNegativePattern = 4;
				                                            break;
				                                  case 15 : i.CurrencyNegativePattern = 4;
				                                            break;
				                                }

				                                break;

				// Symbol after with a space. For example, 0 "($n)" becomes 15 "(n $)" and 1 "-$n"
				// becomes 8 "-n $".
				case CustomSymbol.SpaceSuffix : i.CurrencyPositivePattern = 3;
				                                switch (i.CurrencyNegativePattern)
				                                {
				                                  case 0  : i.CurrencyNegativePattern = 15;
				                                            break;
				                                  case 1  : i.CurrencyNegativePattern = 8;
				                                            break;
				                                  case 2  : i.CurrencyNegativePattern = 8;
				                                            break;
				                                  case 3  : i.CurrencyNegativePattern = 13;
				                                            break;
				                                  case 4  : i.CurrencyNegativePattern = 15;
				                                            break;
				                                  case 5  : i.CurrencyNegativePattern = 8;
				                                            break;
				                                  case 6  : i.CurrencyNegativePattern = 13;
				                                            break;
				                                  case 7  : i.CurrencyNegativePattern = 10;
				                                            break;
				                                  case 8  : i.CurrencyNegativePattern = 8;
				                                            break;
				                                  case 9  : i.CurrencyNegativePattern = 8;
				                                            break;
				                                  case 10 : i.CurrencyNegativePattern = 10;
				                                            break;
				                                  case 11 : i.CurrencyNegativePattern = 13;
				                                            break;
				                                  case 12 : i.CurrencyNegativePattern = 8;
				                                            break;
				                                  case 13 : i.CurrencyNegativePattern = 13;
				                                            break;
				                                  // Falls through, so both parenthesised forms become
				                                  // 15 "(n $)".
				                                  case 14 :
				                                  case 15 : i.CurrencyNegativePattern = 15;
				                                            break;
				                                }

				                                break;
			}
    }

    //********************************
  }
}

namespace Library
{
  /// <summary>
  /// Pairs a currency code with its display name. Construction throws for an unknown code, because
  /// GetCurrencyName does.
  /// </summary>
  public class CurrencyItem
  {
    public string CurrencyCode;
    public string CurrencyName;

    public CurrencyItem(string c_code)
		{
			string c_name = TextForm.GetCurrencyName(c_code);

			// Stores the code as given, while the name lookup trimmed and uppercased it: " usd "
			// keeps that code but gets the name "Dollar".
			CurrencyCode = c_code;
			CurrencyName = c_name;
    }

    public override string ToString()
    {
      // Returns the name so lists show it. A blank code gives empty text.
      return CurrencyName;
    }
  }
}

namespace Library
{
  /// <summary>
  /// The base Integer and Real return empty text. Dollar and Percent route into Real, so a subclass
  /// that overrides Integer and Real also gets money and percent output.
  /// </summary>
  public abstract class NumberToText
  {
    public NumberToText()
    {}

    //********************************

    public virtual string Integer(int v)
    {
      return string.Empty;
    }

    public virtual string Real(decimal v,int p)
    {
      return string.Empty;
    }

    public virtual string Dollar(decimal v)
    {
      // Fixes two fraction digits. With the English subclass, 12.5 gives "Twelve and 50/100".
      return Dollar(v,2);
    }

    public virtual string Dollar(decimal v,int p)
    {
      return Real(v,p);
    }

    public virtual string Percent(decimal v,int p)
    {
      // Neither scales nor adds a percent word: v is spelled as it is.
      return Real(v,p);
    }

    //********************************

    public static NumberToText FromLangKey(string key)
		{
			NumberToText toText = null;

			string l_key = string.Empty;
			string c_key = string.Empty;
			// The first out value picks the language: "fr", after trimming and ignoring case,
			// gives the French class. Any other value, including empty, gives English, so the
			// result is never null.
			LangKeyUtil.Parse(key,out l_key,out c_key);

			switch (l_key.Trim().ToLower())
			{
				case "fr" : toText = new NumberToText_fr();
					          break;
				default   : toText = new NumberToText_en();
					          break;
			}

			return toText;
		}

    //********************************
  }
}

namespace Library
{
  /// <summary>
  /// Spells numbers as capitalised words joined by single spaces, with no hyphens and no "and"
  /// inside the integer part.
  /// </summary>
  public class NumberToText_en : NumberToText
  {
		/// <summary>
		/// Indexed directly for 0 to 19, and also by the hundreds digit 1 to 9.
		/// </summary>
		private string[] One;
		/// <summary>
		/// Indexed by the tens digit for values 20 to 99.
		/// </summary>
		private string[] Ten;
		private string Hundred;
		private string Thousand;
		private string Million;

    public NumberToText_en() : base()
    {
      //**********
      //  One
      //**********

      One = new string[20]
      {
        "Zero",
        "One",
        "Two",
        "Three",
        "Four",
        "Five",
        "Six",
        "Seven",
        "Eight",
        "Nine",
        "Ten",
        "Eleven",
        "Twelve",
        "Thirteen",
        "Fourteen",
        "Fifteen",
        "Sixteen",
        "Seventeen",
        "Eighteen",
        "Nineteen"
      };

      //**********
      //  Ten
      //**********

      Ten = new string[10]
      {
        "Zero",
        "Ten",
        "Twenty",
        "Thirty",
        "Forty",
        "Fifty",
        "Sixty",
        "Seventy",
        "Eighty",
        "Ninety"
      };

      Hundred  = "Hundred";
      Thousand = "Thousand";
      Million  = "Million";
    }

    //********************************

    public override string Integer(int v)
    {
      string output = string.Empty;

      //**********

      if (v < 0)
      {
        // For v below -999999, millions and remainder are negated separately, because -v overflows
        // for int.MinValue. For int.MinValue, -(v/1000000) is 2147 and -(v%1000000) is 483648,
        // giving "Minus Two Thousand One Hundred Forty Seven Million Four Hundred Eighty Three
        // Thousand Six Hundred Forty Eight".
        return "Minus " + (v < -999999 ? Integer(-(v / 1000000)) + " " + Million + (v % 1000000 != 0 ? " " + Integer(-(v % 1000000)) : string.Empty) : Integer(-v));
      }

      if (v > 999999)
      {
        // Groups are taken from largest to smallest, each removing its part from v. The millions
        // count is at most 2147, which the recursive call handles through the thousands branch.
        // For example, 1234567 gives "One Million Two Hundred Thirty Four Thousand Five Hundred
        // Sixty Seven".
        output += (output.Length > 0 ? " " : string.Empty) + Integer(v / 1000000) + " " + Million;
        v %= 1000000;
      }

      if (v > 999)
      {
        output += (output.Length > 0 ? " " : string.Empty) + Integer(v / 1000) + " " + Thousand;
        v %= 1000;
      }

      if (v > 99)
      {
        output += (output.Length > 0 ? " " : string.Empty) + One[v / 100] + " " + Hundred;
        v %= 100;
      }

      // One.Length - 1 is 19, so 20 to 99 take a tens word, while 10 to 19 fall through to One.
      if (v > One.Length - 1)
      {
        output += (output.Length > 0 ? " " : string.Empty) + Ten[v / 10];
        v %= 10;
      }

      // "Zero" is written only when nothing else was: 0 gives "Zero", and 1000 gives "One
      // Thousand", not "One Thousand Zero".
      if ((v > 0) || (output.Length == 0))
      {
        output += (output.Length > 0 ? " " : string.Empty) + One[v];
      }

      //**********

      return output;
    }

    //********************************

    public override string Real(decimal v,int p)
    {
      string output = string.Empty;

      //**********

			if (v < 0)
			{
				// The sign is handled once and the absolute value spelled: -0.5 with p=2 gives
				// "Minus Zero and 50/100".
				return "Minus " + Real(-v,p);
			}

			// The explicit decimal-to-int cast drops the fraction toward zero and throws
			// OverflowException outside the int range.
			int v_int = (int)v;
			output += Integer(v_int);

			if (p > 0)
			{
				// The fraction is truncated, not rounded: 12.345 with p=2 gives 34.5, cast to 34,
				// so "Twelve and 34/100". PadLeft keeps leading zeros, so 12.05 gives "05/100".
				decimal v_dec = v - (decimal)v_int;
				// Math.Pow returns a double, converted to decimal; for p=2 it prints as "100".
				decimal d     = (decimal)System.Math.Pow(10,p);

				output += " and " + ((int)(v_dec * d)).ToString().PadLeft(p,'0') + "/" + d.ToString();
			}

      //**********

      return output;
    }
  }
}
