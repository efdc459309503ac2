/*
 * Loads a plug-in assembly from a directory, finds the class named a_name in a namespace also
 * named a_name, and checks that it derives directly from ContractPlugIn. It then creates the
 * class, sets its RPath to the directory and calls the method named by the action with the packet.
 * Failures while loading and calling are collected as one message, which is thrown as a single
 * exception after the assembly-resolve handler is removed.
 */
using System;
using System.Reflection;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// The base of a contract-type plug-in, and the routine that loads one by its type name and asks it
	/// to do an action on a packet. An action is a method name, optionally followed by a space and an
	/// argument ("ReportInfoCurrent", "GetPayFee Agent"); the method takes the packet (and the argument).
	/// </summary>
	public class ContractPlugIn
	{
		public string VNum;
		public string Comment;
		public string RPath;
		public ContractPlugIn()
		{
			VNum = string.Empty;
			Comment = string.Empty;
			RPath = string.Empty;
		}

		public static void Invoke(string a_dir, string a_name, Packet data, string action)
		{
			if (data == null) {
				throw new Exception("ContractPlugIn.Invoke - Invalid parameter \"data\"");
			}
			string result = string.Empty;
			// a_dir is joined to the name without a separator, so it must already end with one.
			string path = a_dir + a_name + ".DLL";
			string item = a_name + "." + a_name;
			string f_name = action;
			string f_arg = null;
			// Only the first space splits the action: "GetPayFee Agent" calls GetPayFee(Packet,
			// string) with "Agent", and "ReportInfoCurrent" calls ReportInfoCurrent(Packet).
			int space = action.IndexOf(' ');
			if (space != -1) {
				f_name = action.Substring(0, space);
				f_arg = action.Substring(space + 1);
			}
			AssemblyResolve path_store = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += path_store.EventHandler;
			try {
				Assembly ass = AssemblyUtility.Get(path);
				// The base-type test compares only the immediate base class, so a class derived
				// from another plug-in class is refused.
				Type y = ass.GetType(item);
				if (y == null) {
					result = "Cannot find class \"" + a_name + "\" in file \"" + path + "\"";
				}
				else if (y.BaseType.FullName != "DataNetUtil.ContractPlugIn") {
					result = "Class \"" + a_name + "\" was not derived from DataNetUtil.ContractPlugIn";
				}
				else {
					Type[] sig = (f_arg == null) ? new Type[] { typeof(Packet) } : new Type[] { typeof(Packet), typeof(string) };
					MethodInfo method = y.GetMethod(f_name, sig);
					if (method == null) {
						result = "Cannot find method \"" + f_name + "\" in class \"" + item + "\"";
					}
					else {
						object instance = null;
						try {
							instance = Activator.CreateInstance(y);
							y.GetField("RPath").SetValue(instance, a_dir);
						}
						catch (Exception error) {
							result = "Cannot make class \"" + a_name + "\" {" + error.GetBaseException().Message + "}";
						}
						if (instance != null) {
							try {
								// Exceptions from the plug-in arrive wrapped by reflection;
								// GetBaseException reports the innermost message together with the
								// class's Comment and VNum.
								method.Invoke(instance, (f_arg == null) ? new object[] { data } : new object[] { data, f_arg });
							}
							catch (Exception error) {
								result =
									"Error in class \"" + a_name + "\" (" +
									y.GetField("Comment").GetValue(instance) +
									" Version " +
									y.GetField("VNum").GetValue(instance) +
									") {" + error.GetBaseException().Message + "}";
							}
						}
					}
				}
			}
			catch (Exception error) {
				result = "Cannot load file \"" + path + "\" {" + error.Message + "}";
			}
			AppDomain.CurrentDomain.AssemblyResolve -= path_store.EventHandler;
			if (result.Length != 0) {
				throw new Exception("ContractPlugIn.Invoke - " + result);
			}
		}
	}
}
