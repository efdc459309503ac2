/*
 * Test names the type a text looks like, trying in order a whole number, a number with a point,
 * True or False, then the dates in DateFormats, and falling back to "String". Data turns a text
 * into a value of a named type through MyConvert, and Text turns a value back into text the same
 * way.
 */
using System;
using System.Globalization;

namespace Library
{
	// Guesses the type that a text stands for, and makes the typed value.
	public class AutoType
	{
		public static readonly string[] DateFormats = new string[] {
			"yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm", "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt"
		};

		public static string Test(string t)
		{
			if (t == null) return "String";
			string s = t.Trim();
			// Text with blanks around it stays a String, so the blanks are not lost when the value
			// is made again.
			if (s.Length == 0 || s.Length != t.Length) return "String";
			long l;
			if (long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
			{
				// A leading zero, as in "007" or "-05", keeps the text a String so that its digits
				// survive; "0" alone is still an Int32.
				if (s.Length > 1 && (s[0] == '0' || s.StartsWith("-0"))) return "String";
				// For example, "3000000000" is above int.MaxValue, so it is an Int64.
				return (l >= int.MinValue && l <= int.MaxValue) ? "Int32" : "Int64";
			}
			decimal m;
			// The point must follow at least one character, so ".5" stays a String while "-.5" and
			// "1.5" are Decimal.
			if (s.IndexOf('.') > 0 && decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out m))
				return "Decimal";
			if (string.Compare(s, "True", true) == 0 || string.Compare(s, "False", true) == 0) return "Boolean";
			DateTime d;
			if (s.Length >= 8 && DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return "DateTime";
			return "String";
		}

		public static object Data(string t)
		{
			return Data(t, Test(t));
		}

		public static object Data(string t, string type)
		{
			// Names not listed here, such as "String", give the text back unchanged, and "Integer"
			// is read as an Int64.
			switch (type)
			{
				case "Int16": return MyConvert.ToInt16(t);
				case "Int32": return MyConvert.ToInt32(t);
				case "Int64": return MyConvert.ToInt64(t);
				case "Integer": return MyConvert.ToInt64(t);
				case "Single": return MyConvert.ToSingle(t);
				case "Double": return MyConvert.ToDouble(t);
				case "Decimal": return MyConvert.ToDecimal(t);
				case "Boolean": return MyConvert.ToBoolean(t);
				case "DateTime": return MyConvert.ToDateTime(t);
				case "Null": return null;
				default: return t;
			}
		}

		// the text of a value, as Data reads it back
		public static string Text(object o)
		{
			return MyConvert.ToString(o);
		}
	}
}
