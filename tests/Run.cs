using System;
using System.IO;
using Library;

// Windows Forms under Mono is not safe across threads: the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// The run folder that the build fills with the plug-ins and their data files.
	public static class Run
	{
		public static readonly string Dir = Find();

		private static string Find()
		{
			string d = AppDomain.CurrentDomain.BaseDirectory;
			while (d != null && !File.Exists(Path.Combine(d, "All.sln"))) d = Path.GetDirectoryName(d.TrimEnd(Path.DirectorySeparatorChar));
			return Path.Combine(d, "run") + Path.DirectorySeparatorChar;
		}

		public static ProdProfile Profile(string file, string product)
		{
			ProdProfile p = new ProdProfile();
			p.LoadResource(Dir + file);
			p.Root = "Product(" + product + ")";
			return p;
		}

		// runs an input of examples/Calc through the loaders, as the example host does
		public static Packet Calc(string example, string action, Action<Packet> change = null, Action<ProdProfile> profile = null)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(Path.Combine(Dir, "..", "examples", "Calc", example + ".xml"));
			System.Xml.XmlElement ex = doc.DocumentElement;
			Packet person = Markup(ex["Person"].OuterXml, "Person");
			Packet input = Markup(ex["In"].OuterXml, "In");
			Packet output = new Packet();
			if (change != null) change(input);
			if (ex.HasAttribute("Base"))
			{
				BaseCalcLoad.Invoke(Dir, ex.GetAttribute("Base"), person, input, output, action);
			}
			else
			{
				ProdProfile p = Profile(ex.GetAttribute("Profile"), ex.GetAttribute("Product"));
				if (profile != null) profile(p);
				ProdCalcLoad.Invoke(Dir, p.GetString("ObjCalc"), p, person, input, output, action);
			}
			return output;
		}

		public static Packet Markup(string xml, string root)
		{
			Packet p = new Packet();
			p.MarkupIn(xml, root);
			return p;
		}
	}
}
