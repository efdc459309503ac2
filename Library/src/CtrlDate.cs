using System;
using System.Globalization;
using System.Windows.Forms;

namespace Library
{
	public enum CtrlDateStyle
	{
		Short,
		Long,
		Custom
	}

	/// <summary>
	/// A date entry box. Setting Text (also to its own value, to take what was typed) parses it
	/// with the box's pattern or the culture's date forms; an empty text is the null value when
	/// AllowNull is set, and text that is no date leaves the last value in place.
	/// </summary>
	public class CtrlDate : TextBox
	{
		private DateTimeFormatInfo info = DateTimeFormatInfo.CurrentInfo;
		private DateTime my_value = DateTime.Today;
		private bool my_null;
		public CtrlDateStyle Style = CtrlDateStyle.Short;
		public string CustomPattern = string.Empty;
		public bool AllowNull;

		public void SetFormInfo(DateTimeFormatInfo i)
		{
			info = i;
		}

		protected virtual string Pattern
		{
			get
			{
				switch (Style)
				{
					case CtrlDateStyle.Long: return info.LongDatePattern;
					case CtrlDateStyle.Custom: if (CustomPattern.Length > 0) return CustomPattern; break;
				}
				return info.ShortDatePattern;
			}
		}

		public DateTime Value
		{
			get { return my_value; }
			set
			{
				my_value = value;
				my_null = false;
				base.Text = my_value.ToString(Pattern, info);
			}
		}

		public bool NullValue
		{
			get { return my_null; }
			set
			{
				my_null = value && AllowNull;
				base.Text = my_null ? string.Empty : my_value.ToString(Pattern, info);
			}
		}

		public override string Text
		{
			get { return base.Text; }
			set
			{
				string t = (value == null) ? string.Empty : value.Trim();
				DateTime d;
				if (t.Length == 0 && AllowNull) NullValue = true;
				else if (Parse(t, out d)) Value = d;
				else NullValue = my_null;
			}
		}

		protected virtual bool Parse(string t, out DateTime d)
		{
			return DateTime.TryParseExact(t, Pattern, info, DateTimeStyles.AllowWhiteSpaces, out d)
				|| DateTime.TryParse(t, info, DateTimeStyles.AllowWhiteSpaces, out d);
		}
	}

	/// <summary>A credit card's expiry (month and year) entry box, as MM/yy, between MinYear and MaxYear.</summary>
	public class CtrlCCExpire : CtrlDate
	{
		public static int MinYear = DateTime.Today.Year;
		public static int MaxYear = DateTime.Today.Year + 20;

		public CtrlCCExpire()
		{
			Style = CtrlDateStyle.Custom;
			CustomPattern = "MM/yy";
		}

		protected override bool Parse(string t, out DateTime d)
		{
			string[] formats = { "MM/yy", "M/yy", "MM/yyyy", "M/yyyy", "MMyy" };
			// two-digit years fall in the window that ends at MaxYear ("30" is 2030, not 1930)
			CultureInfo c = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			c.DateTimeFormat.Calendar.TwoDigitYearMax = MaxYear;
			bool ok = DateTime.TryParseExact(t, formats, c, DateTimeStyles.None, out d);
			return ok && d.Year >= MinYear && d.Year <= MaxYear;
		}
	}
}
