using System;
using System.Reflection;

namespace Library
{
	// Loads the graph plug-in a_dir + a_name + ".DLL" (class a_name.a_name, derived from
	// Library.ProdGraph) and has it draw into the Graph, as ProdCalcLoad does for calculations.
	public class ProdGraphLoad
	{
		public static void Invoke(string a_dir, string a_name, ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
		{
			string the_err = GraphLoad.Invoke("Library.ProdGraph", a_dir, a_name,
				new object[] { Profile, DataPerson, DataIn, DataOut, DataOption, TheGraph });
			if (the_err.Length != 0)
				throw new Exception("ProdGraphLoad.Invoke - " + the_err);
		}
	}

	// The same for a base (product-free) graph plug-in, derived from Library.BaseGraph.
	public class BaseGraphLoad
	{
		public static void Invoke(string a_dir, string a_name, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
		{
			string the_err = GraphLoad.Invoke("Library.BaseGraph", a_dir, a_name,
				new object[] { DataPerson, DataIn, DataOut, DataOption, TheGraph });
			if (the_err.Length != 0)
				throw new Exception("BaseGraphLoad.Invoke - " + the_err);
		}
	}

	internal class GraphLoad
	{
		// makes the class, sets its RPath and calls its DoGraph; gives the error, or "" when it worked
		public static string Invoke(string base_name, string a_dir, string a_name, object[] args)
		{
			string the_err = String.Empty;
			string assy_name = a_dir + a_name + ".DLL";
			string class_name = a_name + "." + a_name;

			AssemblyResolve assy_resolve = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += assy_resolve.EventHandler;
			try
			{
				Assembly assy = AssemblyUtility.Get(assy_name);
				Type obj_type = assy.GetType(class_name);
				if (obj_type == null)
					the_err = "Cannot find class \"" + a_name + "\" in assembly \"" + assy_name + "\"";
				else if (obj_type.BaseType.FullName != base_name)
					the_err = "Class \"" + a_name + "\" was not derived from " + base_name;
				else
				{
					FieldInfo vnum = obj_type.GetField("VNum");
					FieldInfo comment = obj_type.GetField("Comment");
					FieldInfo rpath = obj_type.GetField("RPath");
					MethodInfo dograph = obj_type.GetMethod("DoGraph");
					try
					{
						object obj = Activator.CreateInstance(obj_type);
						rpath.SetValue(obj, a_dir);
						try
						{
							dograph.Invoke(obj, args);
						}
						catch (Exception ex)
						{
							the_err = "Error in class \"" + a_name + "\" ("
								+ comment.GetValue(obj).ToString()
								+ " Version "
								+ vnum.GetValue(obj).ToString()
								+ ") {"
								+ ex.GetBaseException().Message
								+ "}";
						}
					}
					catch (Exception ex)
					{
						the_err = "Cannot make class \"" + a_name + "\" {" + ex.GetBaseException().Message + "}";
					}
				}
			}
			catch (Exception ex)
			{
				the_err = "Cannot load assembly \"" + assy_name + "\" {" + ex.Message + "}";
			}
			AppDomain.CurrentDomain.AssemblyResolve -= assy_resolve.EventHandler;
			return the_err;
		}
	}
}
