/*
 * Loads a class named a_name.a_name from the file a_dir + a_name + ".DLL", which must derive
 * directly from Library.BaseCalc. GetInfo reads the class's VNum, Comment and Info fields, and
 * Invoke sets RPath and runs DoCalc. Both attach an AssemblyResolve handler built for a_dir before
 * loading and detach it afterwards, holding any failure as a message that is thrown only after the
 * detach. Service instead posts the inputs as XML with a keyed hash to a remote manager and fills
 * DataOut from the reply.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Windows.Forms;

namespace Library
{
	public class BaseCalcLoad
	{
		public static string GetInfoXML(string a_dir, string a_name)
		{
			Packet the_data;

			the_data = GetInfo(a_dir, a_name);
			return the_data.MarkupOut(false);
		}

		public static Packet GetInfo(string a_dir, string a_name)
		{
			Packet R_data=new Packet();
			string	the_error=String.Empty;
			string	file_name;
			string	class_name;
			AssemblyResolve resolve;
			Type	sa_type;
			Assembly sa_asm;
			FieldInfo vnum;
			FieldInfo comment;
			FieldInfo info;
			object	runner;
			string	new_vnum;
			string	new_comment;
			Packet	new_info;

			// a_dir is joined without a separator, so it must end with one: a_dir "Calc\" and
			// a_name "Tax" give "Calc\Tax.DLL" and class "Tax.Tax".
			file_name=a_dir + a_name + ".DLL";
			class_name=a_name + "." + a_name;
			resolve=new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve+=new ResolveEventHandler(resolve.EventHandler);
			try
			{
				sa_asm=AssemblyUtility.Get(file_name);
				sa_type=sa_asm.GetType(class_name);
				if (sa_type == null)
				{
					the_error="Cannot find class \"" + a_name + "\" in file \"" + file_name + "\"";
				}
				else if (sa_type.BaseType.FullName == "Library.BaseCalc")
				{
					vnum=sa_type.GetField("VNum");
					comment=sa_type.GetField("Comment");
					info=sa_type.GetField("Info");
					// This inner catch reports a failing constructor or field read as "Cannot make
					// class" rather than as a load failure.
					try
					{
						runner=Activator.CreateInstance(sa_type);
						new_vnum=(string)vnum.GetValue(runner);
						new_comment=(string)comment.GetValue(runner);
						new_info=(Packet)info.GetValue(runner);
						R_data["VNum"]=new_vnum;
						R_data["Comment"]=new_comment;
						R_data.Import(new_info);
					}
					catch(Exception F)
					{
						the_error="Cannot make class \"" + a_name + "\" {" + F.GetBaseException().Message + "}";
					}
				}
				else
				{
					the_error="Class \"" + a_name + "\" was not derived from Library.BaseCalc";
				}
			}
			catch (Exception F)
			{
				the_error="Cannot load file \"" + file_name + "\" {" + F.GetBaseException().Message + "}";
			}
			AppDomain.CurrentDomain.AssemblyResolve-=new ResolveEventHandler(resolve.EventHandler);
			if (the_error.Length > 0) throw new Exception("BaseCalcLoad.GetInfo - " + the_error);
			return R_data;
		}

		public static void Invoke(string a_dir, string a_name, Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
		{
			string	the_error=String.Empty;
			string	file_name;
			string	class_name;
			AssemblyResolve resolve;
			Type	sa_type;
			Assembly sa_asm;
			FieldInfo vnum;
			FieldInfo comment;
			FieldInfo rpath;
			MethodInfo runmeth;
			object	runner;
			object[]run_arguments;

			file_name=a_dir + a_name + ".DLL";
			class_name=a_name + "." + a_name;
			resolve=new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve+=new ResolveEventHandler(resolve.EventHandler);
			try
			{
				sa_asm=AssemblyUtility.Get(file_name);
				sa_type=sa_asm.GetType(class_name);
				if (sa_type == null)
				{
					the_error="Cannot find class \"" + a_name + "\" in file \"" + file_name + "\"";
				}
				else if (sa_type.BaseType.FullName == "Library.BaseCalc")
				{
					vnum=sa_type.GetField("VNum");
					comment=sa_type.GetField("Comment");
					rpath=sa_type.GetField("RPath");
					runmeth=sa_type.GetMethod("DoCalc");
					try
					{
						runner=Activator.CreateInstance(sa_type);
						// RPath receives a_dir before DoCalc runs, replacing the empty value set
						// by the BaseCalc constructor.
						rpath.SetValue(runner, a_dir);
						try
						{
							run_arguments=new object[4];
							run_arguments[0]=DataPerson;
							run_arguments[1]=DataIn;
							run_arguments[2]=DataOut;
							run_arguments[3]=Action;
							// MethodInfo.Invoke wraps exceptions thrown inside DoCalc, so
							// GetBaseException below unwraps them to the innermost message, which
							// is reported with the instance's Comment and VNum.
							runmeth.Invoke(runner, run_arguments);
						}
						catch(Exception F)
						{
							the_error="Error in class \"" + a_name + "\" (" + comment.GetValue(runner).ToString() + " Version " + vnum.GetValue(runner).ToString() + ") {" + F.GetBaseException().Message + "}";
						}
					}
					catch(Exception F)
					{
						the_error="Cannot make class \"" + a_name + "\" {" + F.GetBaseException().Message + "}";
					}
				}
				else
				{
					the_error="Class \"" + a_name + "\" was not derived from Library.BaseCalc";
				}
			}
			catch (Exception F)
			{
				the_error="Cannot load file \"" + file_name + "\" {" + F.Message + "}";
			}
			AppDomain.CurrentDomain.AssemblyResolve-=new ResolveEventHandler(resolve.EventHandler);
			if (the_error.Length > 0) throw new Exception("BaseCalcLoad.Invoke - " + the_error);
		}

		public static void Service(System.Windows.Forms.Form Parent, ProxySetup proxy_setup, string the_url, int the_timeout, string the_gate, string the_key, string the_tool, Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
		{
			try
			{
				string	uServiceName="Base";
				string	uCommandName="Calculate " + Action;
				string	xmldata;
				string	md5data;
				XmlDocument ret_data;
				ManagerObj	uploader;

				// The request holds Gate, Service "Base" and Command "Calculate " + Action, then a
				// Parameter element with Tool and the DataPerson and DataIn markup.
				xmldata="<Data>\r\n"
					+	"\t<Gate Data=\"" + the_gate + "\" />\r\n"
					+	"\t<Service Data=\"" + uServiceName + "\" />\r\n"
					+	"\t<Command Data=\"" + uCommandName + "\" />\r\n"
					+	"\t<Parameter>\r\n"
					+	"\t\t<Tool Data=\"" + the_tool + "\" />\r\n"
					+	"\t\t<Personal>\r\n"
					+		DataPerson.MarkupOut(false)
					+	"\t\t</Personal>\r\n"
					+	"\t\t<In>\r\n"
					+		DataIn.MarkupOut(false)
					+	"\t\t</In>\r\n"
					+	"\t</Parameter>\r\n"
					+	"</Data>\r\n";
				xmldata=MyXMLText.Collapse(xmldata);
				// The hash covers the collapsed XML followed by the_key, UTF-8 encoded, MD5-hashed
				// and Base64-encoded, and the key itself goes only into the hash.
				md5data=Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(xmldata + the_key)));
				ret_data=new XmlDocument();

				uploader=proxy_setup.GetManager();
				uploader.Parent=Parent;
				uploader.Url=the_url;
				uploader.Timeout=the_timeout;
				ret_data.LoadXml(uploader.Service(xmldata, md5data));
				// A Data/Error element becomes an exception carrying its Data attribute. Otherwise
				// Data/Out is read, and if it is absent the null access is caught and wrapped
				// below.
				if (ret_data["Data"]["Error"] != null)
				{
					throw new Exception(ret_data["Data"]["Error"].GetAttribute("Data"));
				}
				
				// DataOut is reset only after a reply without Error, so on earlier failures it
				// keeps its previous contents.
				DataOut.Reset();
				DataOut.MarkupIn(ret_data["Data"]["Out"].OuterXml, "Out");
			}
			catch (Exception F)
			{
				// Every failure, remote errors included, is rethrown with this prefix and keeps
				// only its message.
				throw new Exception("BaseCalcLoad.Service - " + F.Message);
			}
		}

		public BaseCalcLoad(){}
	}
}
