/*
 * Three static entry points, one for each plug-in base class (ProdPrint, BasePrint and
 * ProdRemote). Each passes a folder and a plug-in name to PlugInInvoke.Run, together with its own
 * label, the full name of the base type, the method to call, and that method's arguments.
 */
using System;

namespace Library
{
	public class ProdPrintLoad
	{
		public static void Invoke(string a_dir, string a_name, ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas TheCanvas)
		{
			// The object array must keep the exact order of the parameters of ProdPrint.DoPrint.
			PlugInInvoke.Run("ProdPrintLoad", a_dir, a_name, "Library.ProdPrint", "DoPrint",
				new object[] { Profile, DataPerson, DataIn, DataOut, DataOption, TheCanvas });
		}
	}

	public class BasePrintLoad
	{
		public static void Invoke(string a_dir, string a_name, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas TheCanvas)
		{
			PlugInInvoke.Run("BasePrintLoad", a_dir, a_name, "Library.BasePrint", "DoPrint",
				new object[] { DataPerson, DataIn, DataOut, DataOption, TheCanvas });
		}
	}

	public class ProdRemoteLoad
	{
		public static void Invoke(string a_dir, string a_name, ProdProfile Profile, Packet DataPerson, Packet DataIn)
		{
			PlugInInvoke.Run("ProdRemoteLoad", a_dir, a_name, "Library.ProdRemote", "DoRemote",
				new object[] { Profile, DataPerson, DataIn });
		}
	}
}
