using System;

namespace Library
{
	// Loads the graph plug-in a_dir + a_name + ".DLL" (class a_name.a_name, derived from
	// Library.ProdGraph) and has it draw into the Graph, as ProdCalcLoad does for calculations.
	public class ProdGraphLoad
	{
		public static void Invoke(string a_dir, string a_name, ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
		{
			PlugInInvoke.Run("ProdGraphLoad", a_dir, a_name, "Library.ProdGraph", "DoGraph",
				new object[] { Profile, DataPerson, DataIn, DataOut, DataOption, TheGraph });
		}
	}

	// The same for a base (product-free) graph plug-in, derived from Library.BaseGraph.
	public class BaseGraphLoad
	{
		public static void Invoke(string a_dir, string a_name, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
		{
			PlugInInvoke.Run("BaseGraphLoad", a_dir, a_name, "Library.BaseGraph", "DoGraph",
				new object[] { DataPerson, DataIn, DataOut, DataOption, TheGraph });
		}
	}
}
