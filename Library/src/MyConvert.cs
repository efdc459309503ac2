/*
 * Converts values to and from text with the invariant culture, so stored settings read the same
 * under any locale. Numeric getters parse strings as decimal first, then narrow them with Convert;
 * blank text, null and DBNull give the type's zero.
 */
using System;
using System.Globalization;

namespace Library
{
	// Culture-free conversions; a null (a missing key) gives "", 0, false or DateTime.MinValue.
	public class MyConvert
	{
		private static readonly IFormatProvider inv = CultureInfo.InvariantCulture;

		public static string ToString(object o)
		{
			if (o == null || o is DBNull) return string.Empty;
			if (o is DateTime)
			{
				DateTime d = (DateTime)o;
				// A value with zero time of day is written date-only.
				if (d.TimeOfDay.Ticks == 0) return d.ToString("yyyy-MM-dd", inv);
				return d.ToString("yyyy-MM-dd HH:mm:ss", inv);
			}
			if (o is bool) return ((bool)o) ? "True" : "False";
			// "R" keeps enough digits for the float or double to parse back to the same value.
			if (o is float) return ((float)o).ToString("R", inv);
			if (o is double) return ((double)o).ToString("R", inv);
			if (o is IConvertible) return ((IConvertible)o).ToString(inv);
			return o.ToString();
		}

		private static bool Empty(object o)
		{
			return o == null || o is DBNull || (o is string && ((string)o).Trim().Length == 0);
		}

		private static object Number(object o)
		{
			// Float style allows a sign, decimal point and exponent, so "1e3" gives 1000; Convert
			// then rounds to even, so "2.5" gives 2 and "3.5" gives 4 in ToInt32, and out-of-range
			// values throw OverflowException.
			if (o is string) return decimal.Parse(((string)o).Trim(), NumberStyles.Float, inv);
			if (o is bool) return ((bool)o) ? 1 : 0;
			return o;
		}

		public static short ToInt16(object o) { return Empty(o) ? (short)0 : Convert.ToInt16(Number(o), inv); }
		public static int ToInt32(object o) { return Empty(o) ? 0 : Convert.ToInt32(Number(o), inv); }
		public static long ToInt64(object o) { return Empty(o) ? 0L : Convert.ToInt64(Number(o), inv); }
		public static byte ToByte(object o) { return Empty(o) ? (byte)0 : Convert.ToByte(Number(o), inv); }
		public static decimal ToDecimal(object o) { return Empty(o) ? 0m : Convert.ToDecimal(Number(o), inv); }

		public static float ToSingle(object o)
		{
			if (Empty(o)) return 0f;
			if (o is string) return float.Parse(((string)o).Trim(), NumberStyles.Float, inv);
			return Convert.ToSingle(Number(o), inv);
		}

		public static double ToDouble(object o)
		{
			if (Empty(o)) return 0d;
			if (o is string) return double.Parse(((string)o).Trim(), NumberStyles.Float, inv);
			return Convert.ToDouble(Number(o), inv);
		}

		public static bool ToBoolean(object o)
		{
			if (Empty(o)) return false;
			if (o is string)
			{
				string s = ((string)o).Trim();
				if (string.Compare(s, "True", true) == 0 || string.Compare(s, "Yes", true) == 0) return true;
				if (string.Compare(s, "False", true) == 0 || string.Compare(s, "No", true) == 0) return false;
				// Other text must be a number, nonzero being true: "2" gives true, "0.0" false,
				// "maybe" throws FormatException.
				return decimal.Parse(s, NumberStyles.Float, inv) != 0m;
			}
			return Convert.ToBoolean(o, inv);
		}

		public static char ToChar(object o)
		{
			// Blank text is not special here: " " gives a space, and only the first character of
			// longer text is kept.
			if (o == null || o is DBNull) return '\0';
			if (o is string) return (((string)o).Length == 0) ? '\0' : ((string)o)[0];
			return Convert.ToChar(o, inv);
		}

		public static DateTime ToDateTime(object o)
		{
			if (Empty(o)) return DateTime.MinValue;
			if (o is string)
			{
				string s = ((string)o).Trim();
				DateTime d;
				// The listed exact formats are tried first; any other text falls back to a general
				// invariant parse, which throws FormatException when it fails.
				if (DateTime.TryParseExact(s, AutoType.DateFormats, inv, DateTimeStyles.None, out d)) return d;
				return DateTime.Parse(s, inv);
			}
			return Convert.ToDateTime(o, inv);
		}
	}
}
