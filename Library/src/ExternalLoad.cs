/*
 * Runs an external module on a Packet in one of two ways: by loading a plug-in DLL from a folder
 * through reflection, or by sending the Packet as markup to a web service and reading the reply
 * back into the same Packet. Invoke hooks an assembly resolver for the folder while the module
 * loads and runs, and turns any failure into one exception. Service signs the request with an MD5
 * hash of its text plus a key.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Library
{
	public enum ProxyMode
	{
		Local,
		Sevice
	}

	/// <summary>
	/// Runs an external module on a Packet of values: a plug-in DLL (class name.name with a public
	/// DoExternal(Packet, string)) loaded from a folder, or the same through the web service.
	/// </summary>
	public class ExternalLoad
	{
		public static void Invoke(string a_dir, string a_name, Packet Data, string Options)
		{
			string the_error = string.Empty;
			// For example, a_dir "C:\Mods\" and a_name "Tax" give the file C:\Mods\Tax.DLL and the
			// class Tax.Tax; a_dir must end with its separator, since none is added.
			string file_name = a_dir + a_name + ".DLL";
			string class_name = a_name + "." + a_name;
			AssemblyResolve resolve = new AssemblyResolve(a_dir);
			// The handler lets the plug-in's own dependencies be found in a_dir while it loads and
			// runs.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(resolve.EventHandler);
			try
			{
				Assembly sa_asm = AssemblyUtility.Get(file_name);
				Type sa_type = sa_asm.GetType(class_name);
				MethodInfo runmeth = (sa_type == null) ? null : sa_type.GetMethod("DoExternal");
				if (sa_type == null)
				{
					the_error = "Cannot find class \"" + a_name + "\" in file \"" + file_name + "\"";
				}
				else if (runmeth == null)
				{
					the_error = "Class \"" + a_name + "\" has no DoExternal";
				}
				else
				{
					try
					{
						object runner = Activator.CreateInstance(sa_type);
						runmeth.Invoke(runner, new object[] { Data, Options });
					}
					catch (Exception F)
					{
						// GetBaseException gives the plug-in's own error rather than the
						// reflection wrapper around it.
						the_error = "Error in class \"" + a_name + "\" {" + F.GetBaseException().Message + "}";
					}
				}
			}
			catch (Exception F)
			{
				the_error = "Cannot load file \"" + file_name + "\" {" + F.Message + "}";
			}
			// Errors are only recorded up to here, so the handler is removed before anything is
			// thrown.
			AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(resolve.EventHandler);
			if (the_error.Length > 0) throw new Exception("ExternalLoad.Invoke - " + the_error);
		}

		public static void Service(System.Windows.Forms.Form Parent, ProxySetup proxy_setup, string the_url, int the_timeout, string the_gate, string the_key, string the_tool, Packet Data, string Options)
		{
			try
			{
				string xmldata = "<Data>\r\n"
					+ "\t<Gate Data=\"" + the_gate + "\" />\r\n"
					+ "\t<Service Data=\"External\" />\r\n"
					+ "\t<Command Data=\"" + the_tool + "\" />\r\n"
					+ "\t<Parameter>\r\n"
					+ "\t\t<Options Data=\"" + System.Security.SecurityElement.Escape(Options) + "\" />\r\n"
					+ "\t\t<In>\r\n"
					+ Data.MarkupOut(false)
					+ "\t\t</In>\r\n"
					+ "\t</Parameter>\r\n"
					+ "</Data>\r\n";
				// The hash below is taken over the collapsed text, which is the same text that is
				// sent.
				xmldata = MyXMLText.Collapse(xmldata);
				string md5data = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(xmldata + the_key)));
				ManagerObj uploader = proxy_setup.GetManager();
				uploader.Parent = Parent;
				uploader.Url = the_url;
				uploader.Timeout = the_timeout;
				XmlDocument ret_data = new XmlDocument();
				ret_data.LoadXml(uploader.Service(xmldata, md5data));
				if (ret_data["Data"]["Error"] != null)
				{
					throw new Exception(ret_data["Data"]["Error"].GetAttribute("Data"));
				}
				// Data is cleared only after a reply with no Error element, so on an error it
				// keeps its input.
				Data.Reset();
				Data.MarkupIn(ret_data["Data"]["Out"].OuterXml, "Out");
			}
			catch (Exception F)
			{
				throw new Exception("ExternalLoad.Service - " + F.Message);
			}
		}
	}
}
