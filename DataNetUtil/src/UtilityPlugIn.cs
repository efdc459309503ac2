using System;
using System.Data;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// This class has an indirect and direct routine for invoking a plug-in.
	/// </summary>
	public class UtilityPlugIn
	{
		public string VNum;
		public string Comment;
		public string RPath;
		public UtilityPlugIn()
		{
			VNum = string.Empty;
			Comment = string.Empty;
			RPath = string.Empty;
		}
		/// <summary>
		/// Do a field maintenance operation on a local or remote database.
		/// </summary>
		public static void Indirect(string a_dir,string a_name,string f_name,string f_describe,UtilityStore store,Packet data,UtilityProgress progress)
		{
			UtilityRemote remote;
			UtilityLocal local;
			string controller;
			string command;
			string temp;
			string hash;
			string async_key;
			string bank;
			XmlDocument window;
			ManagerObj manager;
			TimeSpan delay;
			DateTime start;
			remote = store.Remote;
			if (remote == null) {
				UtilityPlugIn.Direct(a_dir,a_name,f_name,f_describe,store,data,progress);
				return;
			}
			local = store.Local;
			if (local == null) {
				local = new UtilityLocal();
			}
			bank = data.MarkupOut(false);
			while (true) {
				// Try to do the operation.
				try {
					// Prepare to call the indirect database using a web service.
					controller = "DataNetUtility";
					command = a_name + " " + f_name;
					// Call the web service from the remote site.
					try {
						// Construct a header that carries the plug-in and the outgoing message.
						temp =
							"<Data>\r\n" + 
							"	<Gate Data=\"" + remote.the_gate + "\" />\r\n" + 
							"	<Service Data=\"" + controller + "\" />\r\n" + 
							"	<Command Data=\"" + command + "\" />\r\n" + 
							"	<Parameter>\r\n" + 
							"		<Database Name=\"" + remote.name_database + "\" />\r\n" +
							"		<Bank>\r\n" + 
							bank + 
							"		</Bank>\r\n" +
							"		<Describe Data=\"" + MyXMLEscape.Out(f_describe) + "\" />\r\n" +
							"	</Parameter>\r\n" + 
							"</Data>\r\n";
						temp = temp.Replace("\r\n",string.Empty);
						temp = temp.Replace("\t",string.Empty);
						// Sign the message with the key.
						hash = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(temp + remote.the_key)));
						window = new XmlDocument();
						// Set up the manager of the web service.
						manager = remote.proxy_setup.GetManager();
						manager.Status = f_describe;
						manager.Parent = local.parent_form;
						manager.Url = remote.the_url;
						manager.Timeout = remote.the_timeout;
						window.LoadXml(manager.Service(temp,hash));
						if (window["Data"]["Error"] != null) {
							throw new Exception(window["Data"]["Error"].GetAttribute("Data"));
						}
						// Read the result.
						data.Reset();
						data.MarkupIn(window["Data"]["Bank"].OuterXml,"Bank");
						async_key = data.GetString("AsyncKey");
						if (async_key.Length > 0) {
							if (progress != null) {
								progress(0);
							}
							command = "GetStatus";
							// Construct a header that asks for the status of the operation.
							temp =
								"<Data>\r\n" + 
								"	<Gate Data=\"" + remote.the_gate + "\" />\r\n" + 
								"	<Service Data=\"" + controller + "\" />\r\n" + 
								"	<Command Data=\"" + command + "\" />\r\n" + 
								"	<Parameter>\r\n" + 
								"		<AsyncKey Data=\"" + async_key + "\" />\r\n" + 
								"	</Parameter>\r\n" + 
								"</Data>\r\n";
							temp = temp.Replace("\r\n",string.Empty);
							temp = temp.Replace("\t",string.Empty);
							hash = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(temp + remote.the_key)));
							manager.UsePopup = false;
							// Wait for the operation to complete.
							delay = new TimeSpan(0,0,2);
							do {
								start = DateTime.Now;
								while (DateTime.Now < start + delay) {
									WinUtility.DoEvents();
								}
								window.RemoveAll();
								window.LoadXml(manager.Service(temp,hash));
								if (window["Data"]["Error"] != null) {
									throw new Exception(window["Data"]["Error"].GetAttribute("Data"));
								}
								data.Reset();
								data.MarkupIn(window["Data"]["Bank"].OuterXml,"Bank");
								if (data.TestValue("ExceptionThrown")) {
									throw new Exception(data.GetString("ExceptionThrown"));
								}
								if (progress != null) {
									progress(data.GetInt32("Progress"));
								}
							} while (data.GetInt32("IsComplete") == 0);
						}
					}
					catch (Exception error) {
						throw new Exception(
							"UtilityPlugIn.Indirect - "
							+ "\"" + controller + " | " + command + "\" "
							+ "{" + error.Message + "}");
					}
				}
				catch (Exception error) {
					if (error.Message.IndexOf("Web service timed out") != -1) {
						throw;
					}
					// We have to advise the user that something didn't work.
					FormIndirectFail fif = new FormIndirectFail(error.Message);
					// Translate the form.
					XmlElement giug = local.lang_element;
					if (giug != null) {
						LangManager.PullControl(giug,fif);
					}
					// Inherit environment.
					fif.Init.Parent = local.parent_init;
					// Show the form.
					if (fif.ShowDialog(local.parent_form) == DialogResult.Abort) {
						fif.Dispose();
						throw;
					}
					fif.Dispose();
					continue;
				}
				break;
			}
		}
		/// <summary>
		/// Load a plug-in class from a folder and invoke one of its methods.
		/// </summary>
		public static void Direct(
			string a_dir,string a_name,
			string f_name,string f_describe,
			UtilityStore store,Packet data,UtilityProgress progress)
		{
			string result;
			string path;
			string item;
			AssemblyResolve path_store;
			if (store == null) {
				throw new Exception(
					"UtilityPlugIn.Direct - Invalid parameter \"sotre\"");
			}
			if (data == null) {
				throw new Exception(
					"UtilityPlugIn.Direct - Invalid parameter \"data\"");
			}
			// Assume all will work.
			result = string.Empty;
			// Make the absolute path of the library.
			path = a_dir + a_name + ".DLL";
			// Make the full name of the class.
			item = a_name + "." + a_name;
			path_store = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += path_store.EventHandler;
			try {
				Assembly ass = AssemblyUtility.Get(path);
				// Select a class.
				Type y = ass.GetType(item);
				if (y == null) {
					result = "Cannot find class \"" + a_name + "\" in file \"" + path + "\"";
				}
				else {
					if (y.BaseType.FullName != "DataNetUtil.UtilityPlugIn") {
						result = "Class \"" + a_name + "\" was not derived from DataNetUtil.UtilityPlugIn";
					}
					else {
						FieldInfo info_V_Num;
						FieldInfo info_Comment;
						FieldInfo info_RPath;
						object instance;
						// Go for the fields.
						info_V_Num = y.GetField("VNum");
						info_Comment = y.GetField("Comment");
						info_RPath = y.GetField("RPath");
						// Select a method.
						MethodInfo method = y.GetMethod(f_name);
						if (method == null) {
							result = "Cannot find method \"" + f_name + "\" in class \"" + item + "\"";
						}
						else {
							// Construct this library.
							try {
								instance = Activator.CreateInstance(y);
								info_RPath.SetValue(instance,a_dir);
								// Do the method.
								try {
									object[] args = new object[3];
									args[0] = store;
									args[1] = data;
									args[2] = progress;
									method.Invoke(instance,args);
								}
								catch(Exception error)
								{
									result =
										"Error in class \"" + a_name + "\" (" +
										info_Comment.GetValue(instance).ToString() +
										" Version " +
										info_V_Num.GetValue(instance).ToString() +
										") {" + error.GetBaseException().Message + "}";
								}
							}
							catch(Exception error) {
								result = "Cannot make class \"" + a_name + "\" {" + error.GetBaseException().Message + "}";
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
				throw new Exception("UtilityPlugIn.Direct - " + result);
			}
		}
	}
}
