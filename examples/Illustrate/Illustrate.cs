using System;
using System.IO;
using System.Xml;
using Library;

namespace Illustrate
{
	// The illustration host's part after the calculation: runs the product's calculation plug-in on a
	// client's input (the inputs of examples/Calc), has the product's print plug-in lay the illustration
	// out on a Canvas, and exports the Canvas as a PDF file; each graph in the calculation's GraphList is
	// drawn by the product's graph plug-in and saved as PNG.
	// Usage: mono run/Illustrate.exe examples/Calc/<input>.xml [output folder]
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Illustrate.exe <input.xml> [output folder]");
				return 2;
			}
			string run = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location)) + Path.DirectorySeparatorChar;
			string outdir = (args.Length > 1) ? args[1] : run + "out";
			Directory.CreateDirectory(outdir);
			XmlDocument doc = new XmlDocument();
			doc.Load(args[0]);
			XmlElement ex = doc.DocumentElement;
			string name = Path.GetFileNameWithoutExtension(args[0]);

			Packet person = new Packet();
			Packet input = new Packet();
			Packet output = new Packet();
			if (ex["Person"] != null) person.MarkupIn(ex["Person"].OuterXml, "Person");
			if (ex["In"] != null) input.MarkupIn(ex["In"].OuterXml, "In");
			// the pages the user asked for
			Packet option = new Packet();
			option["PageCover"] = 1;
			option["PageLedger"] = 1;
			option["PageOption"] = 1;
			option["PageGraph"] = 1;
			option["PageReport"] = 1;
			try
			{
				ProdProfile profile = new ProdProfile();
				profile.LoadResource(run + ex.GetAttribute("Profile"));
				profile.Root = "Product(" + ex.GetAttribute("Product") + ")";
				if (ex.HasAttribute("Base")) BaseCalcLoad.Invoke(run, ex.GetAttribute("Base"), person, input, output, "VALUES");
				else ProdCalcLoad.Invoke(run, profile.GetString("ObjCalc"), profile, person, input, output, "VALUES");

				// each graph the calculation names, drawn by the product's graph plug-in
				string graph = profile.GetString("ObjGraph");
				if (graph.Length != 0)
				{
					foreach (string g in output.GetString("GraphList").Split(','))
					{
						if (g.Trim().Length == 0) continue;
						Packet goption = new Packet();
						goption["Graph"] = g.Trim();
						Graph drawing = new Graph();
						ProdGraphLoad.Invoke(run, graph, profile, person, input, output, goption, drawing);
						string png = Path.Combine(outdir, name + "." + g.Trim() + ".png");
						using (System.Drawing.Bitmap b = drawing.Draw(800, 500)) b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
						Console.WriteLine(png);
					}
				}

				string print = profile.GetString("ObjPrint");
				if (print.Length == 0)
				{
					Console.WriteLine("Error: the product names no print plug-in");
					return 1;
				}
				Canvas canvas = new Canvas();
				ProdPrintLoad.Invoke(run, print, profile, person, input, output, option, canvas);
				string pdf = Path.Combine(outdir, name + ".pdf");
				canvas.ExportToPDF(pdf);
				Console.WriteLine(pdf + ": " + canvas.PageTotal + " pages");
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.Message);
				return 1;
			}
			return 0;
		}
	}
}
