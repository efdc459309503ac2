/*
 * Builds one named chart for a product illustration into a supplied Graph, chosen by the "Graph"
 * option, from yearly series in the DataOut packet. DoGraph resets the graph to an aspect ratio
 * and applies a style. It then reads the BOY flag and the age range into fields and runs one
 * switch case per graph name. For style 0 it draws by hand into a ChartList through the private
 * helpers (heading, axes, value ranges, legend) and attaches that list as the custom chart at the
 * end. Other styles feed named series into the Graph itself, and the index-rate cases always take
 * that route. Hand-drawn values are scaled to 0..1 against a floor and ceiling taken from the
 * graph's own suggested rows.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using Library;

namespace EIAGraph {

    /// <summary>Used to generate graphs</summary>
    public class EIAGraph : ProdGraph {
        /// <summary>
        /// Read from the DataOut "BOY" entry on every DoGraph call. When true, the keys built with
        /// Prefix get a leading "_" and column numbers are not shifted (Governor 0).
        /// </summary>
        private bool BOY;
        /// <summary>
        /// AgeStart and AgeStop bound the yearly index range used by the account value and
        /// index-rate graphs, with AgeStop excluded. The outlay graph uses AgeStart but stops at a
        /// fixed 95. Both are refreshed from DataOut on every DoGraph call.
        /// </summary>
        private int AgeStart;
        private int AgeStop;
        /// <summary>
        /// Read from DataOut together with the other two ages on every DoGraph call.
        /// </summary>
        private int AgeExpire;

        /// <summary>Create an instance</summary>
        public EIAGraph() {
            // Version metadata comes from AssemblyInfo: its version string, description and path
            // are stored in the inherited VNum, Comment and RPath.
            AssemblyInfo Version = new AssemblyInfo();
            VNum = Version.Version.ToString();
            Comment = Version.Description;
            RPath = Version.RPath;
            VNum = "2";
        }

        /// <summary>Create graph</summary>
        /// <param name="Profile">Profile</param>
        /// <param name="DataPerson">Person data</param>
        /// <param name="DataIn">General In</param>
        /// <param name="DataOut">General Out</param>
        /// <param name="DataOption">Packet containing name of graph</param>
        /// <param name="TheGraph">Graph to setup</param>
        public override void DoGraph(
            ProdProfile Profile,
            Packet DataPerson,
            Packet DataIn,
            Packet DataOut,
            Packet DataOption,
            Graph TheGraph
        ) {
            // The option is trimmed first, so a value of only spaces counts as empty and raises
            // the exception below. The trimmed name keeps its case for the graph's Name, while
            // every switch compares its upper-case form.
            string GraphName = DataOption.GetString("Graph").Trim();
            if (GraphName.Length <= 0) {
                throw new Exception("Invalid \"Graph\"");
            }

            // Width-to-height ratio passed to Reset: 16:9 for most graphs, and the wider 8:3 for
            // the combined and MVA impact charts, which carry four and two long series. The
            // initial value is always replaced by the switch.
            float Ratio = 1.7777777777F;
            switch (GraphName.ToUpper()) {
                case "COMBINED":
                case "MVAIMPACT": Ratio = 2.6666666667F; break;
                default:          Ratio = 1.7777777777F; break;
            }
            // Reset runs before the name, layout, colors and title are set, so those settings
            // apply to the reset graph. The ChartList built further down reads TheGraph.Ratio, the
            // value in place after this call.
            TheGraph.Reset(Ratio);
            TheGraph.Name = GraphName;
            // Layout is only overwritten when the option packet carries a "Layout" value;
            // otherwise whatever Reset left stays.
            if (DataOption.TestValue("Layout")) {
                TheGraph.Layout = DataOption.GetString("Layout");
            }

            // Style 0 selects the hand-drawn path: a plain white backdrop with black label, legend
            // and title text here, then primitives collected in Chart, which is attached only for
            // this style. Any non-zero style instead gets the graph's own title and, except where
            // a case draws into Chart, its own series rendering.
            int Style = DataOption.GetInt32("Style");
            if (Style == 0) {
                TheGraph.BackdropSolid(Color.FromArgb(255, 255, 255));
                TheGraph.ColorOfLabel = Color.FromArgb(0, 0, 0);
                TheGraph.ColorOfLegend = Color.FromArgb(0, 0, 0);
                TheGraph.ColorOfTitle = Color.FromArgb(0, 0, 0);
            } else {
                // Theme only matters for non-zero styles. A non-zero theme sets the mask color, a
                // white-to-light-grey fade and black text. Theme 0 keeps the colors Reset left.
                // The base color and the title are applied either way.
                int Theme = DataOption.GetInt32("Theme");
                if (Theme != 0) {
                    TheGraph.ColorOfMask = Color.FromArgb(255, 0, 255);
                    TheGraph.BackdropFade(
                        Color.FromArgb(255, 255, 255),
                        Color.FromArgb(232, 232, 232)
                    );
                    TheGraph.ColorOfLabel = Color.FromArgb(0, 0, 0);
                    TheGraph.ColorOfLegend = Color.FromArgb(0, 0, 0);
                    TheGraph.ColorOfTitle = Color.FromArgb(0, 0, 0);
                }
                TheGraph.ColorOfBase = Color.FromArgb(96, 255, 255);
                // The title has two lines: the client's name and the profile name with every
                // "[SM]" marker removed. The second argument, 0.05, is passed through to
                // TitleText.
                TheGraph.TitleText(
                    new string[] {
                        DataPerson.GetString("ClientName"),
                        Profile.GetString("Name").Replace("[SM]", string.Empty),
                    },
                    0.05f
                );
            }

#region collect data and run
            // BOY decides how yearly indexes map to column labels. With BOY false, Governor is 1:
            // data index i shows under column i + 1 and keys are read bare, such as "ITRV". With
            // BOY true, Governor is 0: index i shows under column i and keys become "_ITRV".
            BOY = DataOut.GetBoolean("BOY");
            int Governor = 1;
            string Prefix = string.Empty;
            if (BOY) {
                Governor = 0;
                Prefix = "_";
            }
            // The three ages are read once per call and held in fields. Every later loop in the
            // account value and index-rate cases uses AgeStart and AgeStop from here.
            AgeStart = DataOut.GetInt32("AgeStart");
            AgeStop  = DataOut.GetInt32("AgeStop");
            AgeExpire = DataOut.GetInt32("AgeExpire");

            // Description stays empty unless a case appends to it. Only the account value, outlay
            // and index-rate cases do, so every other graph ends with an empty description.
            string Description = string.Empty;
            // Chart is created from the graph's ratio after Reset and collects the hand-drawn
            // text, lines and plots of whichever case runs.
            ChartList Chart = new ChartList(TheGraph.Ratio);
            // Legend anchor for the account value and outlay charts. Each entry moves it down by
            // that series' font size, 0.0425, so entries stack at y 0.05, 0.0925 and 0.135.
            PointF TextPoint = new PointF(0.775F, 0.05F);
            // A graph name that matches no case leaves the reset, styled graph without data and
            // with an empty description.
            switch (GraphName.ToUpper()) {
#region Account Value
                case "ACCOUNTVALUE": {
                    // Style 0 draws projected and guaranteed values as bars on a custom chart.
                    // Other styles hand the same two series to the graph as named data.
                    if (Style == 0) {
                        ChartHeading(Chart, Profile, DataPerson);

                        // The scan covers indexes AgeStart through AgeStop - 1, the same span the
                        // columns show after the Governor shift.
                        int i0 = AgeStart;
                        int i1 = AgeStop;

                        // MinValue stays 0, so the value axis always starts at zero. MaxValue
                        // tracks the largest projected or guaranteed value. When no value is above
                        // zero, the chart gets only its heading and no axes or bars.
                        double MinValue = 0d;
                        double MaxValue = 0d;
                        for (int i = i0; i < i1; i++) {
                            // Both series go through the same maximum, so they share one vertical
                            // scale and the bars can be compared directly.
                            if (MaxValue < DataOut.GetDouble(Prefix + "ITRV", i)) {
                                MaxValue = DataOut.GetDouble(Prefix + "ITRV", i);
                            }
                            if (MaxValue < DataOut.GetDouble(Prefix + "GTRV", i)) {
                                MaxValue = DataOut.GetDouble(Prefix + "GTRV", i);
                            }
                        }
                        if (MaxValue > 0d) {
                            // PeekColumn and PeekRow return the column numbers and row values used
                            // for the axes. Example with Governor 1, AgeStart 45 and AgeStop 100:
                            // columns are requested from 46 to 100, and each returned column c
                            // later reads data index c - 1.
                            ArrayList CList = TheGraph.PeekColumn(
                                i0 + Governor,
                                i1 + Governor - 1
                            );
                            ArrayList RList = TheGraph.PeekRow(
                                MinValue,
                                MaxValue
                            );
                            // The top of the axis is the larger of the data maximum and the last
                            // row value, so no bar or gridline divides above 1.0. With MaxValue
                            // 182,000 and a top row of 200,000, fMaxValue is 200,000 and a value
                            // of 100,000 plots at 0.5.
                            double fMaxValue = Math.Max(
                                MaxValue, (double)RList[RList.Count - 1]
                            );
                            // ChartAxis divides the row values by the same fMaxValue, which keeps
                            // the labels in line with the bars.
                            ChartAxis(Chart, fMaxValue, CList, RList);

                            // Both bar colors have alpha 0xC0, so they are partly transparent and
                            // overlapping bars remain visible. Each series also sets the lead-in
                            // and lead-out option flags.
                            PlotList P0 = new PlotList();
                            P0.TheColor = Color.FromArgb(0xC0, 0x60, 0x60, 0xD4);
                            P0.FSize = 0.0425F;
                            P0.Option |= PlotList.OptLeadIn | PlotList.OptLeadOut;
                            PlotList P1 = new PlotList();
                            P1.TheColor = Color.FromArgb(0xC0, 0xD4, 0x60, 0x60);
                            P1.FSize = 0.0425F;
                            P1.Option |= PlotList.OptLeadIn | PlotList.OptLeadOut;
                            // One bar per returned column: the column number is shifted back by
                            // Governor to the data index it labels.
                            foreach (int i in CList) {
                                float PV0 = (float)(
                                    DataOut.GetDouble(Prefix + "ITRV", i - Governor)
                                    / fMaxValue
                                );
                                float PV1 = (float)(
                                    DataOut.GetDouble(Prefix + "GTRV", i - Governor)
                                    / fMaxValue
                                );
                                P0.Add(new PlotData(PV0));
                                P1.Add(new PlotData(PV1));
                            }

                            // Projected bars are drawn before guaranteed ones, and the legend
                            // lists them in the same order.
                            PlotGraph.Bar(Chart, P0);
                            PlotGraph.Bar(Chart, P1);
                            PlotGraph.Legend(
                                Chart, P0, "Projected Value",
                                Color.FromArgb(0, 0, 0), TextPoint
                            );
                            // The legend point moves down by the font size after each entry so the
                            // next label sits below it.
                            TextPoint.Y += P0.FSize;
                            PlotGraph.Legend(
                                Chart, P1, "Guaranteed Value",
                                Color.FromArgb(0, 0, 0), TextPoint
                            );
                            TextPoint.Y += P1.FSize;
                        }
                    } else {
                        // Non-zero styles register two named series over the Governor-shifted
                        // column range. They then set one value per year under the same shifted
                        // column. AutoColumn and AutoRow run only after all values are in.
                        TheGraph.DataAdd(
                            "Guaranteed Value",
                            AgeStart + Governor, AgeStop + Governor - 1,
                            Color.FromArgb(0xFF, 0x60, 0x60),
                            2.0F
                        );
                        TheGraph.DataAdd(
                            "Projected Value",
                            AgeStart + Governor, AgeStop + Governor - 1,
                            Color.FromArgb(0x60, 0x60, 0xFF),
                            2.0F
                        );
                        // Data index i goes under column i + Governor, matching the range given to
                        // DataAdd: AgeStart 45 with Governor 1 fills columns 46 up to AgeStop.
                        for (int i = AgeStart; i < AgeStop; i++) {
                            TheGraph.SetValue(
                                "Guaranteed Value",
                                i + Governor,
                                DataOut.GetDouble(Prefix + "GTRV", i)
                            );
                            TheGraph.SetValue(
                                "Projected Value",
                                i + Governor,
                                DataOut.GetDouble(Prefix + "ITRV", i)
                            );
                        }
                        TheGraph.AutoColumn();
                        TheGraph.AutoRow();
                    }
                    // The text is appended to Description whatever the style, even when the
                    // style-0 chart drew nothing because no value was positive.
                    Description += "This graph illustrates "
                        + "guaranteed and projected account values.";
                    break;
                }
#endregion
#region Outlay
                case "OUTLAY": {
                    // IncomeTotal is a running sum of IW plus IRB over the years, not a single
                    // year's amount. With 1,000 of income a year it reads 1,000, 2,000 and 3,000
                    // at successive ages. It is reset to zero before every pass.
                    decimal IncomeTotal = 0M;
                    if (Style == 0) {
                        ChartHeading(Chart, Profile, DataPerson);

                        int i0 = AgeStart;
                        // The outlay span ends at a fixed index 95, excluded, instead of AgeStop.
                        // The chart therefore covers indexes AgeStart through 94 whatever the stop
                        // age.
                        int i1 = 95;
                        double MinValue = 0d;
                        double MaxValue = 0d;
                        IncomeTotal = 0M;
                        // The maximum covers the cumulative income as well as the projected value
                        // and total paid, so all three series fit under one scale. Because income
                        // only accumulates, the last year's total is usually the largest income
                        // figure.
                        for (int i = i0; i < i1; i++) {
                            IncomeTotal += DataOut.GetDecimal(Prefix + "IW", i)
                                + DataOut.GetDecimal(Prefix + "IRB", i);
                            if (MaxValue < DataOut.GetDouble(Prefix + "ITRV", i)) {
                                MaxValue = DataOut.GetDouble(Prefix + "ITRV", i);
                            }
                            if (MaxValue < DataOut.GetDouble(Prefix + "TP", i)) {
                                MaxValue = DataOut.GetDouble(Prefix + "TP", i);
                            }
                            if (MaxValue < (double)IncomeTotal) {
                                MaxValue = (double)IncomeTotal;
                            }
                        }

                        // As on the account value chart, only a positive maximum produces axes and
                        // plots, and the axis starts at zero.
                        if (MaxValue > 0d) {
                            ArrayList CList = TheGraph.PeekColumn(
                                i0 + Governor,
                                i1 + Governor - 1
                            );
                            ArrayList RList = TheGraph.PeekRow(
                                MinValue,
                                MaxValue
                            );
                            // Same top-of-axis rule as the account value chart: dividing by
                            // fMaxValue keeps every point at or below 1.0.
                            double fMaxValue = Math.Max(
                                MaxValue, (double)RList[RList.Count - 1]
                            );
                            ChartAxis(Chart, fMaxValue, CList, RList);

                            // Three partly transparent series: total paid, projected value and
                            // cumulative income.
                            PlotList P0 = new PlotList();
                            P0.TheColor = Color.FromArgb(0xC0, 0xD4, 0xD4, 0x60);
                            P0.FSize = 0.0425F;
                            P0.Option |= PlotList.OptLeadIn | PlotList.OptLeadOut;
                            PlotList P1 = new PlotList();
                            P1.TheColor = Color.FromArgb(0xC0, 0x60, 0x60, 0xD4);
                            P1.FSize = 0.0425F;
                            P1.Option |= PlotList.OptLeadIn | PlotList.OptLeadOut;
                            PlotList P2 = new PlotList();
                            P2.TheColor = Color.FromArgb(0xC0, 0x60, 0xD4, 0x60);
                            P2.FSize = 0.0425F;
                            P2.Option |= PlotList.OptLeadIn | PlotList.OptLeadOut;
                            // Projected value bars follow the returned columns with the Governor
                            // shift, as on the account value chart.
                            foreach (int i in CList) {
                                float PV1 = (float)(
                                    DataOut.GetDouble(Prefix + "ITRV", i - Governor)
                                    / fMaxValue
                                );
                                P1.Add(new PlotData(PV1));
                            }
                            // Total paid and cumulative income are built straight from the index
                            // range rather than from CList. The running total therefore restarts
                            // here at AgeStart.
                            IncomeTotal = 0M;
                            // Each pass adds that year's IW and IRB before scaling, so point k
                            // holds the income accumulated through year AgeStart + k.
                            for (int i = i0; i < i1; i++) {
                                IncomeTotal += DataOut.GetDecimal(Prefix + "IW", i)
                                    + DataOut.GetDecimal(Prefix + "IRB", i);
                                float PV0 = (float)(
                                    DataOut.GetDouble(Prefix + "TP", i)
                                    / fMaxValue
                                );
                                float PV2 = (float)(
                                    (double)IncomeTotal
                                    / fMaxValue
                                );
                                P0.Add(new PlotData(PV0));
                                P2.Add(new PlotData(PV2));
                            }

                            PlotGraph.Line(Chart, P0, 0.020F);
                            PlotGraph.Bar(Chart, P1);
                            PlotGraph.Area(Chart, P2);
                            PlotGraph.Legend(
                                Chart, P0, "Total Paid",
                                Color.FromArgb(0, 0, 0), TextPoint
                            );
                            TextPoint.Y += P0.FSize;
                            PlotGraph.Legend(
                                Chart, P1, "Projected Value",
                                Color.FromArgb(0, 0, 0), TextPoint
                            );
                            TextPoint.Y += P1.FSize;
                            PlotGraph.Legend(
                                Chart, P2, "Total Income",
                                Color.FromArgb(0, 0, 0), TextPoint
                            );
                            TextPoint.Y += P2.FSize;
                        }
                    } else {
                        // Non-zero styles register the same three series over AgeStart to 94,
                        // shifted by Governor, and pass the widths 1, 2 and 3.
                        TheGraph.DataAdd(
                            "Total Income",
                            AgeStart + Governor, 95 + Governor - 1,
                            Color.FromArgb(0x60, 0xFF, 0x60),
                            1.0F
                        );
                        TheGraph.DataAdd(
                            "Projected Value",
                            AgeStart + Governor, 95 + Governor - 1,
                            Color.FromArgb(0x60, 0x60, 0xFF),
                            2.0F
                        );
                        TheGraph.DataAdd(
                            "Total Paid",
                            AgeStart + Governor, 95 + Governor - 1,
                            Color.FromArgb(0xFF, 0xFF, 0x60),
                            3.0F
                        );
                        // The running income total starts again from zero before the per-year loop
                        // fills all three series.
                        IncomeTotal = 0M;
                        for (int i = AgeStart; i < 95; i++) {
                            IncomeTotal += DataOut.GetDecimal(Prefix + "IW", i)
                                + DataOut.GetDecimal(Prefix + "IRB", i);
                            TheGraph.SetValue(
                                "Total Income",
                                i + Governor,
                                (double)IncomeTotal
                            );
                            TheGraph.SetValue(
                                "Projected Value",
                                i + Governor,
                                DataOut.GetDouble(Prefix + "ITRV", i)
                            );
                            TheGraph.SetValue(
                                "Total Paid",
                                i + Governor,
                                DataOut.GetDouble(Prefix + "TP", i)
                            );
                        }
                        TheGraph.AutoColumn();
                        TheGraph.AutoRow();
                    }
                    Description += "This graph illustrates "
                        + "the outlays.";
                    break;
                }
#endregion
#region IndexRateX (0-4)
                // The five INDEXRATE cases are identical except for the digit in their keys (II0R
                // and II0H, MethodName0 here). A change made to one usually belongs in all five.
                // They always use the graph's own series and rows, whatever the style, and draw
                // nothing into Chart.
                case "INDEXRATE0": {
                    // The minimum and maximum start at 0, so the range always contains zero even
                    // when every rate is positive or every rate is negative.
                    decimal MinRateValue = new decimal(0);
                    decimal MaxRateValue = new decimal(0);
                    int i0 = AgeStart;
                    int i1 = AgeStop;
                    for (int i = i0; i < i1; i++) {
                        decimal v0 = DataOut.GetDecimal(Prefix + "II0R", i);
                        // Both the method's rate and the S&P 500 comparison widen the same bounds,
                        // so the two lines share one scale.
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                        v0 = DataOut.GetDecimal(Prefix + "II0H", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                    }
                    // Both bounds are widened to whole steps of 10 with at least one step of
                    // margin. Convert.ToInt32 on a decimal rounds to the nearest integer, with
                    // halves going to even. Example: a minimum of -23.4 gives -22.4 / 10 = -2.24,
                    // rounded to -2, minus 1, times 10 = -30. A maximum of 12.5 gives 11.5 / 10 =
                    // 1.15, rounded to 1, plus 1, times 10 = 20. All-zero data gives -10 and 10.
                    int Lowest = (Convert.ToInt32(
                        Math.Min(new decimal(0), MinRateValue + new decimal(1)
                    ) / new decimal(10)) - 1) * 10;
                    int Highest = (Convert.ToInt32(
                        Math.Max(new decimal(0), MaxRateValue - new decimal(1)
                    ) / new decimal(10)) + 1) * 10;

                    // The method name from DataOut labels the first series and is lower-cased into
                    // the description. The second series is always labelled "S&P 500" and reads
                    // the II0H key.
                    string Name = DataOut.GetString("MethodName0");
                    TheGraph.DataAdd(
                        Name,
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0x60, 0xFF, 0x60),
                        3.0F
                    );
                    TheGraph.DataAdd(
                        "S&P 500",
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0xFF, 0x60, 0x60),
                        3.0F
                    );
                    // Every value is shifted up by -Lowest so the lowest row sits at 0. With
                    // Lowest -30, a rate of 5 is stored as 35 and lands halfway between the rows
                    // labelled 0.0% and 10.0%.
                    for (int i = AgeStart; i < AgeStop; i++) {
                        TheGraph.SetValue(
                            Name,
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II0R", i) - Lowest
                        );
                        TheGraph.SetValue(
                            "S&P 500",
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II0H", i) - Lowest
                        );
                    }
                    // Lines are scaled to 0.65 of their width before the columns are generated.
                    TheGraph.LineWidthScale = 0.65F;
                    TheGraph.AutoColumn();
                    // Rows are added by hand instead of through AutoRow: Count steps of 10 from 0,
                    // each labelled with the rate it stands for. With Lowest -30 and Highest 20,
                    // Count is 6 and rows 0 to 50 read -30.0% to 20.0%.
                    int Count = (Highest - Lowest) / 10 + 1;
                    for (int i = 0; i < Count; i++) {
                        // The label adds the ".0%" suffix to the whole-number rate, so the row
                        // values and labels always differ by exactly Lowest.
                        TheGraph.RowAdd(i * 10, (Lowest + i * 10) + ".0%");
                    }

                    // The description names the method as given by DataOut, in lower case.
                    Description += "This graph illustrates the "
                        + "indexed interest rate as compared to "
                        + "the S&P 500 annual growth using the "
                        + Name.ToLower() + " method.";
                    break;
                }
                // Same steps as INDEXRATE0 using the II1R and II1H keys and MethodName1.
                case "INDEXRATE1": {
                    decimal MinRateValue = new decimal(0);
                    decimal MaxRateValue = new decimal(0);
                    int i0 = AgeStart;
                    int i1 = AgeStop;
                    for (int i = i0; i < i1; i++) {
                        decimal v0 = DataOut.GetDecimal(Prefix + "II1R", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                        v0 = DataOut.GetDecimal(Prefix + "II1H", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                    }
                    // Same rounding to steps of 10 with one step of margin as the INDEXRATE0 case.
                    int Lowest = (Convert.ToInt32(
                        Math.Min(new decimal(0), MinRateValue + new decimal(1)
                    ) / new decimal(10)) - 1) * 10;
                    int Highest = (Convert.ToInt32(
                        Math.Max(new decimal(0), MaxRateValue - new decimal(1)
                    ) / new decimal(10)) + 1) * 10;

                    string Name = DataOut.GetString("MethodName1");
                    TheGraph.DataAdd(
                        Name,
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0x60, 0xFF, 0x60),
                        3.0F
                    );
                    TheGraph.DataAdd(
                        "S&P 500",
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0xFF, 0x60, 0x60),
                        3.0F
                    );
                    for (int i = AgeStart; i < AgeStop; i++) {
                        TheGraph.SetValue(
                            Name,
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II1R", i) - Lowest
                        );
                        TheGraph.SetValue(
                            "S&P 500",
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II1H", i) - Lowest
                        );
                    }
                    TheGraph.LineWidthScale = 0.65F;
                    TheGraph.AutoColumn();
                    int Count = (Highest - Lowest) / 10 + 1;
                    for (int i = 0; i < Count; i++) {
                        TheGraph.RowAdd(i * 10, (Lowest + i * 10) + ".0%");
                    }

                    Description += "This graph illustrates the "
                        + "indexed interest rate as compared to "
                        + "the S&P 500 annual growth using the "
                        + Name.ToLower() + " method.";
                    break;
                }
                // Same steps as INDEXRATE0 using the II2R and II2H keys and MethodName2.
                case "INDEXRATE2": {
                    decimal MinRateValue = new decimal(0);
                    decimal MaxRateValue = new decimal(0);
                    int i0 = AgeStart;
                    int i1 = AgeStop;
                    for (int i = i0; i < i1; i++) {
                        decimal v0 = DataOut.GetDecimal(Prefix + "II2R", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                        v0 = DataOut.GetDecimal(Prefix + "II2H", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                    }
                    int Lowest = (Convert.ToInt32(
                        Math.Min(new decimal(0), MinRateValue + new decimal(1)
                    ) / new decimal(10)) - 1) * 10;
                    int Highest = (Convert.ToInt32(
                        Math.Max(new decimal(0), MaxRateValue - new decimal(1)
                    ) / new decimal(10)) + 1) * 10;

                    string Name = DataOut.GetString("MethodName2");
                    TheGraph.DataAdd(
                        Name,
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0x60, 0xFF, 0x60),
                        3.0F
                    );
                    TheGraph.DataAdd(
                        "S&P 500",
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0xFF, 0x60, 0x60),
                        3.0F
                    );
                    for (int i = AgeStart; i < AgeStop; i++) {
                        TheGraph.SetValue(
                            Name,
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II2R", i) - Lowest
                        );
                        TheGraph.SetValue(
                            "S&P 500",
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II2H", i) - Lowest
                        );
                    }
                    TheGraph.LineWidthScale = 0.65F;
                    TheGraph.AutoColumn();
                    int Count = (Highest - Lowest) / 10 + 1;
                    for (int i = 0; i < Count; i++) {
                        TheGraph.RowAdd(i * 10, (Lowest + i * 10) + ".0%");
                    }

                    Description += "This graph illustrates the "
                        + "indexed interest rate as compared to "
                        + "the S&P 500 annual growth using the "
                        + Name.ToLower() + " method.";
                    break;
                }
                // Same steps as INDEXRATE0 using the II3R and II3H keys and MethodName3.
                case "INDEXRATE3": {
                    decimal MinRateValue = new decimal(0);
                    decimal MaxRateValue = new decimal(0);
                    int i0 = AgeStart;
                    int i1 = AgeStop;
                    for (int i = i0; i < i1; i++) {
                        decimal v0 = DataOut.GetDecimal(Prefix + "II3R", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                        v0 = DataOut.GetDecimal(Prefix + "II3H", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                    }
                    int Lowest = (Convert.ToInt32(
                        Math.Min(new decimal(0), MinRateValue + new decimal(1)
                    ) / new decimal(10)) - 1) * 10;
                    int Highest = (Convert.ToInt32(
                        Math.Max(new decimal(0), MaxRateValue - new decimal(1)
                    ) / new decimal(10)) + 1) * 10;

                    string Name = DataOut.GetString("MethodName3");
                    TheGraph.DataAdd(
                        Name,
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0x60, 0xFF, 0x60),
                        3.0F
                    );
                    TheGraph.DataAdd(
                        "S&P 500",
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0xFF, 0x60, 0x60),
                        3.0F
                    );
                    for (int i = AgeStart; i < AgeStop; i++) {
                        TheGraph.SetValue(
                            Name,
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II3R", i) - Lowest
                        );
                        TheGraph.SetValue(
                            "S&P 500",
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II3H", i) - Lowest
                        );
                    }
                    TheGraph.LineWidthScale = 0.65F;
                    TheGraph.AutoColumn();
                    int Count = (Highest - Lowest) / 10 + 1;
                    for (int i = 0; i < Count; i++) {
                        TheGraph.RowAdd(i * 10, (Lowest + i * 10) + ".0%");
                    }

                    Description += "This graph illustrates the "
                        + "indexed interest rate as compared to "
                        + "the S&P 500 annual growth using the "
                        + Name.ToLower() + " method.";
                    break;
                }
                // Same steps as INDEXRATE0 using the II4R and II4H keys and MethodName4.
                case "INDEXRATE4": {
                    decimal MinRateValue = new decimal(0);
                    decimal MaxRateValue = new decimal(0);
                    int i0 = AgeStart;
                    int i1 = AgeStop;
                    for (int i = i0; i < i1; i++) {
                        decimal v0 = DataOut.GetDecimal(Prefix + "II4R", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                        v0 = DataOut.GetDecimal(Prefix + "II4H", i);
                        if (MinRateValue > v0) {
                            MinRateValue = v0;
                        }
                        if (MaxRateValue < v0) {
                            MaxRateValue = v0;
                        }
                    }
                    int Lowest = (Convert.ToInt32(
                        Math.Min(new decimal(0), MinRateValue + new decimal(1)
                    ) / new decimal(10)) - 1) * 10;
                    int Highest = (Convert.ToInt32(
                        Math.Max(new decimal(0), MaxRateValue - new decimal(1)
                    ) / new decimal(10)) + 1) * 10;

                    string Name = DataOut.GetString("MethodName4");
                    TheGraph.DataAdd(
                        Name,
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0x60, 0xFF, 0x60),
                        3.0F
                    );
                    TheGraph.DataAdd(
                        "S&P 500",
                        AgeStart + Governor, AgeStop + Governor - 1,
                        Color.FromArgb(0xFF, 0x60, 0x60),
                        3.0F
                    );
                    for (int i = AgeStart; i < AgeStop; i++) {
                        TheGraph.SetValue(
                            Name,
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II4R", i) - Lowest
                        );
                        TheGraph.SetValue(
                            "S&P 500",
                            i + Governor,
                            DataOut.GetDouble(Prefix + "II4H", i) - Lowest
                        );
                    }
                    TheGraph.LineWidthScale = 0.65F;
                    TheGraph.AutoColumn();
                    int Count = (Highest - Lowest) / 10 + 1;
                    for (int i = 0; i < Count; i++) {
                        TheGraph.RowAdd(i * 10, (Lowest + i * 10) + ".0%");
                    }

                    Description += "This graph illustrates the "
                        + "indexed interest rate as compared to "
                        + "the S&P 500 annual growth using the "
                        + Name.ToLower() + " method.";
                    break;
                }
#endregion
#region Strategy Analysis
                // The strategy analysis chart always draws into Chart, so it shows only with style
                // 0. It plots account and surrender values for one strategy and one scenario.
                case "STRATEGYANALYSIS": {
                    // Strategy indexes the DataStrategy packet array. A value outside 0 to 4 falls
                    // back to 0 instead of failing.
                    int Strategy = DataOption.GetInt32("Strategy");
                    switch (Strategy) {
                        case  0:
                        case  1:
                        case  2:
                        case  3:
                        case  4: break;
                        default:
                            Strategy = 0;
                            break;
                    }

                    // Analysis is checked in trimmed upper case, but the value kept is the string
                    // as given, and that string later forms the "Data" + Analysis packet name. Any
                    // unrecognised value becomes "Last".
                    string Analysis = DataOption.GetString("Analysis");
                    switch (Analysis.Trim().ToUpper()) {
                        case "BEST":
                        case "WORST":
                        case "LAST": break;
                        default:
                            Analysis = "Last";
                            break;
                    }

                    // YearsShow and SurrYears come from the top-level output. The selected
                    // strategy packet carries its own YearsShow and YearsWindow, which the heading
                    // and the column span use.
                    int YearsShow   = DataOut.GetInt32("YearsShow");
                    int YearsWindow = DataOut.GetInt32("YearsWindow");
                    int SurrYears = DataOut.GetInt32("SurrYears");
                    Packet DataStrategy = DataOut.GetPacket("DataStrategy", Strategy);
                    int YearsShowReport = DataStrategy.GetInt32("YearsShow");
                    int YearsWindowReport = DataStrategy.GetInt32("YearsWindow");
                        // The heading is added before the axes and plots, so it is drawn first.
                        StrategyHeading(
                            Chart,
                            YearsShowReport, YearsWindowReport,
                            DataStrategy, Analysis
                        );

                        int iMin = 0;
                        int iMax = YearsShowReport;
                        double AxisMin = 0D;
                        double AxisMax = 0D;
                        // The value range spans indexes 0 through YearsShow of every strategy
                        // packet and of all three scenarios. A different strategy or analysis
                        // therefore keeps the same vertical scale.
                        StrategyRange(DataOut, 0, YearsShow, ref AxisMin, ref AxisMax);
                        // Columns run from 0 to the report's YearsShow.
                        ArrayList CList = TheGraph.PeekColumn(iMin, iMax);
                        ArrayList RList = TheGraph.PeekRow(AxisMin, AxisMax);
                        // The floor and ceiling take the wider of the data range and the first and
                        // last suggested rows, so every row and every value fits between them.
                        double AxisFloor = Math.Min(AxisMin, (double)RList[0]);
                        double AxisCeiling = Math.Max(AxisMax, (double)RList[RList.Count - 1]);
                        StrategyAxis(Chart, AxisFloor, AxisCeiling, CList, RList);

                        // Values are mapped into 0..1 by (v - floor) / (ceiling - floor). With
                        // floor 100,000 and ceiling 150,000, an account value of 125,000 plots at
                        // 0.5.
                        Packet DR = DataStrategy.GetPacket("Data" + Analysis);
                        PlotList P0 = new PlotList();
                        P0.TheColor = Color.FromArgb(0xC0, 0x60, 0x60, 0xC4);
                        P0.FSize = 0.0400F;
                        PlotList P1 = new PlotList();
                        P1.TheColor = Color.FromArgb(0xC0, 0x60, 0xC4, 0x60);
                        P1.FSize = 0.0400F;
                        foreach (int i in CList) {
                            float AccountValue = (float)(
                                (DR.GetDouble("AV", i) - AxisFloor)
                                / (AxisCeiling - AxisFloor)
                            );
                            float SurrenderValue = (float)(
                                (DR.GetDouble("SV", i) - AxisFloor)
                                / (AxisCeiling - AxisFloor)
                            );
                            P0.Add(new PlotData(AccountValue));
                            // Surrender values are plotted only up to and including column
                            // SurrYears. Later columns get 0, which sits at the axis floor rather
                            // than at a zero amount.
                            if (i <= SurrYears) {
                                P1.Add(new PlotData(SurrenderValue));
                            } else {
                                P1.Add(new PlotData(0F));
                            }
                        }
                        PlotGraph.Line(Chart, P0, 0.020F);
                        // The surrender line is dashed, and StrategyLegend draws its sample dashed
                        // to match.
                        PlotGraph.Line(Chart, P1, 0.020F, DashStyle.Dash);

                        StrategyLegend(Chart, P0, P1);

                    break;
                }
#endregion
#region Combined
                // The combined chart always draws into Chart, so it shows only with style 0. It
                // plots account values of the Best, Worst, Last and Guaranteed scenarios for one
                // strategy on shared axes.
                case "COMBINED": {
                    // Same clamping as the strategy analysis case: strategies outside 0 to 4 fall
                    // back to 0.
                    int Strategy = DataOption.GetInt32("Strategy");
                    switch (Strategy) {
                        case  0:
                        case  1:
                        case  2:
                        case  3:
                        case  4: break;
                        default:
                            Strategy = 0;
                            break;
                    }

                    int YearsShow   = DataOut.GetInt32("YearsShow");
                    int YearsWindow = DataOut.GetInt32("YearsWindow");
                    Packet DataStrategy = DataOut.GetPacket("DataStrategy", Strategy);
                    int YearsShowReport = DataStrategy.GetInt32("YearsShow");
                    int YearsWindowReport = DataStrategy.GetInt32("YearsWindow");

                    int iMin = 0;
                    int iMax = YearsShowReport;
                    double AxisMin = 0D;
                    double AxisMax = 0D;
                    // CombinedRange reads only account values, but over Best, Worst, Last and
                    // Guaranteed in every strategy, indexes 0 through YearsShow.
                    CombinedRange(DataOut, 0, YearsShow, ref AxisMin, ref AxisMax);
                    ArrayList CList = TheGraph.PeekColumn(iMin, iMax);
                    ArrayList RList = TheGraph.PeekRow(AxisMin, AxisMax);
                    double AxisFloor = Math.Min(AxisMin, (double)RList[0]);
                    double AxisCeiling = Math.Max(AxisMax, (double)RList[RList.Count - 1]);

                    // This case builds its own axes. The x labels are the raw column numbers,
                    // starting at 0.
                    PlotList LP0 = new PlotList();
                    LP0.TheColor = Color.Black;
                    LP0.FSize = 0.04F;
                    foreach (int i in CList) {
                        LP0.Add(new PlotData(Convert.ToString(i)));
                    }
                    PlotGraph.XAxis(Chart, LP0, true, false);

                    PlotList LP1 = new PlotList();
                    LP1.TheColor = Color.Black;
                    LP1.FSize = 0.04F;
                    // Each y label is placed at its row value's position between floor and
                    // ceiling, the same mapping the data points use.
                    foreach (double i in RList) {
                        LP1.Add(new PlotData(
                            (float)((i - AxisFloor) / (AxisCeiling - AxisFloor)),
                            TextForm.SetDollar(i, 0)
                        ));
                    }
                    PlotGraph.YAxis(Chart, LP1, PlotSide.Left, true, true);

                    // The four scenario packets of the chosen strategy, each read by the same
                    // column index.
                    Packet PB = DataStrategy.GetPacket("DataBest");
                    Packet PW = DataStrategy.GetPacket("DataWorst");
                    Packet PL = DataStrategy.GetPacket("DataLast");
                    Packet PG = DataStrategy.GetPacket("DataGuaranteed");
                    // Each scenario series is bold and uses ChartXAlign.Cursor and
                    // ChartYAlign.Over for its point labels.
                    PlotList P0 = new PlotList();
                    P0.TheColor = Color.FromArgb(0xC0, 0xC0, 0x60, 0x60);
                    P0.FSize = 0.035F;
                    P0.FStyle = FontStyle.Bold;
                    P0.XAlign = ChartXAlign.Cursor;
                    P0.YAlign = ChartYAlign.Over;
                    PlotList P1 = new PlotList();
                    P1.TheColor = Color.FromArgb(0xC0, 0x60, 0xC0, 0x60);
                    P1.FSize = 0.035F;
                    P1.FStyle = FontStyle.Bold;
                    P1.XAlign = ChartXAlign.Cursor;
                    P1.YAlign = ChartYAlign.Over;
                    PlotList P2 = new PlotList();
                    P2.TheColor = Color.FromArgb(0xC0, 0x80, 0x60, 0xC0);
                    P2.FSize = 0.035F;
                    P2.FStyle = FontStyle.Bold;
                    P2.XAlign = ChartXAlign.Cursor;
                    P2.YAlign = ChartYAlign.Over;
                    PlotList P3 = new PlotList();
                    P3.TheColor = Color.FromArgb(0xC0, 0x60, 0xA0, 0xC0);
                    P3.FSize = 0.035F;
                    P3.FStyle = FontStyle.Bold;
                    P3.XAlign = ChartXAlign.Cursor;
                    P3.YAlign = ChartYAlign.Over;
                    int ccount = CList.Count;
                    for (int ci = 0; ci < ccount; ci++) {
                        int i = (int)CList[ci];
                        double v0 = PB.GetDouble("AV", i);
                        double v1 = PW.GetDouble("AV", i);
                        double v2 = PL.GetDouble("AV", i);
                        double v3 = PG.GetDouble("AV", i);
                        float xv0 = (float)((v0 - AxisFloor) / (AxisCeiling - AxisFloor));
                        float xv1 = (float)((v1 - AxisFloor) / (AxisCeiling - AxisFloor));
                        float xv2 = (float)((v2 - AxisFloor) / (AxisCeiling - AxisFloor));
                        float xv3 = (float)((v3 - AxisFloor) / (AxisCeiling - AxisFloor));
                        string output0 = string.Empty;
                        string output1 = string.Empty;
                        string output2 = string.Empty;
                        string output3 = string.Empty;
                        // Only the last column gets a dollar label, so a figure appears at the end
                        // of each line and every other point carries an empty string.
                        if (ci == ccount - 1) {
                            output0 = TextForm.SetDollar(v0, 0);
                            output1 = TextForm.SetDollar(v1, 0);
                            output2 = TextForm.SetDollar(v2, 0);
                            output3 = TextForm.SetDollar(v3, 0);
                        }
                        P0.Add(new PlotData(xv0, output0));
                        P1.Add(new PlotData(xv1, output1));
                        P2.Add(new PlotData(xv2, output2));
                        P3.Add(new PlotData(xv3, output3));
                    }
                    // Best and worst lines are drawn only when the strategy's own YearsShow
                    // reaches the top-level YearsShow; last and guaranteed are always drawn. The
                    // order is best, last, worst, guaranteed, so later lines are drawn over
                    // earlier ones.
                    if (YearsShowReport >= YearsShow) {
                        PlotGraph.Line(Chart, P0, 0.015F, PlotNode.Square80);
                    }
                    PlotGraph.Line(Chart, P2, 0.015F, PlotNode.Circle80);
                    if (YearsShowReport >= YearsShow) {
                        PlotGraph.Line(Chart, P1, 0.015F, PlotNode.Star80);
                    }
                    PlotGraph.Line(Chart, P3, 0.015F, PlotNode.Circle);

                    // The legend row sits at y 0.915 with entries 0.25 apart. With four entries
                    // they start at x 0.1 (0.1, 0.35, 0.6, 0.85). When best and worst are hidden,
                    // the two that remain start at 0.35 (0.35, 0.6).
                    PointF PT = new PointF(0F, 0.915F);
                    if (YearsShowReport >= YearsShow) {
                        PT.X = 0.1F;
                    } else {
                        PT.X = 0.35F;
                    }
                    // s0 is the same 0.015 divided by the chart's ratio. Both sizes are passed to
                    // AutoNode for each legend marker.
                    float s0 = 0.015F / Chart.Ratio;
                    float s1 = 0.015F;
                    if (YearsShowReport >= YearsShow) {
                        // Each legend entry is a short line ending just left of the text, a marker
                        // near its middle and the label. The marker matches the one passed to
                        // PlotGraph.Line for that series.
                        ChartLine CL0 = new ChartLine();
                        CL0.TheColor = P0.TheColor;
                        CL0.Wide = s1;
                        CL0.List.Add(new PointF(PT.X - 0.05F, PT.Y + 0.018F));
                        CL0.List.Add(new PointF(PT.X - 0.005F, PT.Y + 0.018F));
                        Chart.Add(CL0);

                        ChartPath CP0 = new ChartPath();
                        CP0.TheColor = P0.TheColor;
                        CP0.AutoNode(PlotNode.Square80, PT.X - 0.025F, PT.Y + 0.018F, s0, s1);
                        CP0.Mode = ChartRender.Both;
                        Chart.Add(CP0);

                        ChartText CT0 = new ChartText();
                        CT0.TheColor = Color.Black;
                        // The period length in the legend comes from the strategy packet's
                        // YearsShow.
                        CT0.Text = "Best " + YearsShowReport + "-year period";
                        CT0.ThePoint = PT;
                        CT0.FSize = 0.035F;
                        Chart.Add(CT0);

                        // The X position advances only after an entry is finished, so the next
                        // entry's line and marker are placed relative to the new position.
                        PT.X += 0.25F;

                        ChartLine CL1 = new ChartLine();
                        CL1.TheColor = P1.TheColor;
                        CL1.Wide = s1;
                        CL1.List.Add(new PointF(PT.X - 0.05F, PT.Y + 0.018F));
                        CL1.List.Add(new PointF(PT.X - 0.005F, PT.Y + 0.018F));
                        Chart.Add(CL1);

                        ChartPath CP1 = new ChartPath();
                        CP1.TheColor = P1.TheColor;
                        CP1.AutoNode(PlotNode.Star80, PT.X - 0.025F, PT.Y + 0.018F, s0, s1);
                        CP1.Mode = ChartRender.Both;
                        Chart.Add(CP1);

                        ChartText CT1 = new ChartText();
                        CT1.TheColor = Color.Black;
                        CT1.Text = "Worst " + YearsShowReport + "-year period";
                        CT1.ThePoint = PT;
                        CT1.FSize = 0.035F;
                        Chart.Add(CT1);

                        PT.X += 0.25F;
                    }

                    // Last and Guaranteed entries are always added, after best and worst when
                    // those are shown.
                    ChartLine CL2 = new ChartLine();
                    CL2.TheColor = P2.TheColor;
                    CL2.Wide = s1;
                    CL2.List.Add(new PointF(PT.X - 0.05F, PT.Y + 0.018F));
                    CL2.List.Add(new PointF(PT.X - 0.005F, PT.Y + 0.018F));
                    Chart.Add(CL2);

                    ChartPath CP2 = new ChartPath();
                    CP2.TheColor = P2.TheColor;
                    CP2.AutoNode(PlotNode.Circle80, PT.X - 0.025F, PT.Y + 0.018F, s0, s1);
                    CP2.Mode = ChartRender.Both;
                    Chart.Add(CP2);

                    ChartText CT2 = new ChartText();
                    CT2.TheColor = Color.Black;
                    CT2.Text = "Last " + YearsShowReport + "-year period";
                    CT2.ThePoint = PT;
                    CT2.FSize = 0.035F;
                    Chart.Add(CT2);

                    PT.X += 0.25F;

                    ChartLine CL3 = new ChartLine();
                    CL3.TheColor = P3.TheColor;
                    CL3.Wide = s1;
                    CL3.List.Add(new PointF(PT.X - 0.05F, PT.Y + 0.018F));
                    CL3.List.Add(new PointF(PT.X - 0.005F, PT.Y + 0.018F));
                    Chart.Add(CL3);

                    ChartPath CP3 = new ChartPath();
                    CP3.TheColor = P3.TheColor;
                    CP3.AutoNode(PlotNode.Circle, PT.X - 0.025F, PT.Y + 0.018F, s0, s1);
                    CP3.Mode = ChartRender.Both;
                    Chart.Add(CP3);

                    ChartText CT3 = new ChartText();
                    CT3.TheColor = Color.Black;
                    CT3.Text = "Guaranteed";
                    CT3.ThePoint = PT;
                    CT3.FSize = 0.035F;
                    Chart.Add(CT3);

                    PT.X += 0.25F;

                } break;
#endregion
#region MVAImpact
                // The MVA impact chart always draws into Chart, so it shows only with style 0. It
                // compares two values over the surrender years.
                case "MVAIMPACT": {
                    // Columns are numbered from 1, one per surrender year. iMax counts the loop
                    // passes, so it ends equal to SurrYears.
                    int iMin = 1;
                    int iMax = 0;
                    double AxisMin = 0D;
                    double AxisMax = 0D;
                    // These keys are read without Prefix, so the BOY setting does not change which
                    // series this chart uses.
                    int StrategyStart = DataOut.GetInt32("AgeStart");
                    int SurrYears = DataOut.GetInt32("SurrYears");

                    for (int i = StrategyStart; i < StrategyStart + SurrYears; i++) {
                        iMax++;

                        // The plotted account value is never below the surrender value: ITAV is
                        // raised to GMSV when it is lower.
                        double SV = DataOut.GetDouble("GMSV", i);
                        double AV = DataOut.GetDouble("ITAV", i);
                        if (AV < SV) {
                            AV = SV;
                        }

                        // The first year seeds the minimum and maximum and later years widen them,
                        // so no zero starting value pulls the floor down.
                        if (i == StrategyStart) {
                            AxisMin = Math.Min(AV, SV);
                            AxisMax = Math.Max(AV, SV);
                        } else {
                            AxisMin = Math.Min(AxisMin, Math.Min(AV, SV));
                            AxisMax = Math.Max(AxisMax, Math.Max(AV, SV));
                        }
                    }

                    // Axis floor and ceiling follow the same rule as the strategy charts: the
                    // wider of the data range and the first and last suggested rows.
                    ArrayList CList = TheGraph.PeekColumn(iMin, iMax);
                    ArrayList RList = TheGraph.PeekRow(AxisMin, AxisMax);
                    double AxisFloor = Math.Min(AxisMin, (double)RList[0]);
                    double AxisCeiling = Math.Max(AxisMax, (double)RList[RList.Count - 1]);

                    PlotList LP0 = new PlotList();
                    LP0.TheColor = Color.Black;
                    LP0.FSize = 0.04F;
                    foreach (int i in CList) {
                        LP0.Add(new PlotData(Convert.ToString(i)));
                    }
                    // X labels are the one-based year numbers from CList as plain text.
                    PlotGraph.XAxis(Chart, LP0, true, false);

                    PlotList LP1 = new PlotList();
                    LP1.TheColor = Color.Black;
                    LP1.FSize = 0.04F;
                    foreach (double i in RList) {
                        LP1.Add(new PlotData(
                            (float)((i - AxisFloor) / (AxisCeiling - AxisFloor)),
                            TextForm.SetDollar(i, 0)
                        ));
                    }
                    PlotGraph.YAxis(Chart, LP1, PlotSide.Left, true, true);

                    PlotList P0 = new PlotList();
                    P0.TheColor = Color.FromArgb(0xC0, 0xC0, 0x60, 0x80);
                    P0.FSize = 0.030F;
                    PlotList P1 = new PlotList();
                    P1.TheColor = Color.FromArgb(0xC0, 0x60, 0x60, 0xF0);
                    P1.FSize = 0.030F;

                    // Column c reads index StrategyStart + c - 1, so column 1 is the start age
                    // itself.
                    foreach (int i in CList) {
                        double SV = DataOut.GetDouble("GMSV", StrategyStart + i - 1);
                        bool Flip = false;
                        double AV = DataOut.GetDouble("ITAV", StrategyStart + i - 1);
                        if (AV < SV) {
                            AV = SV;
                            Flip = true;
                        }
                        // When the two values are equal, one label is blanked: the account label
                        // if the value was raised to match, otherwise the surrender label. For
                        // example, ITAV 90,000 and GMSV 95,000 put both points at 95,000, and only
                        // the surrender label remains.
                        string A = TextForm.SetDollar(AV, 0);
                        string S = TextForm.SetDollar(SV, 0);
                        if (AV == SV) {
                            if (Flip) {
                                A = string.Empty;
                            } else {
                                S = string.Empty;
                            }
                        }
                        float AVal = (float)((AV - AxisFloor) / (AxisCeiling - AxisFloor));
                        float SVal = (float)((SV - AxisFloor) / (AxisCeiling - AxisFloor));
                        P0.Add(new PlotData(AVal, A));
                        P1.Add(new PlotData(SVal, S));
                    }
                    // Both lines are 0.015 wide: account value with square markers, surrender
                    // value with circles.
                    PlotGraph.Line(Chart, P0, 0.015F, PlotNode.Square80);
                    PlotGraph.Line(Chart, P1, 0.015F, PlotNode.Circle);

                    // The legend stacks its two entries vertically from (0.325, 0.915), with the
                    // second 0.0375 lower. Each line runs from x - 0.1 to x - 0.01.
                    PointF PT = new PointF(0.325F, 0.915F);
                        float s0 = 0.015F / TheGraph.Ratio;
                        float s1 = 0.015F;

                        ChartLine CL0 = new ChartLine();
                        CL0.TheColor = P0.TheColor;
                        CL0.Wide = s1;
                        CL0.List.Add(new PointF(PT.X - 0.1F, PT.Y + 0.018F));
                        CL0.List.Add(new PointF(PT.X - 0.01F, PT.Y + 0.018F));
                        Chart.Add(CL0);

                        ChartPath CP0 = new ChartPath();
                        CP0.TheColor = P0.TheColor;
                        CP0.AutoNode(PlotNode.Square80, PT.X - 0.07F, PT.Y + 0.0175F, s0, s1);
                        CP0.Mode = ChartRender.Both;
                        Chart.Add(CP0);

                        ChartText CT0 = new ChartText();
                        CT0.TheColor = Color.Black;
                        CT0.Text = "Maximum Surrender Value if rates go down";
                        CT0.ThePoint = PT;
                        CT0.FSize = 0.030F;
                        Chart.Add(CT0);
                        // The Y step of 0.0375 places the second legend entry under the first.
                        PT.Y += 0.0375F;

                        ChartLine CL1 = new ChartLine();
                        CL1.TheColor = P1.TheColor;
                        CL1.Wide = s1;
                        CL1.List.Add(new PointF(PT.X - 0.1F, PT.Y + 0.018F));
                        CL1.List.Add(new PointF(PT.X - 0.01F, PT.Y + 0.018F));
                        Chart.Add(CL1);

                        ChartPath CP1 = new ChartPath();
                        CP1.TheColor = P1.TheColor;
                        CP1.AutoNode(PlotNode.Circle, PT.X - 0.035F, PT.Y + 0.0175F, s0, s1);
                        CP1.Mode = ChartRender.Both;
                        Chart.Add(CP1);

                        ChartText CT1 = new ChartText();
                        CT1.TheColor = Color.Black;
                        CT1.Text = "Minimum Surrender Value if rates go up";
                        CT1.ThePoint = PT;
                        CT1.FSize = 0.030F;
                        Chart.Add(CT1);

                        PT.Y += P1.FSize * 1.25F;

                } break;
#endregion
#region Rider CompareBase
                // The rider comparison always draws into Chart, so it shows only with style 0. It
                // plots the BBA series of the Best, Worst, Last and Guaranteed scenarios from the
                // rider packet.
                case "RIDERCOMPAREBASE": {
                    int YearsShow   = DataOut.GetInt32("YearsShow");
                    int YearsWindow = DataOut.GetInt32("YearsWindow");
                    // The rider packet gives YearsTotal. Columns cover indexes 0 through
                    // YearsTotal - 1.
                    Packet DataRider = DataOut.GetPacket("DataRider");
                    int YearsTotal = DataRider.GetInt32("YearsTotal");
                    int iMin = 0;
                    int iMax = YearsTotal - 1;
                    double AxisMin = 0D;
                    double AxisMax = 0D;
                    // The range is seeded from the first BBA value of the Best scenario, even when
                    // that value is 0. After that, zero values are skipped, so they cannot pull
                    // the floor down.
                    bool Head = true;
                    string[] SA = new string[] { "Best", "Worst", "Last", "Guaranteed"};
                    for (int j = 0; j < SA.Length; j++) {
                        Packet DR = DataRider.GetPacket("Data" + SA[j]);
                        for (int i = iMin; i <= iMax; i++) {
                            double CV = DR.GetDouble("BBA", i);
                            if (Head) {
                                AxisMin = CV;
                                AxisMax = CV;
                                Head = false;
                            } else {
                                if (CV != 0D) {
                                    if (AxisMin > CV) {
                                        AxisMin = CV;
                                    }
                                    if (AxisMax < CV) {
                                        AxisMax = CV;
                                    }
                                }
                            }
                        }
                    }
                    ArrayList CList = TheGraph.PeekColumn(iMin, iMax);
                    ArrayList RList = TheGraph.PeekRow(AxisMin, AxisMax);
                    double AxisFloor = Math.Min(AxisMin, (double)RList[0]);
                    double AxisCeiling = Math.Max(AxisMax, (double)RList[RList.Count - 1]);

                    PlotList LP0 = new PlotList();
                    LP0.TheColor = Color.Black;
                    LP0.FSize = 0.0325F;
                    foreach (int i in CList) {
                        // Column labels are one-based: index 0 shows as 1.
                        LP0.Add(new PlotData(TextForm.SetInteger(i + 1)));
                    }
                    PlotGraph.XAxis(Chart, LP0, true, false);

                    PlotList LP1 = new PlotList();
                    LP1.TheColor = Color.Black;
                    LP1.FSize = 0.0325F;
                    foreach (double i in RList) {
                        LP1.Add(new PlotData(
                            (float)((i - AxisFloor) / (AxisCeiling - AxisFloor)),
                            TextForm.SetDollar(i, 0)
                        ));
                    }
                    PlotGraph.YAxis(Chart, LP1, PlotSide.Left, true, true);

                    // Two column headings at the top right, "Income Base" and "Annual Income
                    // Amount", each word on its own line and centered at x 0.8625 and x 0.9625.
                    ChartText CT0 = new ChartText();
                    CT0.TheColor = Color.Black;
                    CT0.Text = "Income";
                    CT0.ThePoint = new PointF(0.8625F, 0.09F);
                    CT0.XAlign = ChartXAlign.Center;
                    CT0.FSize = 0.0325F;
                    Chart.Add(CT0);
                    ChartText CT1 = new ChartText();
                    CT1.TheColor = Color.Black;
                    CT1.Text = "Base";
                    CT1.ThePoint = new PointF(0.8625F, 0.125F);
                    CT1.XAlign = ChartXAlign.Center;
                    CT1.FSize = 0.0325F;
                    Chart.Add(CT1);

                    ChartText CT2 = new ChartText();
                    CT2.TheColor = Color.Black;
                    CT2.Text = "Annual";
                    CT2.ThePoint = new PointF(0.9625F, 0.075F);
                    CT2.XAlign = ChartXAlign.Center;
                    CT2.FSize = 0.0325F;
                    Chart.Add(CT2);
                    ChartText CT3 = new ChartText();
                    CT3.TheColor = Color.Black;
                    CT3.Text = "Income";
                    CT3.ThePoint = new PointF(0.9625F, 0.11F);
                    CT3.XAlign = ChartXAlign.Center;
                    CT3.FSize = 0.0325F;
                    Chart.Add(CT3);
                    ChartText CT4 = new ChartText();
                    CT4.TheColor = Color.Black;
                    CT4.Text = "Amount";
                    CT4.ThePoint = new PointF(0.9625F, 0.145F);
                    CT4.XAlign = ChartXAlign.Center;
                    CT4.FSize = 0.0325F;
                    Chart.Add(CT4);

                    Packet PB = DataRider.GetPacket("DataBest");
                    Packet PW = DataRider.GetPacket("DataWorst");
                    Packet PL = DataRider.GetPacket("DataLast");
                    Packet PG = DataRider.GetPacket("DataGuaranteed");
                    // Courier New gives every character the same width, so the padded end labels
                    // line up under those headings.
                    PlotList P0 = new PlotList();
                    P0.TheColor = Color.FromArgb(0xC0, 0xC0, 0x60, 0x60);
                    P0.FName = "Courier New";
                    P0.FSize = 0.030F;
                    P0.FStyle = FontStyle.Bold;
                    P0.XAlign = ChartXAlign.Cursor;
                    P0.YAlign = ChartYAlign.Over;
                    PlotList P1 = new PlotList();
                    P1.TheColor = Color.FromArgb(0xC0, 0x60, 0xC0, 0x60);
                    P1.FName = "Courier New";
                    P1.FSize = 0.030F;
                    P1.FStyle = FontStyle.Bold;
                    P1.XAlign = ChartXAlign.Cursor;
                    P1.YAlign = ChartYAlign.Over;
                    PlotList P2 = new PlotList();
                    P2.TheColor = Color.FromArgb(0xC0, 0x80, 0x60, 0xC0);
                    P2.FName = "Courier New";
                    P2.FSize = 0.030F;
                    P2.FStyle = FontStyle.Bold;
                    P2.XAlign = ChartXAlign.Cursor;
                    P2.YAlign = ChartYAlign.Over;
                    PlotList P3 = new PlotList();
                    P3.TheColor = Color.FromArgb(0xC0, 0x60, 0xA0, 0xC0);
                    P3.FName = "Courier New";
                    P3.FSize = 0.030F;
                    P3.FStyle = FontStyle.Bold;
                    P3.XAlign = ChartXAlign.Cursor;
                    P3.YAlign = ChartYAlign.Over;
                    int ccount = CList.Count;
                    for (int ci = 0; ci < ccount; ci++) {
                        int i = (int)CList[ci];
                        double v0 = PB.GetDouble("BBA", i);
                        double v1 = PW.GetDouble("BBA", i);
                        double v2 = PL.GetDouble("BBA", i);
                        double v3 = PG.GetDouble("BBA", i);
                        float xv0 = (float)((v0 - AxisFloor) / (AxisCeiling - AxisFloor));
                        float xv1 = (float)((v1 - AxisFloor) / (AxisCeiling - AxisFloor));
                        float xv2 = (float)((v2 - AxisFloor) / (AxisCeiling - AxisFloor));
                        float xv3 = (float)((v3 - AxisFloor) / (AxisCeiling - AxisFloor));
                        string output0 = string.Empty;
                        string output1 = string.Empty;
                        string output2 = string.Empty;
                        string output3 = string.Empty;
                        // On the last column, the label joins the BBA value padded to 10
                        // characters with the scenario's Benefit padded to 9. An 8-character value
                        // string gets 2 leading spaces, and a 6-character benefit string gets 3.
                        if (ci == ccount - 1) {
                            double bv0 = PB.GetDouble("Benefit");
                            double bv1 = PW.GetDouble("Benefit");
                            double bv2 = PL.GetDouble("Benefit");
                            double bv3 = PG.GetDouble("Benefit");
                            string sv0 = TextForm.SetDollar(v0, 0);
                            string sv1 = TextForm.SetDollar(v1, 0);
                            string sv2 = TextForm.SetDollar(v2, 0);
                            string sv3 = TextForm.SetDollar(v3, 0);
                            string sb0 = TextForm.SetDollar(bv0, 0);
                            string sb1 = TextForm.SetDollar(bv1, 0);
                            string sb2 = TextForm.SetDollar(bv2, 0);
                            string sb3 = TextForm.SetDollar(bv3, 0);
                            output0 = string.Concat(sv0.PadLeft(10), sb0.PadLeft(9));
                            output1 = string.Concat(sv1.PadLeft(10), sb1.PadLeft(9));
                            output2 = string.Concat(sv2.PadLeft(10), sb2.PadLeft(9));
                            output3 = string.Concat(sv3.PadLeft(10), sb3.PadLeft(9));
                        }
                        P0.Add(new PlotData(xv0, output0));
                        P1.Add(new PlotData(xv1, output1));
                        P2.Add(new PlotData(xv2, output2));
                        P3.Add(new PlotData(xv3, output3));
                    }
                    // All four lines are always drawn in the order best, last, worst, guaranteed,
                    // each 0.0125 wide with its own marker.
                    PlotGraph.Line(Chart, P0, 0.0125F, PlotNode.Square80);
                    PlotGraph.Line(Chart, P2, 0.0125F, PlotNode.Circle80);
                    PlotGraph.Line(Chart, P1, 0.0125F, PlotNode.Star80);
                    PlotGraph.Line(Chart, P3, 0.0125F, PlotNode.Circle);

                    PointF PT = new PointF(0.125F, 0.9225F);
                    float s0 = 0.0125F / TheGraph.Ratio;
                    float s1 = 0.0125F;
                    {
                        ChartLine CL = new ChartLine();
                        CL.TheColor = P0.TheColor;
                        CL.Wide = s1;
                        CL.List.Add(new PointF(PT.X - 0.075F, PT.Y));
                        CL.List.Add(new PointF(PT.X + 0.075F, PT.Y));
                        Chart.Add(CL);

                        ChartPath CP = new ChartPath();
                        CP.TheColor = P0.TheColor;
                        CP.AutoNode(PlotNode.Square80, PT.X, PT.Y, s0, s1);
                        CP.Mode = ChartRender.Both;
                        Chart.Add(CP);

                        // The date range starts at the scenario's DateOfHistory and ends one day
                        // before the same date YearsShow years later. A start on the first of a
                        // month therefore ends on the last day of the previous month. The length
                        // comes from the top-level YearsShow, not from the rider packet.
                        DateTime StrategyBeg = PB.GetDateTime("DateOfHistory").Date;
                        DateTime StrategyEnd = StrategyBeg.AddYears(YearsShow).AddDays(-1D).Date;
                        ChartText CT = new ChartText();
                        CT.TheColor = Color.Black;
                        CT.Text = "Best " + YearsShow + "-year period";
                        CT.ThePoint = new PointF(PT.X, PT.Y + 0.0125F);
                        CT.XAlign = ChartXAlign.Center;
                        CT.FSize = 0.03F;
                        Chart.Add(CT);

                        ChartText CD = new ChartText();
                        CD.TheColor = Color.Black;
                        // Both dates use the short date format "d" of the current culture.
                        CD.Text = StrategyBeg.Date.ToString("d") + " - " + StrategyEnd.Date.ToString("d");
                        CD.ThePoint = new PointF(PT.X, PT.Y + 0.045F);
                        CD.XAlign = ChartXAlign.Center;
                        CD.FSize = 0.03F;
                        Chart.Add(CD);

                        PT.X += 0.25F;
                    }
                    {
                        ChartLine CL = new ChartLine();
                        CL.TheColor = P1.TheColor;
                        CL.Wide = s1;
                        CL.List.Add(new PointF(PT.X - 0.075F, PT.Y));
                        CL.List.Add(new PointF(PT.X + 0.075F, PT.Y));
                        Chart.Add(CL);

                        ChartPath CP = new ChartPath();
                        CP.TheColor = P1.TheColor;
                        CP.AutoNode(PlotNode.Star80, PT.X, PT.Y, s0, s1);
                        CP.Mode = ChartRender.Both;
                        Chart.Add(CP);

                        DateTime StrategyBeg = PW.GetDateTime("DateOfHistory").Date;
                        DateTime StrategyEnd = StrategyBeg.AddYears(YearsShow).AddDays(-1D).Date;
                        ChartText CT = new ChartText();
                        CT.TheColor = Color.Black;
                        CT.Text = "Worst " + YearsShow + "-year period";
                        CT.ThePoint = new PointF(PT.X, PT.Y + 0.0125F);
                        CT.XAlign = ChartXAlign.Center;
                        CT.FSize = 0.03F;
                        Chart.Add(CT);

                        ChartText CD = new ChartText();
                        CD.TheColor = Color.Black;
                        CD.Text = StrategyBeg.Date.ToString("d") + " - " + StrategyEnd.Date.ToString("d");
                        CD.ThePoint = new PointF(PT.X, PT.Y + 0.045F);
                        CD.XAlign = ChartXAlign.Center;
                        CD.FSize = 0.03F;
                        Chart.Add(CD);

                        PT.X += 0.25F;
                    }
                    {
                        ChartLine CL = new ChartLine();
                        CL.TheColor = P2.TheColor;
                        CL.Wide = s1;
                        CL.List.Add(new PointF(PT.X - 0.075F, PT.Y));
                        CL.List.Add(new PointF(PT.X + 0.075F, PT.Y));
                        Chart.Add(CL);

                        ChartPath CP = new ChartPath();
                        CP.TheColor = P2.TheColor;
                        CP.AutoNode(PlotNode.Circle80, PT.X, PT.Y, s0, s1);
                        CP.Mode = ChartRender.Both;
                        Chart.Add(CP);

                        DateTime StrategyBeg = PL.GetDateTime("DateOfHistory").Date;
                        DateTime StrategyEnd = StrategyBeg.AddYears(YearsShow).AddDays(-1D).Date;
                        ChartText CT = new ChartText();
                        CT.TheColor = Color.Black;
                        CT.Text = "Last " + YearsShow + "-year period";
                        CT.ThePoint = new PointF(PT.X, PT.Y + 0.0125F);
                        CT.XAlign = ChartXAlign.Center;
                        CT.FSize = 0.03F;
                        Chart.Add(CT);

                        ChartText CD = new ChartText();
                        CD.TheColor = Color.Black;
                        CD.Text = StrategyBeg.Date.ToString("d") + " - " + StrategyEnd.Date.ToString("d");
                        CD.ThePoint = new PointF(PT.X, PT.Y + 0.045F);
                        CD.XAlign = ChartXAlign.Center;
                        CD.FSize = 0.03F;
                        Chart.Add(CD);

                        PT.X += 0.25F;
                    }
                    {
                        ChartLine CL = new ChartLine();
                        CL.TheColor = P3.TheColor;
                        CL.Wide = s1;
                        CL.List.Add(new PointF(PT.X - 0.075F, PT.Y));
                        CL.List.Add(new PointF(PT.X + 0.075F, PT.Y));
                        Chart.Add(CL);

                        ChartPath CP = new ChartPath();
                        CP.TheColor = P3.TheColor;
                        CP.AutoNode(PlotNode.Circle, PT.X, PT.Y, s0, s1);
                        CP.Mode = ChartRender.Both;
                        Chart.Add(CP);

                        // The guaranteed entry has a title but no date line.
                        ChartText CT = new ChartText();
                        CT.TheColor = Color.Black;
                        CT.Text = "Guaranteed";
                        CT.ThePoint = new PointF(PT.X, PT.Y + 0.0125F);
                        CT.XAlign = ChartXAlign.Center;
                        CT.FSize = 0.03F;
                        Chart.Add(CT);

                        PT.X += 0.25F;
                    }

                } break;
#endregion
            }
            // Hand-drawn primitives reach the graph only for style 0. For other styles, anything
            // the cases added to Chart is not used.
            if (Style == 0) {
                TheGraph.CustomChart = Chart;
            }
#endregion
            // Description is assigned on every path, even when no case appended to it.
            TheGraph.Description = Description;
        }

        /// <summary>Heading</summary>
        /// <param name="chart">Chart</param>
        /// <param name="Profile">Profile</param>
        /// <param name="DataPerson">Person data</param>
        private void ChartHeading(ChartList chart, ProdProfile Profile, Packet DataPerson) {
            {
                // The heading is centered at x 0.5: the client name in bold with a shadow at y
                // 0.08, then the profile name without "[SM]" markers at y 0.13 in a smaller font.
                // These are the same two strings the styled title uses.
                ChartText NewChart = new ChartText();
                NewChart.TheColor = Color.Black;
                NewChart.Text = DataPerson.GetString("ClientName");
                NewChart.ThePoint = new PointF(0.5F, 0.08F);
                NewChart.XAlign = ChartXAlign.Center;
                NewChart.YAlign = ChartYAlign.Center;
                NewChart.FSize = 0.060F;
                NewChart.FStyle |= FontStyle.Bold;
                NewChart.Shadow = true;
                chart.Add(NewChart);
            }
            {
                ChartText NewChart = new ChartText();
                NewChart.TheColor = Color.Black;
                NewChart.Text = Profile.GetString("Name").Replace("[SM]", string.Empty);
                NewChart.ThePoint = new PointF(0.5F, 0.13F);
                NewChart.XAlign = ChartXAlign.Center;
                NewChart.YAlign = ChartYAlign.Center;
                NewChart.FSize = 0.035F;
                chart.Add(NewChart);
            }
        }

        /// <summary>X/Y axis</summary>
        /// <param name="chart">Chart</param>
        /// <param name="scale">Factor</param>
        /// <param name="c_list">Columns</param>
        /// <param name="r_list">Rows</param>
        private void ChartAxis(ChartList chart, double scale, ArrayList c_list, ArrayList r_list) {
            {
                // X labels are the column numbers as text, in the order PeekColumn returned them.
                PlotList P = new PlotList();
                P.TheColor = Color.Black;
                P.FSize = 0.0385F;
                foreach (int n0 in c_list) {
                    P.Add(new PlotData(Convert.ToString(n0)));
                }
                PlotGraph.XAxis(chart, P, true, false);
            }
            {
                // Y labels are placed at each row value divided by scale, so this axis assumes a
                // zero floor. That matches the account value and outlay charts, whose minimum is
                // always 0.
                PlotList P = new PlotList();
                P.TheColor = Color.Black;
                P.FSize = 0.0385F;
                foreach (double n0 in r_list) {
                    P.Add(new PlotData(
                        (float)(n0 / scale),
                        TextForm.SetDollar(n0, 0)
                    ));
                }
                PlotGraph.YAxis(chart, P, PlotSide.Left, true, false);
            }
        }

        /// <summary>Maximum/minimum axis range</summary>
        /// <param name="DataOut">General Out</param>
        /// <param name="i_min">start</param>
        /// <param name="i_max">stop</param>
        /// <param name="d_min">minimum</param>
        /// <param name="d_max">maximum</param>
        private void StrategyRange(Packet DataOut, int i_min, int i_max, ref double d_min, ref double d_max) {
            // Head marks the first pair: it sets both bounds even when both values are 0. After
            // that, a pair counts unless AV and SV are both 0, and it widens the bounds by its
            // smaller and larger value. i_max is inclusive. Example: pairs (0,0), (100,90), (0,0),
            // (120,80) give min 0 and max 120, because the first zero pair seeded them.
            d_min = 0D;
            d_max = 0D;
            bool Head = true;
            string[] SA = new string[] { "Best", "Worst", "Last" };
            // Every strategy in the DataStrategy array is scanned, not only the one the chart
            // shows.
            int ccount = DataOut.SizeArray("DataStrategy");
            for (int ci = 0; ci < ccount; ci++) {
                Packet DataStrategy = DataOut.GetPacket("DataStrategy", ci);
                for (int j = 0; j < SA.Length; j++) {
                    Packet DR = DataStrategy.GetPacket("Data" + SA[j]);
                    for (int i = i_min; i <= i_max; i++) {
                        double AV = DR.GetDouble("AV", i);
                        double SV = DR.GetDouble("SV", i);
                        double CMin = Math.Min(AV, SV);
                        double CMax = Math.Max(AV, SV);
                        if (Head) {
                            d_min = CMin;
                            d_max = CMax;
                            Head = false;
                        } else {
                            if (AV != 0D || SV != 0D) {
                                if (d_min > CMin) {
                                    d_min = CMin;
                                }
                                if (d_max < CMax) {
                                    d_max = CMax;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Heading for Strategy</summary>
        /// <param name="chart">Chart</param>
        /// <param name="years_show">Years to show</param>
        /// <param name="years_window">Years overall</param>
        /// <param name="DataStrategy">Strategy data</param>
        /// <param name="analysis">Analysis type</param>
        private void StrategyHeading(ChartList chart, int years_show, int years_window, Packet DataStrategy, string analysis) {
            // The start date and the geometric mean come from the selected scenario's packet,
            // found under "Data" + analysis.
            Packet DR = DataStrategy.GetPacket("Data" + analysis);
            DateTime StrategyBeg = DR.GetDateTime("DateOfHistory");
            decimal GeoMean = DR.GetDecimal("GeometricMean");

            string Message = string.Empty;
            // The message is chosen by the trimmed upper-case analysis and stays empty for
            // anything else. The check in DoGraph already limits the value to the three known
            // names.
            switch (analysis.Trim().ToUpper()) {
                case "BEST":  Message = "Best "  + years_show + " year period within the last " + years_window + " years";  break;
                case "WORST": Message = "Worst " + years_show + " year period within the last " + years_window + " years";  break;
                case "LAST":  Message = "Last " + years_show + " year period";   break;
            }

            {
                ChartText NewChart = new ChartText();
                NewChart.TheColor = Color.Black;
                NewChart.Text = Message;
                NewChart.ThePoint = new PointF(0.5F, 0.050F);
                NewChart.XAlign = ChartXAlign.Center;
                NewChart.YAlign = ChartYAlign.Center;
                NewChart.FSize = 0.055F;
                NewChart.FStyle |= FontStyle.Bold;
                NewChart.Shadow = true;
                chart.Add(NewChart);
            }
            {
                // The period runs from the history date to one day before the same date years_show
                // years later.
                string sLarge = StrategyBeg.ToString("d") + " - " + StrategyBeg.AddYears(years_show).AddDays(-1D).ToString("d");

                ChartText NewChart = new ChartText();
                NewChart.TheColor = Color.Black;
                NewChart.Text = sLarge;
                NewChart.ThePoint = new PointF(0.5F, 0.115F);
                NewChart.XAlign = ChartXAlign.Center;
                NewChart.YAlign = ChartYAlign.Center;
                NewChart.FSize = 0.050F;
                chart.Add(NewChart);
            }
            {
                // The growth rate is shown as a percentage with 2 decimals.
                string sLarge = "The equivalent constant growth rate over the period was " + TextForm.SetPercent(GeoMean, 2);

                ChartText NewChart = new ChartText();
                NewChart.TheColor = Color.Black;
                NewChart.Text = sLarge;
                NewChart.ThePoint = new PointF(0.5F, 0.170F);
                NewChart.XAlign = ChartXAlign.Center;
                NewChart.YAlign = ChartYAlign.Center;
                NewChart.FSize = 0.050F;
                chart.Add(NewChart);
            }
        }

        /// <summary>X/Y axis</summary>
        /// <param name="chart">Chart</param>
        /// <param name="floor">Minimum value</param>
        /// <param name="ceiling">Maximum value</param>
        /// <param name="c_list">Columns</param>
        /// <param name="r_list">Rows</param>
        private void StrategyAxis(ChartList chart, double floor, double ceiling, ArrayList c_list, ArrayList r_list) {
            {
                // Like ChartAxis, but the Y labels are placed by (value - floor) / (ceiling -
                // floor), so the axis can start above zero. The last YAxis argument is true here,
                // where ChartAxis passes false.
                PlotList P = new PlotList();
                P.TheColor = Color.Black;
                P.FSize = 0.0375F;
                foreach (int n0 in c_list) {
                    P.Add(new PlotData(Convert.ToString(n0)));
                }
                PlotGraph.XAxis(chart, P, true, false);
            }
            {
                PlotList P = new PlotList();
                P.TheColor = Color.Black;
                P.FSize = 0.0375F;
                foreach (double n0 in r_list) {
                    P.Add(new PlotData(
                        (float)((n0 - floor) / (ceiling - floor)),
                        TextForm.SetDollar(n0, 0)
                    ));
                }
                PlotGraph.YAxis(chart, P, PlotSide.Left, true, true);
            }
        }

        /// <summary>Display legend</summary>
        /// <param name="chart">Chart</param>
        /// <param name="AV">Account values</param>
        /// <param name="SV">Surrender values</param>
        private void StrategyLegend(ChartList chart, PlotList AV, PlotList SV) {
            // Two entries stacked from (0.325, 0.915). Each has a line from x - 0.1 to x - 0.01,
            // set 0.6 of the font size below the text's point, and the text at that point.
            PointF Origin = new PointF(0.325F, 0.915F);

            {
              ChartLine NewLine = new ChartLine();
              NewLine.TheColor = AV.TheColor;
              NewLine.Wide = 0.020F;
              NewLine.List.Add(new PointF(Origin.X - 0.100F, Origin.Y + AV.FSize * 0.6F));
              NewLine.List.Add(new PointF(Origin.X - 0.010F, Origin.Y + AV.FSize * 0.6F));
              chart.Add(NewLine);

              ChartText NewChart = new ChartText();
              NewChart.TheColor = Color.Black;
              NewChart.Text = "Account Value";
              NewChart.ThePoint = Origin;
              NewChart.FSize = AV.FSize;
              chart.Add(NewChart);
              // The second entry sits one font size lower than the first.
              Origin.Y += AV.FSize;
            }
            {
              ChartLine NewLine = new ChartLine();
              NewLine.TheColor = SV.TheColor;
              NewLine.Wide = 0.020F;
              // The surrender sample is dashed to match the dashed surrender plot.
              NewLine.Dash = DashStyle.Dash;
              NewLine.List.Add(new PointF(Origin.X - 0.100F, Origin.Y + SV.FSize * 0.6F));
              NewLine.List.Add(new PointF(Origin.X - 0.010F, Origin.Y + SV.FSize * 0.6F));
              chart.Add(NewLine);

              ChartText NewChart = new ChartText();
              NewChart.TheColor = Color.Black;
              NewChart.Text = "Surrender Value";
              NewChart.ThePoint = Origin;
              NewChart.FSize = SV.FSize;
              chart.Add(NewChart);
            }
        }

        /// <summary>Min/Max range for combined values chart</summary>
        /// <param name="DataOut">General Out</param>
        /// <param name="i_min">Start index</param>
        /// <param name="i_max">Stop index</param>
        /// <param name="d_min">Find min</param>
        /// <param name="d_max">Find max</param>
        private void CombinedRange(Packet DataOut, int i_min, int i_max, ref double d_min, ref double d_max) {
            // Same seeding rule as StrategyRange, but with account values only and with Guaranteed
            // included. The first value sets both bounds, later zeros are skipped, and i_max is
            // inclusive.
            d_min = 0D;
            d_max = 0D;
            bool Head = true;
            string[] SA = new string[] { "Best", "Worst", "Last", "Guaranteed" };
            int ccount = DataOut.SizeArray("DataStrategy");
            for (int ci = 0; ci < ccount; ci++) {
                Packet DataStrategy = DataOut.GetPacket("DataStrategy", ci);
                for (int j = 0; j < SA.Length; j++) {
                    Packet DR = DataStrategy.GetPacket("Data" + SA[j]);
                    for (int i = i_min; i <= i_max; i++) {
                        double AV = DR.GetDouble("AV", i);
                        if (Head) {
                            d_min = AV;
                            d_max = AV;
                            Head = false;
                        } else {
                            if (AV != 0D) {
                                if (d_min > AV) {
                                    d_min = AV;
                                }
                                if (d_max < AV) {
                                    d_max = AV;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
