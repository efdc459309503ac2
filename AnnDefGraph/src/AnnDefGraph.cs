/*
 * Builds one of four annuity graphs, chosen by the "Graph" option (ACCOUNTVALUE, TOTALPAID,
 * TOTALINCOME or MVAIMPACT), from the per-age series in DataOut, and writes a matching explanatory
 * paragraph into the graph's Description. DoGraph first applies the options and the theme. It then
 * reads the age bounds into the class fields and formats summary dollar strings taken at the break
 * and expiry ages. After that it either hand-builds a ChartList (Style 0) or declares named series
 * for the Graph to lay out itself. ChartHeading and ChartAxis are helpers that only the Style 0
 * branches of the first three graphs call. The BOY flag picks the key prefix for every series read
 * except MVAIMPACT's, and sets how ages map to column labels.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Text;

using Library;

namespace AnnDefGraph {
	public class AnnDefGraph : ProdGraph {
		#region Globals

		/// <summary>
		/// Set on each DoGraph call from DataOut. When true, series keys take the "_" prefix and
		/// column labels equal the series index. When false, the keys are unprefixed and labels are
		/// shifted up by one.
		/// </summary>
		bool     		BOY;
		int      		AgeStart;
		int      		AgeStop;
		/// <summary>
		/// AgeBreak splits the accumulation years [AgeStart, AgeBreak) from the income years
		/// [AgeBreak, AgeExpire). Summary values are read at AgeBreak-1 and AgeExpire-1, the last
		/// year of each span.
		/// </summary>
		int      		AgeBreak;
		int		 		AgeExpire;

		#endregion

		/// <summary>
		/// VNum ends as "1", replacing the assembly version written just before it; Comment and
		/// RPath keep the assembly values.
		/// </summary>
		public AnnDefGraph() {
			AssemblyInfo Info = new AssemblyInfo();

			this.VNum    = Info.Version.ToString();
			this.Comment = Info.Description;
			this.RPath   = Info.RPath;

			this.VNum    = "1";
		}

		/// <summary>
		/// Throws when the "Graph" option is blank. A name matching none of the cases adds no
		/// series and leaves Description empty.
		/// </summary>
		public override void DoGraph(ProdProfile Profile,  Packet DataPerson, Packet DataIn,   Packet DataOut, Packet DataOption, Graph TheGraph) {

			#region --- Option ---

			string GraphName = DataOption.GetString("Graph").Trim();
			if(GraphName.Length <= 0){
				throw(new Exception("Invalid \"Graph\""));
			}

			TheGraph.Reset(16.0f / 9.0f);
			TheGraph.Name = GraphName;

			if(DataOption.TestValue("Layout")){
				TheGraph.Layout = DataOption.GetString("Layout");
			}
			#endregion

			#region --- Theme ---

			// Style 0 means a hand-built chart on a plain white backdrop with ChartHeading titles.
			// Any other style uses the Graph's own series and a two-line title, and adds a faded
			// backdrop only when Theme is nonzero.
			int Style = DataOption.GetInt32("Style");

			if(Style == 0){
				TheGraph.BackdropSolid(Color.White);

				TheGraph.ColorOfLabel  = Color.Black;
				TheGraph.ColorOfLegend = Color.Black;
				TheGraph.ColorOfTitle  = Color.Black;
			}
			else {

				int Theme = DataOption.GetInt32("Theme");

				if (Theme != 0){
					TheGraph.ColorOfMask   = Color.FromArgb(255,0,255);

					TheGraph.BackdropFade(Color.White, Color.FromArgb(232,232,232));

					TheGraph.ColorOfLabel  = Color.Black;
					TheGraph.ColorOfLegend = Color.Black;
					TheGraph.ColorOfTitle  = Color.Black;
				}

				TheGraph.ColorOfBase   = Color.FromArgb(96,255,255);

				#region --- Title ---

				string []Text = new string[2];

				Text[0] = DataPerson.GetString("ClientName");
				// "[SM]" is stripped from the product name here and in ChartHeading, so both
				// styles show the same title text.
				Text[1] = Profile.GetString("Name").Replace("[SM]", string.Empty);

				TheGraph.TitleText(Text, 0.05f);

				#endregion
			}

			#endregion

			ArrayList list;
			int i;

			#region --- Prepare the Data ---

			// Example with BOY false, AgeStart 45 and AgeBreak 65: series indexes 45..64 appear as
			// columns 46..65. With BOY true they appear as 45..64, and keys read as "_TP", "_GAV"
			// and so on.
			BOY   = DataOut.GetBoolean("BOY");

			int Adjust = 1;
			string Prefix = string.Empty;
			if(BOY){
				Adjust = 0;
				Prefix = "_";
			}

			AgeStart  = DataOut.GetInt32("AgeStart");
			AgeStop   = DataOut.GetInt32("AgeStop");
			AgeBreak  = DataOut.GetInt32("GraphAgeBreak");
			AgeExpire = DataOut.GetInt32("GraphAgeExpire");

			string SBreak  = TextForm.SetInteger(AgeBreak);
			// The number of accumulation years, e.g. break 65 and start 45 give "20".
			string SBreakX = TextForm.SetInteger(AgeBreak - AgeStart);

			string WTP;
			string WGAV;
			string WIAV;
			string WX;
			// When the break equals the start there is no accumulation year to read, so the
			// premium input stands for all three break values and the interest gained is "$0".
			// Otherwise WX is IAV minus TP at the last year before the break, e.g. 120,000 -
			// 100,000 gives "$20,000".
			if (AgeBreak == AgeStart){
				WTP    = TextForm.SetDollar(DataIn.GetDecimal("Premium"));
				WGAV   = WTP;
				WIAV   = WTP;
				WX     = "$0";
			}
			else {
				WTP    = TextForm.SetDollar(DataOut.GetDecimal(Prefix + "TP",  AgeBreak-1));
				WGAV   = TextForm.SetDollar(DataOut.GetDecimal(Prefix + "GAV", AgeBreak-1));
				WIAV   = TextForm.SetDollar(DataOut.GetDecimal(Prefix + "IAV", AgeBreak-1));
				WX     = TextForm.SetDollar(DataOut.GetDecimal(Prefix + "IAV", AgeBreak - 1) - DataOut.GetDecimal(Prefix + "TP", AgeBreak - 1));
			}

			string SExp    = TextForm.SetInteger(AgeExpire);

			// Expiry values come from index AgeExpire-1, the last year of the income span.
			string WaTP    = TextForm.SetDollar(DataOut.GetDecimal(Prefix + "TP", AgeExpire-1));
			string WaGAV   = TextForm.SetDollar(DataOut.GetDecimal(Prefix + "GAV", AgeExpire-1));
			string WaIAV   = TextForm.SetDollar(DataOut.GetDecimal(Prefix + "IAV", AgeExpire-1));

			// CW totals the IW series over the income years. It stays 0, giving "$0", when
			// AgeBreak is not below AgeExpire.
			decimal CW  = 0;
			for(i=AgeBreak; i<AgeExpire; i++){
				CW += DataOut.GetDecimal(Prefix + "IW", i);
			}
			string SCW     = TextForm.SetDollar(CW);

			bool TPlow = false;
			// The income total is compared with the total paid by parsing WaTP back from its
			// dollar text through TextForm.GetDecimal.
			if(CW > TextForm.GetDecimal(WaTP)){
				TPlow = true;
			}

			// At most one of ActV and WinAV is true. When the expiry and break values are equal,
			// neither flag is set and neither value sentence is added to the description.
			bool ActV = false;
			bool WinAV = false;
			if(TextForm.GetDecimal(WaIAV) > TextForm.GetDecimal(WIAV)){
				ActV = true;
			}
			if(TextForm.GetDecimal(WaIAV) < TextForm.GetDecimal(WIAV)){
				WinAV = true;
			}

			string Description = string.Empty;

			#endregion

			ChartList Chart = new ChartList(TheGraph.Ratio);
			// Legend anchor in chart-relative coordinates near the top right. Each legend moves it
			// down by that list's font size so the entries stack.
			PointF Off = new PointF(0.775f, 0.05f);

			switch (GraphName.ToUpper()) {
				#region GraphAV
				case "ACCOUNTVALUE":

					// Style 0 sets its y range from 0 up to the largest IAV or GAV value over the
					// accumulation years. If no value is above 0, nothing is plotted and only the
					// heading remains.
					if (Style == 0){

						ChartHeading(Chart, Profile, DataPerson);

						int c_min = AgeStart;
						int c_max = AgeBreak;
						double r_min = 0;
						double r_max = 0;

						#region --- Range ---

						for(i=c_min; i < c_max; i++){
							r_max = Math.Max(r_max, DataOut.GetDouble(Prefix + "IAV", i));
							r_max = Math.Max(r_max, DataOut.GetDouble(Prefix + "GAV", i));
						}

						if (r_max > 0){
							// Each column label n maps back to series index n-Adjust, so labels
							// and data stay aligned whichever way BOY is set.
							list = TheGraph.PeekColumn(AgeStart+Adjust, AgeBreak+Adjust-1);

							ArrayList r_list = TheGraph.PeekRow(r_min, r_max);

							// The scale is the larger of the data maximum and PeekRow's top tick,
							// so bar heights (value/rs) and ChartAxis tick positions share one
							// 0..1 scale. E.g. with r_max 118,000 and a top tick of 120,000, rs is
							// 120,000 and a value of 60,000 plots at 0.5.
							double rs = Math.Max(r_max, (double) r_list[r_list.Count-1]);

							ChartAxis(Chart, rs, list, r_list);

							PlotList GList = new PlotList();

							GList.TheColor = Color.FromArgb(196, 212, 96, 96);
							GList.FSize    = 0.0425f;
							GList.Option  |= PlotList.OptLeadIn | PlotList.OptLeadOut;

							PlotList IList = new PlotList();

							IList.TheColor = Color.FromArgb(196, 96, 96, 212);
							IList.FSize    = 0.0425f;
							IList.Option  |= PlotList.OptLeadIn | PlotList.OptLeadOut;

							foreach(int n in list){
								float yi = (float) (DataOut.GetDouble(Prefix + "IAV", n-Adjust) / rs);
								float yg = (float) (DataOut.GetDouble(Prefix + "GAV", n-Adjust) / rs);

								GList.Add(new PlotData(yg));
								IList.Add(new PlotData(yi));
							}

							// Projected bars are drawn before the guaranteed ones, and the legend
							// lists them in the same order.
							PlotGraph.Bar(Chart, IList);
							PlotGraph.Bar(Chart, GList);

							PlotGraph.Legend(Chart, IList, "Projected Value",  Color.Black, Off);
							Off.Y += IList.FSize;

							PlotGraph.Legend(Chart, GList, "Guaranteed Value", Color.Black, Off);
							Off.Y += GList.FSize;

						}

						#endregion
					}
					else {

						// Each series spans the same column range as the Style 0 branch and is
						// filled by index i at column i+Adjust. AutoColumn and AutoRow at the end
						// then derive the axes.
						TheGraph.DataAdd("Guaranteed Value",  AgeStart+Adjust, AgeBreak+Adjust-1, Color.FromArgb(255,96,96), 2);
						TheGraph.DataAdd("Projected Value", AgeStart+Adjust, AgeBreak+Adjust-1, Color.FromArgb(96,96,255), 2);

						for(i=AgeStart; i<AgeBreak; i++){
							TheGraph.SetValue("Guaranteed Value",  i+Adjust, DataOut.GetDouble(Prefix + "GAV", i));
							TheGraph.SetValue("Projected Value", i+Adjust, DataOut.GetDouble(Prefix + "IAV", i));
						}
					}

					#region --- Description ---

					// The description is added in both styles; it uses the strings formatted
					// before the switch.
					Description = Description +
					"Based on total premiums of "+ WTP + " and no withdrawals, your contract value will accumulate to at least "+ WGAV +
					" at age "+ SBreak +", represented by the red area of the graph.\r\n\r\n" +

					"At age "+SBreak+" the projected value would be "+ WIAV +" if the current interest rate remains constant for the next "+ SBreakX +" years.";

					#endregion

					break;
				#endregion
				#region GraphTP
				case "TOTALPAID":

					if (Style == 0){

						ChartHeading(Chart, Profile, DataPerson);

						int c_min = AgeStart;
						int c_max = AgeBreak;
						double r_min = 0;
						double r_max = 0;

						#region --- Range ---

						// This range is taken over the ISV and TP series, which are also the two
						// series plotted below.
						for(i=c_min; i < c_max; i++){
							r_max = Math.Max(r_max, DataOut.GetDouble(Prefix + "ISV", i));
							r_max = Math.Max(r_max, DataOut.GetDouble(Prefix + "TP",  i));
						}

						if (r_max > 0){
							list = TheGraph.PeekColumn(AgeStart+Adjust, AgeBreak+Adjust-1);

							ArrayList r_list = TheGraph.PeekRow(r_min, r_max);

							double rs = Math.Max(r_max, (double) r_list[r_list.Count-1]);

							ChartAxis(Chart, rs, list, r_list);

							PlotList IList = new PlotList();

							IList.TheColor = Color.FromArgb(196, 96, 96, 212);
							IList.FSize    = 0.0425f;
							IList.Option  |= PlotList.OptLeadIn | PlotList.OptLeadOut;

							PlotList SList = new PlotList();

							SList.TheColor = Color.FromArgb(196, 96, 212, 96);
							SList.FSize    = 0.0425f;
							SList.Option  |= PlotList.OptLeadIn | PlotList.OptLeadOut;

							// IList is filled through the column labels and SList directly by
							// index. Both cover indexes AgeStart..AgeBreak-1, so their points line
							// up.
							foreach(int n in list){
								float yi = (float) (DataOut.GetDouble(Prefix + "ISV", n-Adjust) / rs);

								IList.Add(new PlotData(yi));
							}

							for(i=AgeStart; i<AgeBreak; i++){
								float ys = (float) (DataOut.GetDouble(Prefix + "TP",  i) / rs);

								SList.Add(new PlotData(ys));
							}

							PlotGraph.Bar(Chart, IList);
							PlotGraph.Area(Chart, SList);

							PlotGraph.Legend(Chart, IList, "Projected Value",  Color.Black,  Off);
							Off.Y += IList.FSize;

							PlotGraph.Legend(Chart, SList, "Total Paid",       Color.Black,  Off);
							Off.Y += SList.FSize;
						}

						#endregion
					}
					else {

						TheGraph.DataAdd("Total Paid", AgeStart+Adjust, AgeBreak+Adjust-1, Color.FromArgb(96,255,96), 1);
						TheGraph.DataAdd("Projected Value", AgeStart+Adjust, AgeBreak+Adjust-1, Color.FromArgb(96,96,255), 2);

						for(i=AgeStart; i<AgeBreak; i++){
							TheGraph.SetValue("Total Paid", i+Adjust, DataOut.GetDouble(Prefix + "TP",  i));
							TheGraph.SetValue("Projected Value", i+Adjust, DataOut.GetDouble(Prefix + "ISV", i));
						}
					}

					#region --- Description ---

					Description = Description +
						"At age "+ SBreak +" you will have contributed "+ WTP +" into your annuity which is represented by the green area of the graph.  " +
						"Your annuity plan's projected value at age "+ SBreak + " is "+ WIAV +" shown by the blue area of the graph.\r\n\r\n" +

						"The difference between green and blue areas of the graph represents the "+ WX + " interest you will earn during the next " + SBreakX +" years.";

					#endregion

					break;
				#endregion
				#region TotalIncome
				case "TOTALINCOME":

					if (Style == 0){

						ChartHeading(Chart, Profile, DataPerson);

						// The y range covers the income years and includes the running income
						// total. Because CW only grows here, its final value tops the range of
						// that series.
						int c_min = AgeBreak;
						int c_max = AgeExpire;
						double r_min = 0;
						double r_max = 0;

						#region --- Range ---

						CW = 0;
						for(i=c_min; i < c_max; i++){
							CW += DataOut.GetDecimal(Prefix + "IW", i);

							r_max = Math.Max(r_max, DataOut.GetDouble(Prefix + "ISV", i));
							r_max = Math.Max(r_max, DataOut.GetDouble(Prefix + "TP",  i));
							r_max = Math.Max(r_max, (double) CW);
						}

						if (r_max > 0){
							list = TheGraph.PeekColumn(AgeBreak+Adjust, AgeExpire+Adjust-1);

							ArrayList r_list = TheGraph.PeekRow(r_min, r_max);

							double rs = Math.Max(r_max, (double) r_list[r_list.Count-1]);

							ChartAxis(Chart, rs, list, r_list);

							PlotList IList = new PlotList();

							IList.TheColor = Color.FromArgb(196, 96, 96, 212);
							IList.FSize    = 0.0425f;
							IList.Option  |= PlotList.OptLeadIn | PlotList.OptLeadOut;

							PlotList SList = new PlotList();

							SList.TheColor = Color.FromArgb(196, 96, 212, 96);
							SList.FSize    = 0.0425f;
							SList.Option  |= PlotList.OptLeadIn | PlotList.OptLeadOut;

							PlotList CList = new PlotList();

							CList.TheColor = Color.FromArgb(196,212,212,96);
							CList.FSize    = 0.0425f;
							CList.Option  |= PlotList.OptLeadIn | PlotList.OptLeadOut;

							foreach(int n in list){
								float yi = (float) (DataOut.GetDouble(Prefix + "ISV", n-Adjust) / rs);

								IList.Add(new PlotData(yi));
							}

							// CW is reset and summed again so each point is the running total
							// through that year; e.g. IW of 5,000 a year for three years plots
							// 5,000, 10,000 and 15,000. The SCW text was formatted earlier, so
							// reusing CW leaves the description unchanged.
							CW = 0;
							for(i=AgeBreak; i<AgeExpire; i++){
								CW += DataOut.GetDecimal(Prefix + "IW", i);
								float ys = (float) (DataOut.GetDouble(Prefix + "TP", i) / rs);
								float yc = (float) ((double) CW / rs);

								SList.Add(new PlotData(ys));
								CList.Add(new PlotData(yc));
							}

							PlotGraph.Bar(Chart, IList);
							PlotGraph.Area(Chart, SList);
							PlotGraph.Line(Chart, CList, 0.035f);

							PlotGraph.Legend(Chart, IList, "Projected Value",  Color.Black, Off);
							Off.Y += IList.FSize;

							PlotGraph.Legend(Chart, SList, "Total Paid",       Color.Black, Off);
							Off.Y += SList.FSize;

							PlotGraph.Legend(Chart, CList, "Total Income",     Color.Black, Off);
							Off.Y += CList.FSize;
						}

						#endregion
					}
					else {

						TheGraph.DataAdd("Total Income", AgeBreak+Adjust, AgeExpire+Adjust-1,   Color.FromArgb(255,255,96), 3);
						TheGraph.DataAdd("Total Paid",   AgeBreak+Adjust, AgeExpire+Adjust-1,   Color.FromArgb( 96,255,96), 1);
						TheGraph.DataAdd("Projected Value", AgeBreak+Adjust, AgeExpire+Adjust-1,   Color.FromArgb( 96,96,255), 2);

						// The same running total feeds the "Total Income" series in the automatic
						// style.
						CW = 0;
						for(i=AgeBreak; i<AgeExpire; i++){
							CW += DataOut.GetDecimal(Prefix + "IW", i);
							TheGraph.SetValue("Total Income", i+Adjust, (double) CW);
							TheGraph.SetValue("Total Paid",   i+Adjust, DataOut.GetDouble(Prefix + "TP",  i));
							TheGraph.SetValue("Projected Value", i+Adjust, DataOut.GetDouble(Prefix + "ISV", i));
						}
					}

					#region --- Description ---

					Description = Description +
						"Over the life of your annuity, you will have paid premiums totaling "+ WaTP+", represented by the green area of the graph.  " +
						"Based on projected values, you will receive a total income of "+SCW+".";

					if(TPlow){
						Description += "  This is more than you paid into your plan!";
					}

					if (ActV) {
						Description = Description +
						"\r\n\r\nThe blue area of the graph represents the projected value of your annuity of " + WIAV + " at age " + SBreak + "." +
						"  At age " + SExp + " this grows to " + WaIAV + " because the illustrated withdrawals are less than the interest growth each year.";
					}

					if (WinAV) {
						Description = Description +
						"\r\n\r\nThe blue area of the graph represents the projected value of your annuity of "+WIAV+" at age "+SBreak+"." +
						"  At age "+SExp+" this reduces to "+WaIAV+" because the illustrated withdrawals take the interest earned and a portion of the principal.";
					}

					#endregion

					break;
				#endregion
				#region MVAImpact
				// This graph always builds its own axes and lines on Chart and reads the
				// unprefixed GAV and GSV1 series. Unlike the other graphs, its y range starts at
				// the smallest data value instead of 0.
				case "MVAIMPACT":

					int c_min2 = 0;
					int c_max2 = 0;
					double r_min2 = 0;
					double r_max2 = 0;

					#region --- Range ---

					int GraphAgeStart = DataOut.GetInt32("AgeStart");
					int GraphAgeEnd   = DataOut.GetInt32("AgeStop");

					// Columns are 1-based year counts; column n reads series index
					// GraphAgeStart+n-1.
					c_min2=c_min2 + 1;

					double GAV;
					double GSV1;

					// The scan stops after the first year in which GAV equals GSV1, and that year
					// is included. E.g. with a start of 60 and the values meeting at 64, c_max2 is
					// 5 and the columns 1..5 read indexes 60..64. If AgeStart is not below
					// AgeStop, the loop never runs and c_max2 stays 0.
					for(i=GraphAgeStart; i<GraphAgeEnd; i++){
						GAV   = DataOut.GetDouble("GAV",  i);
						GSV1  = DataOut.GetDouble("GSV1", i);

						if (i == GraphAgeStart){
							r_min2 = Math.Min(GAV, GSV1);
							r_max2 = Math.Max(GAV, GSV1);
						} 
						else {
							r_min2 = Math.Min(r_min2, Math.Min(GAV, GSV1));
							r_max2 = Math.Max(r_max2, Math.Max(GAV, GSV1));
						}

						c_max2=c_max2 + 1;
						if(GAV == GSV1){
							break;
						}
					}

					ArrayList clist = TheGraph.PeekColumn(c_min2, c_max2);
					ArrayList rlist = TheGraph.PeekRow(r_min2, r_max2);

					// The range is widened to the outer ticks, so positions from (value - r_min2)
					// / (r_max2 - r_min2) put every tick and point inside 0..1.
					r_min2 = Math.Min(r_min2, (double) rlist[0]);
					r_max2 = Math.Max(r_max2, (double) rlist[rlist.Count-1]);

					#endregion

					#region --- Create Bars ---

					PlotList cplot = new PlotList();

					cplot.TheColor = Color.Black;
					cplot.FSize    = 0.040f;

					foreach(int n in clist){
						cplot.Add(new PlotData(n.ToString()));
					}

					PlotGraph.XAxis(Chart, cplot);

					PlotList rplot = new PlotList();

					rplot.TheColor = Color.Black;
					rplot.FSize    = 0.040f;

					foreach(double xx in rlist){
						rplot.Add(new PlotData((float)((xx-r_min2)/(r_max2-r_min2)), TextForm.SetDollar(xx)));
					}

					PlotGraph.YAxis(Chart, rplot, PlotSide.Left, true, true);

					#endregion

					#region --- Create Lines ---

					PlotList bplot = new PlotList();

					bplot.TheColor = Color.FromArgb(196, 196, 96, 196);
					bplot.FSize    = 0.0300f;

					PlotList gplot = new PlotList();

					gplot.TheColor = Color.FromArgb(196, 96, 96, 212);
					gplot.FSize    = 0.0300f;

					foreach(int n in clist){
						double xg = DataOut.GetDouble("GAV",  GraphAgeStart+n-1);
						double xs = DataOut.GetDouble("GSV1", GraphAgeStart+n-1);

						string xgs = TextForm.SetDollar(xg);
						string xss = TextForm.SetDollar(xs);
						// Where the two lines meet, only the upper line keeps its dollar label, so
						// the same amount is not printed twice.
						if(xg == xs){
							xss = string.Empty;
						}

						float yg = (float) ((xg - r_min2) / (r_max2-r_min2));
						float ys = (float) ((xs - r_min2) / (r_max2-r_min2));

						bplot.Add(new PlotData(yg, xgs));
						gplot.Add(new PlotData(ys, xss));
					}

					PlotGraph.Line(Chart, bplot, 0.0175f, PlotNode.Square);
					PlotGraph.Line(Chart, gplot, 0.0175f, PlotNode.Circle);

					// A hand-drawn legend below the plot: for each line it draws a short sample
					// segment, a filled marker matching the line's node shape, and the caption,
					// then moves down by 1.25 times the font size.
					PointF poff = new PointF(0.325f, 0.915f);
					ChartLine cL1L;
					ChartLine cL2L;
					ChartPath cL1P;
					ChartPath cL2P;
					ChartText cL1T;
					ChartText cL2T;

					cL1L = new ChartLine();
					cL1L.TheColor = bplot.TheColor;
					cL1L.Wide = 0.02f;

					cL1L.List.Add(new PointF(poff.X-0.100f, poff.Y+bplot.FSize * 0.6f));
					cL1L.List.Add(new PointF(poff.X-0.010f, poff.Y+bplot.FSize * 0.6f));

					Chart.Add(cL1L);

					cL1P = new ChartPath();
					cL1P.TheColor = bplot.TheColor;

					// The marker width is divided by Chart.Ratio, while its height stays 0.035.
					cL1P.Path.AddRectangle(new RectangleF(poff.X-0.08f , poff.Y, 0.035f / Chart.Ratio, 0.035f));
					cL1P.Mode = ChartRender.FillPath;
					Chart.Add(cL1P);

					cL1T = new ChartText();
					cL1T.TheColor = Color.Black;
					cL1T.Text = "Maximum Surrender Value if rates go down";
					cL1T.ThePoint = poff;
					cL1T.FSize    = bplot.FSize;

					Chart.Add(cL1T);

					poff.Y += bplot.FSize * 1.25f;

					cL2L = new ChartLine();
					cL2L.TheColor = gplot.TheColor;
					cL2L.Wide = 0.02f;

					cL2L.List.Add(new PointF(poff.X-0.100f, poff.Y+gplot.FSize * 0.6f));
					cL2L.List.Add(new PointF(poff.X-0.010f, poff.Y+gplot.FSize * 0.6f));

					Chart.Add(cL2L);

					cL2P = new ChartPath();
					cL2P.TheColor = gplot.TheColor;
					cL2P.Path.AddEllipse(new RectangleF(poff.X-0.05f, poff.Y, 0.035f / Chart.Ratio, 0.035f));
					cL2P.Mode = ChartRender.FillPath;

					Chart.Add(cL2P);

					cL2T = new ChartText();
					cL2T.TheColor = Color.Black;
					cL2T.Text = "Minimum Surrender Value if rates go up";
					cL2T.ThePoint = poff;
					cL2T.FSize    = gplot.FSize;

					Chart.Add(cL2T);

					poff.Y += gplot.FSize * 1.25f;

					#endregion

					break;
				#endregion
			}

			#region --- Output ---

			// Only Style 0 hands the built chart to the graph; other styles let the graph size
			// columns and rows from its declared series. Description is set in both cases.
			if(Style == 0){
				TheGraph.CustomChart = Chart;
			}
			else{
				TheGraph.AutoColumn();
				TheGraph.AutoRow();
			}

			TheGraph.Description = Description;
			#endregion

		}

		/// <summary>
		/// Adds the client name as a bold, shadowed, centred title at 8% of the height, with the
		/// product name in smaller type below it at 13%.
		/// </summary>
		void ChartHeading(ChartList chart, ProdProfile Profile, Packet DataPerson){

			ChartText ct1 = new ChartText();

			ct1.TheColor = Color.Black;

			ct1.Text     = DataPerson.GetString("ClientName");

			ct1.ThePoint = new PointF(0.5f, 0.08f);

			ct1.XAlign   = ChartXAlign.Center;
			ct1.YAlign   = ChartYAlign.Center;

			ct1.FSize    = 0.06f;
			ct1.FStyle  |= FontStyle.Bold;

			ct1.Shadow   = true;

			chart.Add(ct1);

			ChartText ct2 = new ChartText();

			ct2.TheColor = Color.Black;

			ct2.Text     = Profile.GetString("Name").Replace("[SM]", string.Empty);

			ct2.ThePoint = new PointF(0.5f, 0.13f);

			ct2.XAlign   = ChartXAlign.Center;
			ct2.YAlign   = ChartYAlign.Center;

			ct2.FSize    = 0.035f;

			chart.Add(ct2);
		}

		/// <summary>
		/// X labels are the column values passed in. Each y tick sits at value/scale with a dollar
		/// label, so a scale at least as large as the top tick keeps the ticks within 0..1,
		/// matching the bar heights.
		/// </summary>
		void ChartAxis(ChartList chart, double scale, ArrayList c_list, ArrayList r_list) {

			#region --- Create X Axis ---

			PlotList cplot = new PlotList();

			cplot.TheColor = Color.Black;
			cplot.FSize    = 0.0385f;

			foreach (int n in c_list) {
				cplot.Add(new PlotData(n.ToString()));
			}

			PlotGraph.XAxis(chart, cplot);

			#endregion

			#region --- Create Y Axis ---

			PlotList rplot = new PlotList();

			rplot.TheColor = Color.Black;
			rplot.FSize    = 0.0385f;

			foreach (double xx in r_list) {
				rplot.Add(new PlotData((float) (xx / scale), TextForm.SetDollar(xx)));
			}

			PlotGraph.YAxis(chart, rplot, PlotSide.Left, true, false);

			#endregion

		}
	}
}
