/*
 * Runs one method of a plug-in class loaded from a DLL. It hooks an assembly-resolve handler,
 * loads the assembly, checks the class, creates it, sets RPath, invokes the method and unhooks the
 * handler. A stage that fails leaves a message in the_err instead of letting its exception escape,
 * and one exception naming the caller is thrown at the end, after the handler is detached.
 */
using System;
using System.Reflection;

namespace Library
{
	// Loads a plug-in "a_dir + a_name + .DLL", makes its class "a_name.a_name" (which must derive from the
	// given base), sets its RPath and calls the method; errors are thrown in ProdCalcLoad's words.
	internal class PlugInInvoke
	{
		public static void Run(string who, string a_dir, string a_name, string base_name, string method, object[] args)
		{
			// Stays empty on success; a failing stage writes its message here, and the length test
			// at the end decides whether to throw.
			string the_err = String.Empty;
			string assy_name = a_dir + a_name + ".DLL";
			string class_name = a_name + "." + a_name;

			AssemblyResolve assy_resolve = new AssemblyResolve(a_dir);
			// The handler built on a_dir is attached before the load and stays attached while the
			// plug-in method runs.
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
					MethodInfo run = obj_type.GetMethod(method);
					try
					{
						object obj = Activator.CreateInstance(obj_type);
						rpath.SetValue(obj, a_dir);
						try
						{
							// Invoke wraps what the plug-in throws, so GetBaseException below
							// reaches the plug-in's own exception message.
							run.Invoke(obj, args);
						}
						catch (Exception ex)
						{
							the_err = "Error in class \"" + a_name + "\" (" + comment.GetValue(obj).ToString()
								+ " Version " + vnum.GetValue(obj).ToString() + ") {" + ex.GetBaseException().Message + "}";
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

			// Example: who "ProdGraphLoad" with a missing class throws "ProdGraphLoad.Invoke -
			// Cannot find class ...".
			if (the_err.Length != 0)
				throw new Exception(who + ".Invoke - " + the_err);
		}
	}
}
