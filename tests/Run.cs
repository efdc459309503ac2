using System;
using System.IO;
using Library;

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

		public static Packet Markup(string xml, string root)
		{
			Packet p = new Packet();
			p.MarkupIn(xml, root);
			return p;
		}
	}
}
