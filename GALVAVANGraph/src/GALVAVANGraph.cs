/*
 * Builds one of three named annuity graphs for a client and fills the graph's description with
 * matching explanatory text. DoGraph checks the requested graph name against the comma-separated
 * GraphList from the output packet, sets up the backdrop and title from the style and theme
 * options, and reads the age limits and the BOY flag into fields. It then formats the summary
 * figures the narrative needs. For Style 0 it draws the bars, areas and lines itself into a
 * ChartList, using ChartHeading and ChartAxis. For any other style it adds named series to the
 * graph and lets the graph pick its own columns and rows.
 */
using System;
using System.Drawing;
using System.Collections;

namespace GALVAVANGraph
{
	/// <summary>
	/// The age fields and BOY are set again on every DoGraph call, so an instance keeps the values
	/// from its most recent call between calls.
	/// </summary>
	public class GALVAVANGraph : Library.ProdGraph
	{
		public GALVAVANGraph() 
		{
			// The version, comment and path come from the assembly's own info object, so the graph
			// reports the build it was loaded from.
			Library.AssemblyInfo info =  new Library.AssemblyInfo();
			VNum		= info.Version.ToString();
			Comment		= info.Description;
			RPath		= info.RPath;
			VNum		= "1";
		}

		/// <summary>
		/// True when the output packet's BOY flag is set; it selects the underscore-prefixed series
		/// and a column offset of zero.
		/// </summary>
		private bool	BOY;
		private int		AgeStart;
		private int		AgeStop;
		/// <summary>
		/// Age that splits the first span, AgeStart to AgeBreak, from the second span, AgeBreak to
		/// AgeExpire; both spans exclude their upper end.
		/// </summary>
		private int		AgeBreak;
		private int		AgeExpire;

		public override void DoGraph(Library.ProdProfile Profile, Library.Packet DataPerson, Library.Packet DataIn, Library.Packet DataOut, Library.Packet DataOption, Library.Graph TheGraph)
		{
			string	name;
			// The match is case-insensitive, and an empty or missing graph option throws before
			// any drawing starts.
			name = DataOption.GetString("Graph").Trim();
			if (name.Length > 0)
			{
				string	graphList;
				graphList = DataOut.GetString("GraphList").Trim();
				if (graphList.Length > 0)
				{
					// The list is upper-cased and split on commas only, so
					// "accountvalue,totalpaid" accepts a Graph option of "TotalPaid". Spaces
					// around an entry are kept, so " TOTALPAID" would not match.
					if (new ArrayList(graphList.ToUpper().Split(',')).IndexOf(name.ToUpper()) == -1)
					{
						throw new System.Exception("Graph \"" + name + "\" not available");
					}
				}
				else
				{
					throw  new System.Exception("Graph \"" + name + "\" not available");
				}
			}
			else
			{
				throw  new System.Exception("Invalid \"Graph\"");
			}

			// Reset comes before any other graph setting, so the name, layout and colors set below
			// are not cleared by it.
			TheGraph.Reset(16.0f / 9.0f );
			TheGraph.Name = name;
			if (DataOption.TestValue("Layout"))
			{
				TheGraph.Layout = DataOption.GetString	("Layout");
			}


			int		theStyle;
			// Style 0 selects the hand-drawn ChartList path below. Any other value uses the
			// graph's built-in series, with a backdrop chosen by Theme and a two-line title.
			theStyle = DataOption.GetInt32("Style");
			if (theStyle == 0)
			{
				TheGraph.BackdropSolid(Color.White);
				TheGraph.ColorOfLabel		= Color.Black;		
				TheGraph.ColorOfLegend		= Color.Black;		
				TheGraph.ColorOfTitle		= Color.Black;		
			}
			else
			{
				int		theTheme;
				theTheme = DataOption.GetInt32("Theme");
				if (theTheme != 0)
				{
					TheGraph.ColorOfMask		= Color.FromArgb(255, 0, 255);

					TheGraph.BackdropFade(Color.White, Color.FromArgb(232, 232, 232));
					TheGraph.ColorOfLabel		= Color.Black;		
					TheGraph.ColorOfLegend		= Color.Black;		
					TheGraph.ColorOfTitle		= Color.Black;		
				}
								
				TheGraph.ColorOfBase        = Color.FromArgb(96, 255, 255);

				// Title lines are the client name, then the profile's name, the same two strings
				// ChartHeading draws for Style 0.
				string[]	theList = new string[2];
				theList[0] = DataPerson.GetString("ClientName");
				theList[1] = Profile.GetString("Name");
				TheGraph.TitleText( theList, 0.05f);
			}


			int i;

			BOY					= DataOut.GetBoolean	("BOY");

			int		method;
			string	prefix;
			// method is the column offset: row i of a series is shown at column i + method. With
			// AgeStart 45 and method 1 the first column is 46; with BOY it is 45.
			method = 1;
			prefix = string.Empty;
			if (BOY)
			{
				method = 0;
				prefix = "_";
			}

			AgeStart			= DataOut.GetInt32	("AgeStart");
			AgeStop				= DataOut.GetInt32	("AgeStop");
			AgeBreak			= DataOut.GetInt32	("GraphAgeBreak");
			AgeExpire			= DataOut.GetInt32	("GraphAgeExpire");

			string	gAgeBack;
			string	gAgeBreak;
			string	gAgeMature;

			// gAgeBack is the break age itself and gAgeBreak is the span length in years. With
			// AgeStart 55 and AgeBreak 65 they read "65" and "10".
			gAgeBack				= Library.TextForm.SetInteger	(AgeBreak);
			gAgeBreak				= Library.TextForm.SetInteger	(AgeBreak - AgeStart);


			string	gTotalPaid;
			string	gTotalIncome;
			string	gGuaranteedValue;
			string	gInterestValue;
			string	gInterestEarned;
			string	gMatureValue;

			// When the first span is empty there is no row before the break to read, so the
			// premium input stands in for paid, guaranteed and projected values, and no interest
			// is earned.
			if (AgeBreak == AgeStart)
			{
				gTotalPaid = Library.TextForm.SetDollar	(DataIn.GetDecimal	("Premium"), 0);
				gGuaranteedValue = gTotalPaid;
				gInterestValue	 = gTotalPaid;
				gInterestEarned = "$0";
			}
			else
			{
				// Index AgeBreak - 1 is the last row inside the first span, so these are the
				// values at the end of that span.
				gTotalPaid = Library.TextForm.SetDollar	(DataOut.GetDecimal	(prefix + "TP",	AgeBreak - 1), 0);
				gGuaranteedValue = Library.TextForm.SetDollar	(DataOut.GetDecimal	(prefix + "GAVB",	AgeBreak - 1), 0);
				gInterestValue = Library.TextForm.SetDollar	(DataOut.GetDecimal	(prefix + "IAVB",	AgeBreak - 1), 0);
				gInterestEarned = Library.TextForm.SetDollar	(DataOut.GetDecimal	(prefix + "IAVB",	AgeBreak - 1) - DataOut.GetDecimal	(prefix + "TP",	AgeBreak - 1), 0);
			}

			gAgeMature				= Library.TextForm.SetInteger	(AgeExpire);
			// gTotalIncome holds the TP series at the last row of the second span; the narrative
			// presents it as the total premiums paid.
			gTotalIncome = Library.TextForm.SetDollar	(DataOut.GetDecimal	(prefix + "TP",	AgeExpire - 1), 0);
			gMatureValue = Library.TextForm.SetDollar	(DataOut.GetDecimal	(prefix + "IAVB",	AgeExpire - 1), 0);

			decimal		totalIncome;
			totalIncome  = 0.0M;
			// Sums the IW series over the second span. tIncome is formatted here, before the
			// TOTALINCOME branch reuses totalIncome as a running sum, so that reuse does not
			// change the text.
			for (i = AgeBreak; i < AgeExpire; i++)
			{
				totalIncome += DataOut.GetDecimal	(prefix + "IW", i);
			}
			string	tIncome;
			tIncome			  = Library.TextForm.SetDollar(totalIncome, 0);

			bool	isBetter;
			isBetter	= false;
			// The sum is compared with the value read back from the formatted whole-dollar text,
			// not with the raw TP decimal.
			if (totalIncome > Library.TextForm.GetDecimal (gTotalIncome))
			{
				isBetter = true;
			}

			bool	isRise;
			bool	isFall;
			isRise		= false;
			isFall		= false;
			// When the maturity value equals the break value, isRise and isFall both stay false
			// and TOTALINCOME adds no third paragraph.
			if (Library.TextForm.GetDecimal(gMatureValue) > Library.TextForm.GetDecimal (gInterestValue))
			{
				isRise = true;
			}
			if (Library.TextForm.GetDecimal(gMatureValue) < Library.TextForm.GetDecimal (gInterestValue))
			{
				isFall = true;
			}


			string		theInfo;
			theInfo		= string.Empty;

			Library.ChartList	t_chart;
			// The chart is built for the graph's current ratio, which Reset set to 16:9. It is
			// assigned to the graph only for Style 0.
			t_chart		= new Library.ChartList(TheGraph.Ratio);

			// Legend anchor at (0.775, 0.05). Each legend entry moves it down by that entry's font
			// size so the entries stack.
			PointF T1 = new PointF(0.775f,0.05f);

			switch (name.ToUpper())
			{
				case "ACCOUNTVALUE":
					if (theStyle == 0)
					{
						ChartHeading(t_chart, Profile, DataPerson);

						int t_start,t_break;
						double z_min,z_max;
						t_start = AgeStart;
						t_break= AgeBreak;
						z_min			= 0;
						z_max			= 0;
						// z_max starts at 0, so only positive values can raise it. If every value
						// is 0 or negative, or the span is empty, only the heading is drawn.
						for (i = t_start; i < t_break; i++)
						{
							z_max = Math.Max(z_max,DataOut.GetDouble	(prefix + "IAVB",	i));
							z_max = Math.Max(z_max,DataOut.GetDouble	(prefix + "GAVB",	i));
						}

						if (z_max > 0)
						{
							ArrayList	t_c_list;
							ArrayList	t_r_list;
							// Column labels run from AgeStart + method to AgeBreak + method - 1,
							// matching the offset used when series are stored.
							t_c_list	= TheGraph.PeekColumn(t_start + method, t_break + method - 1);
							t_r_list	= TheGraph.PeekRow(z_min, z_max);
							double		t_max;
							// Scale is the larger of the data maximum and the top row tick, so
							// every bar and tick maps into 0..1. With z_max 95,000 and a top tick
							// of 100,000, a value of 50,000 plots at 0.5.
							t_max		= Math.Max(z_max, (double) t_r_list[t_r_list.Count - 1]);

							ChartAxis(t_chart, t_max, t_c_list, t_r_list);

							Library.PlotList t_max_list = new Library.PlotList();
							t_max_list.TheColor		= Color.FromArgb(196, 96, 96, 212);
							t_max_list.FSize		= 0.0425f;
							t_max_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);
							Library.PlotList t_min_list = new Library.PlotList();
							t_min_list.TheColor		= Color.FromArgb(196, 212, 96, 96);
							t_min_list.FSize		= 0.0425f;
							t_min_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);

							foreach (int t_p in t_c_list)
							{
								float t_max_value;
								float t_min_value;
								// Each label t_p is turned back into a row index by subtracting
								// method, so label 46 with method 1 reads row 45.
								t_max_value		= (float)(DataOut.GetDouble	(prefix + "IAVB",	t_p - method) / t_max);
								t_min_value		= (float)(DataOut.GetDouble	(prefix + "GAVB",	t_p - method) / t_max);
								t_max_list.Add (new Library.PlotData(t_max_value));
								t_min_list.Add (new Library.PlotData(t_min_value));
							}
			
							// The projected bars are drawn before the guaranteed bars, so the
							// guaranteed bars are painted over them.
							Library.PlotGraph.Bar(t_chart, t_max_list);
							Library.PlotGraph.Bar(t_chart, t_min_list);

							Library.PlotGraph.Legend(t_chart, t_max_list, "Projected Value", Color.Black, T1);
							T1.Y +=  t_max_list.FSize;
							Library.PlotGraph.Legend(t_chart, t_min_list, "Guaranteed Value", Color.Black, T1);
							T1.Y +=  t_min_list.FSize;
						}
					}
					else
					{
						// Series span the same shifted columns as the Style 0 labels. The values
						// are filled by the loop below, one column per row of the first span.
						TheGraph.DataAdd("Guaranteed Value",	AgeStart + method, AgeBreak + method - 1, Color.FromArgb(255, 96, 96), 2);
						TheGraph.DataAdd("Projected Value",		AgeStart + method, AgeBreak + method - 1, Color.FromArgb(96, 96, 255), 2);

						for (i = AgeStart; i < AgeBreak; i++)
						{
							TheGraph.SetValue("Guaranteed Value",	i + method, DataOut.GetDouble	(prefix + "GAVB",	i));
							TheGraph.SetValue("Projected Value",	i + method, DataOut.GetDouble	(prefix + "IAVB",	i));
						}
					}
					
					// The narrative calls the guaranteed value the red area, matching the red
					// series color set for the non-zero styles.
					theInfo += "Based on total premiums of "+ gTotalPaid +
						" and no withdrawals, your contract value will accumulate to at least "+ gGuaranteedValue +" at age "+ gAgeBack +", represented by the red area of the graph." +
						"\r\n\r\nAt age "+ gAgeBack + " the projected value would be "+ gInterestValue + " if the current interest rate remains constant for the next "+ gAgeBreak +" years.";
					break;

				case "TOTALPAID":
					if (theStyle == 0)
					{
						ChartHeading(t_chart, Profile, DataPerson);

						int t_start,t_break;
						double z_min,z_max;
						t_start = AgeStart;
						t_break= AgeBreak;
						z_min			= 0;
						z_max			= 0;
						// The scale covers all three plotted series (IAVB, IDB and TP), so none of
						// them is clipped above 1.
						for (i = t_start; i < t_break; i++)
						{
							z_max = Math.Max(z_max,DataOut.GetDouble	(prefix + "IAVB",	i));
							z_max = Math.Max(z_max,DataOut.GetDouble	(prefix + "IDB",	i));
							z_max = Math.Max(z_max,DataOut.GetDouble	(prefix + "TP",	i));
						}


						if (z_max > 0)
						{
							ArrayList	t_c_list;
							ArrayList	t_r_list;
							t_c_list	= TheGraph.PeekColumn(t_start + method, t_break + method - 1);
							t_r_list	= TheGraph.PeekRow(z_min, z_max);
							double		t_max;
							t_max		= Math.Max(z_max, (double) t_r_list[t_r_list.Count - 1]);

							ChartAxis(t_chart, t_max, t_c_list, t_r_list);

							Library.PlotList t_av_list = new Library.PlotList();
							t_av_list.TheColor		= Color.FromArgb(196, 96, 96, 212);
							t_av_list.FSize		= 0.0425f;
							t_av_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);

							Library.PlotList t_db_list = new Library.PlotList();
							t_db_list.TheColor		= Color.FromArgb(196, 212, 96, 212);
							t_db_list.FSize		= 0.0425f;
							t_db_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);

							Library.PlotList t_tp_list = new Library.PlotList();
							t_tp_list.TheColor		= Color.FromArgb(196, 96, 212, 96);
							t_tp_list.FSize		= 0.0425f;
							t_tp_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);

							// The projected bars follow the column list, but the death benefit and
							// paid areas below are read straight from rows AgeStart to AgeBreak -
							// 1.
							foreach (int t_p in t_c_list)
							{
								float t_av;
								t_av		= (float)(DataOut.GetDouble	(prefix + "IAVB",	t_p - method) / t_max);
								t_av_list.Add (new Library.PlotData(t_av));
							}
							for (i = t_start; i < t_break; i++)
							{
								float t_tp;
								float t_id;
								t_id		= (float)(DataOut.GetDouble	(prefix + "IDB",	i) / t_max);
								t_tp		= (float)(DataOut.GetDouble	(prefix + "TP",	i) / t_max);
								t_db_list.Add (new Library.PlotData(t_id));
								t_tp_list.Add (new Library.PlotData(t_tp));
							}
			
							// The bars are drawn first and the two areas are drawn over them,
							// death benefit before total paid.
							Library.PlotGraph.Bar(t_chart, t_av_list);
							Library.PlotGraph.Area(t_chart, t_db_list);
							Library.PlotGraph.Area(t_chart, t_tp_list);


							Library.PlotGraph.Legend(t_chart, t_av_list, "Projected Value", Color.Black, T1);
							T1.Y +=  t_av_list.FSize;
							Library.PlotGraph.Legend(t_chart, t_db_list, "Death Benefit", Color.Black, T1);
							T1.Y +=  t_db_list.FSize;
							Library.PlotGraph.Legend(t_chart, t_tp_list, "Total Paid", Color.Black, T1);
							T1.Y +=  t_tp_list.FSize;
						}
					}
					else
					{
						TheGraph.DataAdd("Total Paid",				AgeStart + method, AgeBreak + method - 1, Color.FromArgb(96, 255, 96), 1);
						TheGraph.DataAdd("Death Benefit",			AgeStart + method, AgeBreak + method - 1, Color.FromArgb(192, 96, 192), 1);
						TheGraph.DataAdd("Projected Value",		AgeStart + method, AgeBreak + method - 1, Color.FromArgb(96, 96, 255), 2);

						for (i = AgeStart; i < AgeBreak; i++)
						{
							TheGraph.SetValue("Total Paid",		i + method, DataOut.GetDouble	(prefix + "TP",		i));
							TheGraph.SetValue("Death Benefit",		i + method, DataOut.GetDouble	(prefix + "IDB",	i));
							TheGraph.SetValue("Projected Value",	i + method, DataOut.GetDouble	(prefix + "IAVB",	i));
						}
					}
					// The interest figure is the projected value minus total paid at the end of
					// the first span, or "$0" when that span is empty.
					theInfo +=	"At age "+ gAgeBack +" you will have contributed "+ gTotalPaid +" into your annuity which is represented by the green area of the graph." +
						"  Your annuity plan's projected value at age "+ gAgeBack +" is " + gInterestValue + " shown by the blue area of the graph." +
						"\r\n\r\n" +
						"The difference between green and blue areas of the graph represents the "+ gInterestEarned +
						" interest you will earn during the next " + gAgeBreak + " years.";
					break;

				case "TOTALINCOME":
					if (theStyle == 0)
					{
						ChartHeading(t_chart, Profile, DataPerson);

						int t_start,t_break;
						double z_min,z_max;
						// This graph covers the second span, AgeBreak to AgeExpire, instead of the
						// first.
						t_start = AgeBreak;
						t_break= AgeExpire;
						z_min			= 0;
						z_max			= 0;
						totalIncome		= 0;
						for (i = t_start; i < t_break; i++)
						{
							totalIncome += DataOut.GetDecimal	(prefix + "IW", i);
							z_max = Math.Max(z_max,DataOut.GetDouble	(prefix + "IAVB",	i));
							z_max = Math.Max(z_max,DataOut.GetDouble	(prefix + "IDB",	i));
							z_max = Math.Max(z_max,DataOut.GetDouble	(prefix + "TP",	i));
							// The running income sum is part of the scale, so the cumulative
							// income line stays within the chart even when it passes every other
							// series.
							z_max = Math.Max(z_max, (double) totalIncome);
						}

						if (z_max > 0)
						{
							ArrayList	t_c_list;
							ArrayList	t_r_list;
							t_c_list	= TheGraph.PeekColumn(t_start + method, t_break + method - 1);
							t_r_list	= TheGraph.PeekRow(z_min, z_max);
							double		t_max;
							t_max		= Math.Max(z_max, (double) t_r_list[t_r_list.Count - 1]);

							ChartAxis(t_chart, t_max, t_c_list, t_r_list);

							Library.PlotList t_av_list = new Library.PlotList();
							t_av_list.TheColor		= Color.FromArgb(196, 96, 96, 212);
							t_av_list.FSize		= 0.0425f;
							t_av_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);

							Library.PlotList t_db_list = new Library.PlotList();
							t_db_list.TheColor		= Color.FromArgb(196, 212, 96, 212);
							t_db_list.FSize		= 0.0425f;
							t_db_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);

							Library.PlotList t_tp_list = new Library.PlotList();
							t_tp_list.TheColor		= Color.FromArgb(196, 96, 212, 96);
							t_tp_list.FSize		= 0.0425f;
							t_tp_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);

							Library.PlotList t_ti_list = new Library.PlotList();
							t_ti_list.TheColor		= Color.FromArgb(196, 212, 212, 96);
							t_ti_list.FSize		= 0.0425f;
							t_ti_list.Option		|= (Library.PlotList.OptLeadIn | Library.PlotList.OptLeadOut);

							foreach (int t_p in t_c_list)
							{
								float t_av;
								t_av		= (float)(DataOut.GetDouble	(prefix + "IAVB",	t_p - method) / t_max);
								t_av_list.Add (new Library.PlotData(t_av));
							}
							// Restarts the running sum so each point is cumulative income up to
							// its row. With IW of 1,000 a year, the third point is 3,000 / t_max.
							totalIncome		= 0;
							for (i = t_start; i < t_break; i++)
							{
								float t_tp;
								float t_id;
								float t_ti; 
								totalIncome += DataOut.GetDecimal	(prefix + "IW", i);
								t_id		= (float)(DataOut.GetDouble	(prefix + "IDB",	i) / t_max);
								t_tp		= (float)(DataOut.GetDouble	(prefix + "TP",	i) / t_max);
								t_ti		= (float)((double) totalIncome / t_max);
								t_db_list.Add (new Library.PlotData(t_id));
								t_tp_list.Add (new Library.PlotData(t_tp));
								t_ti_list.Add (new Library.PlotData(t_ti));
							}
			
							Library.PlotGraph.Bar(t_chart, t_av_list);
							Library.PlotGraph.Area(t_chart, t_db_list);
							Library.PlotGraph.Area(t_chart, t_tp_list);
							// Cumulative income is drawn as a line over the bars and areas, so it
							// stays visible.
							Library.PlotGraph.Line(t_chart, t_ti_list, 0.035f);


							Library.PlotGraph.Legend(t_chart, t_av_list, "Projected Value", Color.Black, T1);
							T1.Y +=  t_av_list.FSize;
							Library.PlotGraph.Legend(t_chart, t_db_list, "Death Benefit", Color.Black, T1);
							T1.Y +=  t_db_list.FSize;
							Library.PlotGraph.Legend(t_chart, t_tp_list, "Total Paid", Color.Black, T1);
							T1.Y +=  t_tp_list.FSize;
							Library.PlotGraph.Legend(t_chart, t_ti_list, "Total Income", Color.Black, T1);
							T1.Y +=  t_ti_list.FSize;
						}

					}
					else
					{
						TheGraph.DataAdd("Total Income",		AgeBreak + method, AgeExpire + method - 1, Color.FromArgb(255, 255, 96), 3);
						TheGraph.DataAdd("Total Paid",			AgeBreak + method, AgeExpire + method - 1, Color.FromArgb(96, 255, 96), 1);
						TheGraph.DataAdd("Death Benefit",		AgeBreak + method, AgeExpire + method - 1, Color.FromArgb(192, 96, 192), 1);
						TheGraph.DataAdd("Projected Value",		AgeBreak + method, AgeExpire + method - 1, Color.FromArgb(96, 96, 255), 2);

						// As in the Style 0 branch, Total Income is stored as a running sum rather
						// than the yearly IW value.
						totalIncome = 0;
						for (i = AgeBreak; i < AgeExpire; i++)
						{
							totalIncome += DataOut.GetDecimal(prefix + "IW", i);

							TheGraph.SetValue("Total Income",		i + method, (double) totalIncome);
							TheGraph.SetValue("Total Paid",			i + method, DataOut.GetDouble	(prefix + "TP",	i));
							TheGraph.SetValue("Death Benefit",		i + method, DataOut.GetDouble	(prefix + "IDB",i));
							TheGraph.SetValue("Projected Value",	i + method, DataOut.GetDouble	(prefix + "IAVB",i));
						}
					}

						// Uses gTotalIncome and tIncome from before the switch. isBetter, isRise
						// and isFall each add a sentence only when their comparison held.
						theInfo +=	"Over the life of your annuity, you will have paid premiums totaling "+ gTotalIncome +", represented by the green area of the graph." +
						"  Based on projected values, you will receive a total income of " + tIncome + ".";
					if (isBetter)
					{
						theInfo +=  "  This is more than you paid into your plan!";
					}
					if (isRise)
					{
						theInfo +=	"\r\n\r\nThe blue area of the graph represents the projected value of your annuity of " + gInterestValue + " at age "+ gAgeBack +"." +
						"  At age "+ gAgeMature + " this grows to " + gMatureValue + " because the illustrated withdrawals are less than the interest growth each year.";
					}
					if (isFall)
					{
						theInfo +=	"\r\n\r\nThe blue area of the graph represents the projected value of your annuity of " + gInterestValue + " at age "+ gAgeBack +"." +
						"  At age "+ gAgeMature + " this reduces to " + gMatureValue + " because the illustrated withdrawals take the interest earned and a portion of the principal.";
					}
					break;
			}
			// For a name that passed the GraphList check but matches no case, Style 0 assigns an
			// empty chart and the description stays empty.
			if (theStyle == 0)
			{
				TheGraph.CustomChart	= t_chart;
			}
			else
			{
				// For the non-zero styles the columns and rows are left to the graph itself, based
				// on the series added above.
				TheGraph.AutoColumn();
				TheGraph.AutoRow();
			}
			TheGraph.Description	= theInfo;
		}

		/// <summary>
		/// Adds two centered text items: the client name in bold with a shadow at height 0.08, and
		/// the profile name in a smaller font at 0.13. They are positioned so the legend anchor at
		/// the upper right does not cover them.
		/// </summary>
		private void ChartHeading(Library.ChartList chart, Library.ProdProfile Profile, Library.Packet DataPerson)
		{
			Library.ChartText		t_item;
			t_item					= new Library.ChartText();
			t_item.TheColor			= Color.Black;
			t_item.Text				= DataPerson.GetString("ClientName");
			t_item.ThePoint			= new PointF(0.5f, 0.08f);
			t_item.XAlign			= Library.ChartXAlign.Center;
			t_item.YAlign			= Library.ChartYAlign.Center;
			t_item.FSize			= 0.06f;
			t_item.FStyle			|= FontStyle.Bold;
			t_item.Shadow			= true;
			chart.Add(t_item);
			t_item					= new Library.ChartText();
			t_item.TheColor			= Color.Black;
			t_item.Text				= Profile.GetString("Name");
			t_item.ThePoint			= new PointF(0.5f, 0.13f);
			t_item.XAlign			= Library.ChartXAlign.Center;
			t_item.YAlign			= Library.ChartYAlign.Center;
			t_item.FSize			= 0.035f;
			chart.Add(t_item);
		}

		/// <summary>
		/// Draws the axes for a Style 0 chart. The X labels are the integer columns as text. The Y
		/// ticks are placed at value / scale and labeled in whole dollars. Callers only reach this
		/// after z_max &gt; 0, so scale is never zero here.
		/// </summary>
		private void ChartAxis(Library.ChartList chart, double scale, ArrayList c_list, ArrayList r_list)
		{
			Library.PlotList	t_c_list;
			Library.PlotList	t_r_list;
			string		t_data;
			
			t_c_list		= new Library.PlotList();
			t_c_list.TheColor		= Color.Black;
			t_c_list.FSize		= 0.0385f;
				
			foreach (int i in c_list)
			{
				t_data	= i.ToString();
				t_c_list.Add(new Library.PlotData(t_data));
			}
			Library.PlotGraph.XAxis(chart, t_c_list, true, false);

			t_r_list		= new Library.PlotList();
			t_r_list.TheColor		= Color.Black;
			t_r_list.FSize		= 0.0385f;
			
			foreach (double d in r_list)
			{
				t_data	= Library.TextForm.SetDollar(d, 0);
				// A tick of 50,000 with a scale of 100,000 is placed at 0.5 and labeled by
				// SetDollar with zero decimals, in the same units as the plotted data.
				t_r_list.Add(new Library.PlotData((float)(d / scale), t_data));
			}
			Library.PlotGraph.YAxis(chart, t_r_list, Library.PlotSide.Left, true, false);
		}
	}
}
