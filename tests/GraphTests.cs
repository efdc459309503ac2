/*
 * Loads a calculation example from examples/Calc, runs the product's calculation plug-in into an
 * output packet, then asks the product's graph plug-in to fill a Graph and inspects the bitmaps it
 * draws. Job keeps the profile and the three packets of one run, so every Draw on it reuses the
 * same calculated output. Ink measures how much of a drawn bitmap is coloured. Listed applies that
 * measure to each name in the output's GraphList and compares one plotted point with a calculated
 * value. The last test builds a Graph by hand to check its bar heights and its text round trip.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Library;
using Xunit;

namespace Tests
{
	// Each graph plug-in through ProdGraphLoad on a calculation of examples/Calc, and Graph drawing.
	public class GraphTests
	{
		private class Job
		{
			public ProdProfile Profile;
			/// <summary>
			/// Only Out starts as a new packet; Person and In stay null until the constructor
			/// replaces them with the packets parsed from the example.
			/// </summary>
			public Packet Person, In, Out = new Packet();
			public string Obj;

			public Job(string example, string action)
			{
				XmlDocument doc = new XmlDocument();
				// Run.Dir ends with a separator, and the examples folder sits beside the run
				// folder, hence the "..".
				doc.Load(Path.Combine(Run.Dir, "..", "examples", "Calc", example + ".xml"));
				XmlElement ex = doc.DocumentElement;
				Person = Run.Markup(ex["Person"].OuterXml, "Person");
				In = Run.Markup(ex["In"].OuterXml, "In");
				// The example's root element names the profile resource and the product, and
				// Run.Profile roots the profile at Product(name).
				Profile = Run.Profile(ex.GetAttribute("Profile"), ex.GetAttribute("Product"));
				// The calculation class named by ObjCalc fills Out for the given action; Draw
				// later hands Out to the graph plug-in, so this must finish first.
				ProdCalcLoad.Invoke(Run.Dir, Profile.GetString("ObjCalc"), Profile, Person, In, Out, action);
				// The graph class comes from the same profile, and a test may overwrite Obj before
				// drawing.
				Obj = Profile.GetString("ObjGraph");
			}

			public Graph Draw(string name, int style)
			{
				// The options packet names the graph and its style; the tests use 0 and 1, and
				// Listed expects style 1 to carry the calculated values.
				Packet o = new Packet();
				o["Graph"] = name;
				o["Style"] = style;
				Graph g = new Graph();
				// The plug-in fills the empty Graph g in place, and that same object is returned.
				ProdGraphLoad.Invoke(Run.Dir, Obj, Profile, Person, In, Out, o, g);
				return g;
			}
		}

		// share of the pixels in color (the series; backdrop and text are grey)
		private static double Ink(Graph g)
		{
			// Every graph is measured at the same 320 by 180 size, so the fractions compare across
			// graphs.
			using (Bitmap b = g.Draw(320, 180))
			{
				int n = 0;
				for (int x = 0; x < b.Width; x++)
					for (int y = 0; y < b.Height; y++)
					{
						Color c = b.GetPixel(x, y);
						// A pixel counts as ink when its channels spread apart by more than 60 in
						// total: grey (128,128,128) gives 0 + 0 = 0 and is skipped, blue (0,0,255)
						// gives 0 + 255 = 255 and counts.
						if (Math.Abs(c.R - c.G) + Math.Abs(c.G - c.B) > 60) n++;
					}
				// The result is a fraction from 0 to 1; for example 5760 coloured pixels out of
				// 57600 give 0.1.
				return (double)n / (b.Width * b.Height);
			}
		}

		// every graph of the GraphList draws in both styles; the 3D style holds the calculated values
		private static Job Listed(string example, string key)
		{
			Job j = new Job(example, "VALUES");
			// Splitting an empty GraphList yields one empty name, which the NotEmpty check on
			// names[0] rejects.
			string[] names = j.Out.GetString("GraphList").Split(',');
			Assert.NotEmpty(names[0]);
			foreach (string name in names)
			{
				Graph g = j.Draw(name, 0);
				Assert.True(g.IsCustom);
				Assert.NotEmpty(g.Description);
				// Between 1% and 90% coloured means something was plotted and the image is not
				// flooded with one colour.
				Assert.InRange(Ink(g), 0.01, 0.9);
				Assert.InRange(Ink(j.Draw(name, 1)), 0.01, 0.9);
			}
			int age = j.Out.GetInt32("AgeStart");
			// The value for the starting age is read from the "Projected Value" series at index
			// age + 1, one past the age itself.
			Assert.Equal(j.Out.GetDouble(key, age), j.Draw("AccountValue", 1).GetValue("Projected Value", age + 1));
			return j;
		}

		[Fact]
		public void AnnDefGraphs()
		{
			Job j = Listed("AnnDefCalc", "IAV");
			// This plug-in answers an unknown name with an empty chart and description, while the
			// GALVAVAN plug-in throws instead.
			Graph g = j.Draw("Unknown", 0);
			Assert.Equal(0, g.CustomChart.Count);
			Assert.Equal(string.Empty, g.Description);
		}

		[Fact]
		public void GALVAVANGraphs()
		{
			Job j = Listed("GALVAVANCalc", "IAVB");
			Exception e = Assert.Throws<Exception>(() => j.Draw("Unknown", 0));
			// Only the end of the message is checked, so the prefix the loader adds is free to
			// vary.
			Assert.EndsWith("{Graph \"Unknown\" not available}", e.Message);
		}

		[Fact]
		public void EIAGraphs()
		{
			Job j = Listed("EIACalc", "ITRV");
			// These graphs are drawn by name without coming from GraphList; only IndexRate0 is
			// drawn in style 1.
			foreach (string name in new string[] { "IndexRate0", "MVAImpact", "RiderCompareBase" })
				Assert.InRange(Ink(j.Draw(name, name == "IndexRate0" ? 1 : 0)), 0.01, 0.9);
			// A second run with the STRATEGYANALYSIS action provides the output drawn by Combined
			// and StrategyAnalysis.
			j = new Job("EIACalc", "STRATEGYANALYSIS");
			Assert.InRange(Ink(j.Draw("Combined", 0)), 0.01, 0.9);
			Assert.InRange(Ink(j.Draw("StrategyAnalysis", 0)), 0.01, 0.9);
		}

		[Fact]
		public void LoaderWantsAGraphClass()
		{
			Job j = new Job("AnnDefCalc", "VALUES");
			// Pointing Obj at the calculation class makes the loader find a class not derived from
			// ProdGraph, and it throws with exactly this message.
			j.Obj = "AnnDefCalc";
			Exception e = Assert.Throws<Exception>(() => j.Draw("AccountValue", 0));
			Assert.Equal("ProdGraphLoad.Invoke - Class \"AnnDefCalc\" was not derived from Library.ProdGraph", e.Message);
		}

		// the flat engine draws a bar per column as high as its value, and a graph keeps its chart
		// through its file form
		[Fact]
		public void GraphDrawingAndFile()
		{
			// The Render(1) layout with title and legend off and a white backdrop leaves only the
			// blue bars coloured for the pixel scan below.
			Graph g = new Graph();
			g.Layout = "Render(1)";
			g.ModeTitle = 0;
			g.ModeLegend = 0;
			g.BackdropSolid(Color.White);
			g.DataAdd("Bars", 1, 2, Color.Blue, 2);
			g.SetValue("Bars", 1, 100);
			g.SetValue("Bars", 2, 50);
			g.AutoColumn();
			g.AutoRow();
			using (Bitmap b = g.Draw(400, 300))
			{
				int[] top = new int[2];
				for (int i = 0; i < 2; i++)
				{
					// Centre of column i, taking the plot to span 12% to 78% of the width split
					// into two columns: i = 0 gives 400 × (0.12 + 0.66 × 0.25) = 114, i = 1 gives
					// 400 × (0.12 + 0.66 × 0.75) = 246.
					int x = (int)(400 * (0.12 + 0.66 * (i + 0.5) / 2));
					while (b.GetPixel(x, top[i]).R > 100) top[i]++;	// down to the blue bar
				}
				// With the baseline taken at 85% of the height (255 of 300 pixels), the second bar
				// must be 45% to 55% as tall as the first, matching values 50 and 100.
				Assert.InRange(b.Height * 0.85 - top[1], (b.Height * 0.85 - top[0]) * 0.45, (b.Height * 0.85 - top[0]) * 0.55);
			}

			Job j = new Job("AnnDefCalc", "VALUES");
			Graph c = j.Draw("TotalIncome", 0);
			Graph d = new Graph();
			// TextOut gives the graph's file form, and TextIn rebuilds a fresh Graph from it.
			d.TextIn(c.TextOut());
			Assert.Equal(c.Description, d.Description);
			// Pixels are sampled every 7 in both directions, and each must match between the
			// original and the rebuilt graph.
			using (Bitmap x = c.Draw(320, 180))
			using (Bitmap y = d.Draw(320, 180))
				for (int i = 0; i < 320; i += 7)
					for (int k = 0; k < 180; k += 7)
						Assert.Equal(x.GetPixel(i, k), y.GetPixel(i, k));
		}
	}
}
