/*
 * Builds the text that fills tokens in a pre-formatted print layout: descriptions of indexed
 * interest methods, sample calculation rows and summaries of yearly escalation rates. The method
 * codes PTP, MA, DA and MS choose the sample index changes. ExampleSP500Rate and ExampleIndexRate
 * each return one tab-separated table row, turned into \tab and \par control words. Each takes a
 * type code by ref from the caller, so a heading line is added only when the kind of table
 * changes. EscalateRate reads a yearly rate array from a Packet, sets one token per year and
 * groups runs of equal rates into two summary sentences.
 */
using System;
using System.Collections;
using Library;

namespace EIAPrint
{
	public partial class EIAPrint : ProdPrint
	{
		// The print class writes to a pre-formatted layout. Conditional text is
		// inserted when the replacement text has a length greater than zero.

		private void Conditional(Template layout, string tkey, string tdata)
		{
			// Only text with non-whitespace content replaces the token; empty or blank text leaves
			// the layout's token untouched. Trim requires tdata to be non-null.
			if (tdata.Trim().Length != 0)
				layout.SubToken(tkey, tdata); 
		}

		private string ExampleDescription(string m_calc, string m_name, string t_factor,
			decimal i_fixed, decimal i_part, decimal i_spread, decimal i_base_int, decimal i_base, decimal i_cap_int, decimal i_cap, decimal i_guar)
		{
			//
			// This routine provides the description of the indexed method and interest rate
			// calculation including the participation rate, spread and cap.
			//

			string description = String.Empty;
			
			// A method code not listed here returns an empty string.
			switch (m_calc)
			{
				case "PTP":
				case "MA":
				case "DA":
					description = "The " + m_name + " has a";
					
					string q1 = String.Empty;
					// q1 starts empty and becomes " and" once a clause is written, so later
					// clauses are joined with "and". With part 80, spread 0 and cap 10, the text
					// is the participation clause, then " and Cap of" with the cap. If no clause
					// applies, the result is "The <name> has a."
					if (i_part != 100)
					{
						description += q1 + " " + TextForm.SetPercent(i_part, 2) + " Participation Rate";
						q1 = " and";
					}

					if (i_spread != 0)
					{
						description += q1 + " " + TextForm.SetPercent(i_spread, 2) + " Index " + t_factor;
						q1 = " and";
					}

					// A cap of 0 or 100 is left out of the text.
					if (i_cap != 0 & i_cap != 100)
					{
						description += q1 + " Cap of " + TextForm.SetPercent(i_cap, 2);
						q1 = " and";
					}

					description += ".";
					break;

				case "MS":
					description = "The " + m_name + " has a";

					string q2 = String.Empty;
					// The monthly-sum method describes only the monthly cap, taken from i_cap_int.
					if (i_cap_int != 0)
					{
						description += q2 + " " + TextForm.SetPercent(i_cap_int, 2) + " Cap per month";
					}

					description += ".";
					break;
			}
			return description;
		}


		/// <summary>
		/// Splits a name into two heading lines at the space nearest its middle; on a tie the
		/// earlier space wins because the comparison is strict. For "Monthly Sum Cap" (length 15,
		/// middle 7) the spaces are at 7 and 11, giving "Monthly" and "Sum Cap". With no space, the
		/// second line stays empty.
		/// </summary>
		private string [] ExampleHeading(string m_name)
		{
			string[] heading = {String.Empty, String.Empty};
			int space = -1;
			int terms = m_name.Length;

			for (int i = 0; i < terms; i++)
				if (m_name[i] == ' ')
					if (space == -1 || Math.Abs(i - terms / 2) < Math.Abs(space - terms / 2))
						space = i;

			if (space == -1)
				heading[0] = m_name;

			else
			{
				heading[0] = m_name.Substring(0, space);
				heading[1] = m_name.Substring(space + 1);
			}
			return heading;
		}


		private string ExampleSP500Rate(ref int type, string m_calc, string m_name, string t_growth)
		{
			//
			// The S&P rate is the change between two index points using the selected method.
			// The type determines if example table heading needs to be changed.
			//

			string description = String.Empty;
			// Stays -1 for an unknown method. Then type is set to -1, no heading case matches, and
			// an empty string is returned.
			int code = -1;

			// These PTP sample changes are overwritten by each other case. The third sample is
			// zero in every case.
			decimal eg1 = 0.0821M;
			decimal eg2 = -0.2765M;
			decimal eg3 = 0.0000M;
			decimal eg4 = 0.0159M;

			switch (m_calc)
			{
				case "PTP":
					description =
						"\t" + m_name +
						"\t" + TextForm.SetPercent(eg1, 2) +
						"\t" + TextForm.SetPercent(eg2, 2) +
						"\t" + TextForm.SetPercent(eg3, 2) +
						"\t" + TextForm.SetPercent(eg4, 2) +
						"\twhere\tA = Ending Value";
					
					code = 0;
					break;

				case "MA":
					eg1 = 0.0522M;
					eg2 = -0.1741M;
					eg3 = 0.0000M;
					eg4 = 0.0701M;
					
					description =
						"\t" + m_name +
						"\t" + TextForm.SetPercent(eg1, 2) +
						"\t" + TextForm.SetPercent(eg2, 2) +
						"\t" + TextForm.SetPercent(eg3, 2) +
						"\t" + TextForm.SetPercent(eg4, 2) +
						"\twhere\tA = Monthly Average Value";

					code = 0;
					break;

				case "DA":
					eg1 = 0.0491M;
					eg2 = -0.1636M;
					eg3 = 0.0000M;
					eg4 = 0.0693M;
					
					description =
						"\t" + m_name +
						"\t" + TextForm.SetPercent(eg1, 2) +
						"\t" + TextForm.SetPercent(eg2, 2) +
						"\t" + TextForm.SetPercent(eg3, 2) +
						"\t" + TextForm.SetPercent(eg4, 2) +
						"\twhere\tA = Daily Average Value";

					code = 0;
					break;

				case "MS":
					eg1 = 0.0715M;
					eg2 = -0.3116M;
					eg3 = 0.0000M;
					eg4 = -0.0073M;
					
					description =
						"\t" + m_name +
						"\t" + TextForm.SetPercent(eg1, 2) +
						"\t" + TextForm.SetPercent(eg2, 2) +
						"\t" + TextForm.SetPercent(eg3, 2) +
						"\t" + TextForm.SetPercent(eg4, 2) +
						"\twhere\tA = End-of-month Value\r\n\t\t\t\t\t\t\tB = Beginning-of-month Value";

					code = 1;
					break;
			}

			// The caller keeps type between calls, so the explanatory heading is written only for
			// the first row or when switching between the end-value methods (0) and the
			// monthly-sum method (1). Starting with any value other than 0 or 1 makes the first
			// row carry its heading.
			if (type != code)
			{
				type = code;

				switch (type)
				{
					case 0:
						description =
							"\r\nPercentage Increase in the Index Value (Index " + t_growth + "):  Index " + t_growth + " = (A - Beginning Value) / Beginning Value" +
							"\r\n" + description;
						break;

					case 1:
						description =
							"\r\nMonthly Sum is the sum of the Index " + t_growth + " for each month of the term:  Index " + t_growth + " = (A - B) / B subject to maximum cap" +
							"\r\n" + description;
						break;
				}
			}

			// Replacing runs after the heading is added, so the heading's line breaks also become
			// paragraph marks.
			return description.Replace("\t", "\\tab ").Replace("\r\n", "\\par ");
		}


		private string ExampleIndexRate(ref int type, string m_calc, string m_name, string t_growth, string t_factor,
			decimal i_fixed, decimal i_part, decimal i_spread, decimal i_base, decimal i_cap)
		{
			//
			// This routine provides the description of the indexed method and interest rate
			// calculation including the participation rate, spread and cap.
			//
			// The SEC wants a sample calculation that shows positive, negative and capped results
			// for the 3-months, 6-months and 12-months terms. This routine provides an example of
			// three terms and shows results for the example S&P rates.
			//

			string description = String.Empty;
			int code = -1;

			decimal ir1 = 0.0000M;
			decimal ir2 = 0.3000M;
			decimal ir3 = 0.0000M;
			decimal ir4 = 0.0200M;

			switch (m_calc)
			{
				case "PTP":
					// Each sample rate is (index change − spread) × participation / 100, raised to
					// at least i_base and then limited to i_cap. With spread 0, part 50, base 0
					// and cap 0.03: 0.0821 gives 0.04105, capped to 0.03; −0.2765 gives −0.13825,
					// raised to 0.
					ir1 = Math.Min(i_cap, Math.Max(i_base, ((0.0821M - i_spread) * i_part / 100)));
					ir2 = Math.Min(i_cap, Math.Max(i_base, ((-0.2765M - i_spread) * i_part / 100)));
					ir3 = Math.Min(i_cap, Math.Max(i_base, ((0.0000M - i_spread) * i_part / 100)));
					ir4 = Math.Min(i_cap, Math.Max(i_base, ((0.0159M - i_spread) * i_part / 100)));

					description =
						"\t" + m_name +
						"\t" + TextForm.SetPercent(ir1, 2) +
						"\t" + TextForm.SetPercent(ir2, 2) +
						"\t" + TextForm.SetPercent(ir3, 2) +
						"\t" + TextForm.SetPercent(ir4, 2);

					code = 0;
					break;

				case "MA":
					ir1 = Math.Min(i_cap, Math.Max(i_base, ((0.0522M - i_spread) * i_part / 100)));
					ir2 = Math.Min(i_cap, Math.Max(i_base, ((-0.1741M - i_spread) * i_part / 100)));
					ir3 = Math.Min(i_cap, Math.Max(i_base, ((0.0000M - i_spread) * i_part / 100)));
					ir4 = Math.Min(i_cap, Math.Max(i_base, ((0.0701M - i_spread) * i_part / 100)));

					description =
						"\t" + m_name +
						"\t" + TextForm.SetPercent(ir1, 2) +
						"\t" + TextForm.SetPercent(ir2, 2) +
						"\t" + TextForm.SetPercent(ir3, 2) +
						"\t" + TextForm.SetPercent(ir4, 2);

					code = 0;
					break;

				case "DA":
					ir1 = Math.Min(i_cap, Math.Max(i_base, ((0.0491M - i_spread) * i_part / 100)));
					ir2 = Math.Min(i_cap, Math.Max(i_base, ((-0.1636M - i_spread) * i_part / 100)));
					ir3 = Math.Min(i_cap, Math.Max(i_base, ((0.0000M - i_spread) * i_part / 100)));
					ir4 = Math.Min(i_cap, Math.Max(i_base, ((0.0693M - i_spread) * i_part / 100)));

					description =
						"\t" + m_name +
						"\t" + TextForm.SetPercent(ir1, 2) +
						"\t" + TextForm.SetPercent(ir2, 2) +
						"\t" + TextForm.SetPercent(ir3, 2) +
						"\t" + TextForm.SetPercent(ir4, 2);

					code = 0;
					break;

				case "MS":
					ir1 = Math.Min(i_cap, Math.Max(i_base, ((0.0715M - i_spread) * i_part / 100)));
					ir2 = Math.Min(i_cap, Math.Max(i_base, ((-0.3116M - i_spread) * i_part / 100)));
					ir3 = Math.Min(i_cap, Math.Max(i_base, ((0.0000M - i_spread) * i_part / 100)));
					ir4 = Math.Min(i_cap, Math.Max(i_base, ((-0.0073M - i_spread) * i_part / 100)));

					description =
						"\t" + m_name +
						"\t" + TextForm.SetPercent(ir1, 2) +
						"\t" + TextForm.SetPercent(ir2, 2) +
						"\t" + TextForm.SetPercent(ir3, 2) +
						"\t" + TextForm.SetPercent(ir4, 2);

					code = 1;
					break;
			}

			// Uses the same heading rule as ExampleSP500Rate, based on the caller's type variable.
			if (type != code)
			{
				type = code;
				
				switch (type)
				{
					case 0:
						description =
							"\r\nIndexed Interest Rate (IIR):  IIR = (Index " + t_growth + " - Index " + t_factor + ") * Participation Rate subject to a maximum cap and minimum base interest rate" +
							"\r\n" + description;
						break;

					case 1:
						description =
							"\r\nMonthly Sum IIR:  IIR is subject to a minimum base interest rate." +
							"\r\n" + description;
						break;
				}
			}

			return description.Replace("\t", "\\tab ").Replace("\r\n", "\\par ");
		}

		private void EscalateRate(Packet data, string name, Template layout)
		{
			//
			// Readjust escalation rates for layout to allow printing reduced
			// number of columns and to conserve paper.
			//

			if (data.TestArray(name))
			{
				ArrayList rates = new ArrayList();
				EscRateBand band = null;

				// Each year gets its own token, "$<name>_<year>", with years numbered from 1.
				for (int i = 0; i < data.SizeArray(name); i++)
				{
					int year = i + 1;
					decimal rate = data.GetDecimal(name, i);

					// A zero rate is formatted with no decimals; other rates use two.
					string value = TextForm.SetPercent(0, 0);

					if (rate != 0)
						value = TextForm.SetPercent(rate, 2);

					layout.SubToken("$" + name + "_" + year.ToString(), value);

					// A new band starts whenever the rate changes, and the finished band is
					// stored. Rates 3,3,3,2,2 give bands (3, year 1, count 3) and (2, year 4,
					// count 2).
					if (band == null || rate != band.rate)
					{
						if (band != null)
							rates.Add(band);

						band = new EscRateBand();

						band.rate = rate;
						band.year = year;
						band.count = 1;
					}
					else band.count++;
				}

				// Only the last band is dropped when its rate is zero, so trailing zero years are
				// left out of both sentences. Zero bands earlier in the array are kept.
				if (band.rate != 0)
					rates.Add(band);

				//
				// Description
				//

				string dtext = String.Empty;
				string etext = String.Empty;

				// The lookups below assume that no band ends after year fifteen.
				string[] terms =
					{
					"One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten",
					"Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen"};

				for (int e = 0; e < rates.Count; e++)
				{
					EscRateBand b = (EscRateBand) rates[e];
					string data1 = TextForm.SetPercent(0, 0);
					string terms1 = terms[b.year - 1].ToLower();
					// The band's last year is year + count − 1, and one more is subtracted to
					// index the zero-based array.
					string terms4 = terms[b.year + b.count - 2].ToLower();

					if (b.rate != 0)
						data1 = TextForm.SetPercent(b.rate, 2);

					if (dtext.Length > 0)
						dtext += ", ";

					// The first band reads "X for the first N years", the second "followed by Y",
					// the last of three or more "and Z". The example bands give "3% for the first
					// three years, followed by 2%".
					if (e == 0)
						dtext += data1 + " for the first " + terms[b.count - 1].ToLower() + " years";
					else if (e == 1)
						dtext += "followed by " + data1;
					else if (e == rates.Count - 1)
						dtext += "and " + data1;
					else dtext += data1;

					if (etext.Length > 0)
						etext += ", ";

					// Multi-year bands give a range such as "in terms four through five"; a single
					// year gives "in term four".
					if (b.count > 1)
						etext += data1 + " in terms " + terms1 + " through " + terms4;

					else etext += data1 + " in term " + terms1;
				}

				layout.SubToken("$" + name + "Note", dtext);
				layout.SubToken("$" + name + "Describe", etext);
			}
		}

		/// <summary>
		/// One run of consecutive years with the same rate: the rate, its first year (counting from
		/// 1) and how many years it covers.
		/// </summary>
		private class EscRateBand							// used to track escalator rates
		{
			public EscRateBand()
			{
				rate  = 0.0M;
				year  = 0;
				count = 0;
			}
			public decimal rate;
			public int year;
			public int count;
		}
	}
}
